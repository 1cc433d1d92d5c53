namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// Entry specifiec user with its ID and name.
    /// </summary>
    public class DlmsTypeUserListEntry : DlmsTypeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUserListEntry"/> class.
        /// Create new instance.
        /// </summary>
        public DlmsTypeUserListEntry()
            : this(new DlmsTypeStructure(new DlmsType[] { new DlmsTypeUnsigned(), new DlmsTypeVisibleString() }))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUserListEntry"/> class.
        /// Create instance from structure.
        /// </summary>
        /// <param name="source">Structure with conains source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeUserListEntry(DlmsTypeStructure source)
            : base(source != null ? source.ValueAsArray : null)
        {
            // The item array is handed to the base before these checks run. A wrong count still
            // throws after that.
            if (source!.Count != 2)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeUserListEntry: Invalid count in items in Source, expecting 2.");
            }

            // Index 0 is the user id and index 1 is the user name. Null items are allowed in both.
            if (source![0] != null && !(source![0] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeUserListEntry: Invalid type of Index in Source.");
            }

            if (source[1] != null && !(source[1] is DlmsTypeVisibleString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeUserListEntry: Invalid type of UserName in Source.");
            }
        }

        /// <summary>
        /// Gets data in string.
        /// </summary>
        /// <remarks>
        /// Empty string is on invalid data.
        /// </remarks>
        /// <returns>Items in string.</returns>
        public override string ValueAsString
        {
            get
            {
                // The text is built before the null check and is used only when both parts are
                // set.
                string result = "UserId: " + this.UserId?.ToString() + ", UserName: " + this.UserName?.ToString();

                if (this.UserId == null || this.UserName == null)
                {
                    return base.ValueAsString;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets user ID.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? UserId
        {
            get
            {
                // This cast assumes slot 0 still holds an unsigned value. The setter guarantees
                // that, but the base array does not.
                return (DlmsTypeUnsigned?)this.values![0];
            }

            set
            {
                this.values![0] = value;
            }
        }

        /// <summary>
        /// Gets or sets user name.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeVisibleString? UserName
        {
            get
            {
                return (DlmsTypeVisibleString?)this.values![1];
            }

            set
            {
                this.values![1] = value;
            }
        }
    }
}
