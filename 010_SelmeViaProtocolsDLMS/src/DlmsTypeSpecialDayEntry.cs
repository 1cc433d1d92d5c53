namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// Special day entry for SpecialDaysTable (class-id = 11).
    /// </summary>
    public class DlmsTypeSpecialDayEntry : DlmsTypeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeSpecialDayEntry"/> class.
        /// Creates instance.
        /// </summary>
        public DlmsTypeSpecialDayEntry()
        {
            // Three slots, in order: index, special day date, day id.
            this.values = new DlmsType[3];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeSpecialDayEntry"/> class.
        /// Creates instance.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="specialDayDate">SpecialDayDate.</param>
        /// <param name="dayId">DayId.</param>
        public DlmsTypeSpecialDayEntry(DlmsTypeLongUnsigned index, DlmsTypeDate specialDayDate, DlmsTypeUnsigned dayId)
        {
            // The parts are stored as given, without type or null checks.
            this.values = new DlmsType[3];
            this.values[0] = index;
            this.values[1] = specialDayDate;
            this.values[2] = dayId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeSpecialDayEntry"/> class.
        /// Creates from structure.
        /// </summary>
        /// <param name="source">Structure with contains source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeSpecialDayEntry(DlmsTypeStructure source)
            : this()
        {
            // The messages name DlmsTypeAssignment, but they are thrown from this entry's
            // constructor.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssignment: Source is null.");
            }

            // The count must be exactly 3, because items are read by position.
            if (source.Count != 3)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssignment: Invalid count in items in Source, expecting 3.");
            }

            if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssignment: Invalid type of Index in Source.");
            }

            this.values[0] = source[0];
            // The date may come as a DlmsTypeDate or as a raw octet string.
            if (source[1] != null && !(source[1] is DlmsTypeDate) && !(source[1] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssignment: Invalid type of SpecialDayDate in Source.");
            }

            // An octet string is converted so the SpecialDayDate getter can cast slot 1 to
            // DlmsTypeDate. A null date takes the else branch and stays null.
            if (source[1] is DlmsTypeOctetString)
            {
                this.values[1] = new DlmsTypeDate((DlmsTypeOctetString)source[1]);
            }
            else
            {
                this.values[1] = source[1];
            }

            if (source[2] != null && !(source[2] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssignment: Invalid type of Day ID in Source.");
            }

            this.values[2] = source[2];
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
                // All three parts must be set before the readable form is used. Otherwise the base
                // text is returned.
                if (this.Index != null && 
                    this.SpecialDayDate != null &&
                    this.DayId != null)
                {
                    return "Index: " + this.Index.ToString() +
                        ", Date: " + this.SpecialDayDate.ToString() +
                        ", Day ID: " + this.DayId.ToString();
                }
                else
                {
                    return base.ValueAsString;
                }
            }
        }

        /// <summary>
        /// Gets or sets index.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeLongUnsigned? Index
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
        /// Gets or sets specical day date.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeDate? SpecialDayDate
        {
            get
            {
                return (DlmsTypeDate?)this.values[1];
            }

            set
            {
                this.values[1] = value;
            }
        }

        /// <summary>
        /// Gets or sets DayId.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? DayId
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values[2];
            }

            set
            {
                this.values[2] = value;
            }
        }
    }
}
