namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// Structure of class-id, logical name and attribude index in
    /// object list (class Association LN, class id = 15).
    /// </summary>
    public class DlmsTypeValueDefinition : DlmsTypeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeValueDefinition"/> class.
        /// Creates instance.
        /// </summary>
        public DlmsTypeValueDefinition()
        {
            // Three slots, in order: class id, logical name, attribute index.
            this.values = new DlmsType[3];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeValueDefinition"/> class.
        /// Creates instance.
        /// </summary>
        /// <param name="classId">ClassId.</param>
        /// <param name="logicalName">LogicalName.</param>
        /// <param name="attributteIndex">AttributeIndex.</param>
        public DlmsTypeValueDefinition(
            DlmsTypeLongUnsigned classId,
            DlmsTypeOctetString logicalName,
            DlmsTypeInteger attributteIndex)
        {
            // The parts are stored as given, without checks.
            this.values = new DlmsType[3];
            this.values[0] = classId;
            this.values[1] = logicalName;
            this.values[2] = attributteIndex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeValueDefinition"/> class.
        /// Creates from structure.
        /// </summary>
        /// <param name="source">Structure.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeValueDefinition(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeValueDefinition: Source is null.");
            }

            // The count must be exactly 3. The message text says 2, but 3 is the value checked.
            if (source.Count != 3)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeValueDefinition: Invalid count in items in Source, expecting 2.");
            }

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeValueDefinition: Invalid type of ClassId in Source.");
            }

            this.values[0] = source[0];
            // Slot 1 is the logical name, although the message calls it Version.
            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeValueDefinition: Invalid type of Version in Source.");
            }

            this.values[1] = source[1];
            // Slot 2 is the attribute index, a signed integer, although the message calls it
            // ClassId.
            if (source[2] != null && !(source[2] is DlmsTypeInteger))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeValueDefinition: Invalid type of ClassId in Source.");
            }

            this.values[2] = source[2];
        }

        /// <summary>
        /// Gets data in string.
        /// </summary>
        /// <remarks>
        /// Null on invalid data.
        /// </remarks>
        /// <returns>Items in string.</returns>
        public override string ValueAsString
        {
            get
            {
                // Unlike the other types here, this returns null rather than the base text when a
                // part is missing.
                if (this.ClassId != null &&
                    this.LogicalName != null &&
                    this.AttributeIndex != null)
                {
                    // The class id is shown by name, and the logical name is shown in dotted form.
                    return DlmsObject.GetClassName(this.ClassId.Value) +
                        " (" + this.LogicalName.ValueDotDivided +
                        "), Attribute index: " + this.AttributeIndex.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets class ID.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeLongUnsigned? ClassId
        {
            get
            {
                return (DlmsTypeLongUnsigned?)this.values[0];
            }

            set
            {
                this.values[0] = value;
            }
        }

        /// <summary>
        /// Gets or sets logical name.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeOctetString? LogicalName
        {
            get
            {
                return (DlmsTypeOctetString?)this.values[1];
            }

            set
            {
                this.values[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets attribute index.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeInteger? AttributeIndex
        {
            get
            {
                return (DlmsTypeInteger?)this.values[2];
            }

            set
            {
                this.values[2] = value;
            }
        }
    }
}
