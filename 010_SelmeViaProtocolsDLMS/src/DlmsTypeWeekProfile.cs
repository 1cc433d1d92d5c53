/*
 * Holds a week profile as a fixed eight-slot structure: slot 0 is the profile name as an octet
 * string, and slots 1 to 7 hold one unsigned value per weekday, Monday first and Sunday last. The
 * structure constructor checks the item count against the slot array's length. It then checks each
 * item and copies it into the slot of the same index, so the day properties can cast their slots
 * directly. ValueAsString builds a labelled line from those properties once every slot is filled
 * and otherwise falls back to the base text.
 */
namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// Week profiles of each week.
    /// </summary>
    public class DlmsTypeWeekProfile : DlmsTypeStructure
    {
        /// <summary>
        /// Creates instance.
        /// </summary>
        public DlmsTypeWeekProfile()
        {
            // Eight slots, one for the name and seven for the days; the structure constructor uses
            // this length as the required item count.
            this.values = new DlmsTypeSimple[8];
        }

        /// <summary>
        /// Creates DlmsTypeWeekProfile from structure.
        /// </summary>
        /// <param name="source">Structure with contains source data.</param>
        /// <exception cref="DlmsException">Structure.</exception>
        public DlmsTypeWeekProfile(DlmsTypeStructure source) : this()
        {
            // A null source throws DlmsException here, before the count check reads source.Count.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Source is null.");
            }

            // Compared with the slot array's length, so a source must carry exactly eight items; a
            // seven-item structure throws before any slot is filled.
            if (source.Count != this.values.Length)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid count in items in Source, expecting 8.");
            }

            // Slot 0 must be an octet string, and slots 1 to 7 are each checked for an unsigned
            // value. A null item is accepted and copied, leaving that slot null, while a wrong
            // type throws. Every position throws with the same message, so the message does not
            // tell which item failed.
            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[0] = source[0];
            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[1] = source[1];
            if (source[2] != null && !(source[2] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[2] = source[2];
            if (source[3] != null && !(source[3] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[3] = source[3];
            if (source[4] != null && !(source[4] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[4] = source[4];
            if (source[5] != null && !(source[5] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[5] = source[5];
            if (source[6] != null && !(source[6] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[6] = source[6];
            if (source[7] != null && !(source[7] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfile: Invalid type of property.");
            }

            this.values[7] = source[7];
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
                // Any null slot, name or day, means the labelled form cannot be built, so the base
                // text is returned instead; this check is what makes the null-forgiving reads
                // below hold.
                foreach (DlmsType item in this.values!)
                {
                    if (item == null)
                    {
                        return base.ValueAsString;
                    }
                }

                // The name is read as ASCII text and each day through its own ValueAsString, in
                // order Mon to Sun, each after its label and joined with ", ", as in "Name: ...,
                // Mon: ..., ..., Sun: ...".
                return "Name: " + this.WeekProfileName!.ValueAsASCIIString +
                        ", Mon: " + this.Monday!.ValueAsString +
                    ", Tue: " + this.Tuesday!.ValueAsString +
                    ", Wed: " + this.Wednesday!.ValueAsString +
                    ", Thu: " + this.Thursday!.ValueAsString +
                    ", Fri: " + this.Friday!.ValueAsString +
                    ", Sat: " + this.Saturday!.ValueAsString +
                    ", Sun: " + this.Sunday!.ValueAsString;
            }
        }

        /// <summary>
        /// Gets or sets week profil name.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeOctetString? WeekProfileName
        {
            get
            {
                // The getters cast their slots directly and rely on the structure constructor's
                // checks and on the typed setters to keep slot 0 an octet string and slots 1 to 7
                // unsigned values.
                return (DlmsTypeOctetString?)this.values![0];
            }

            set
            {
                this.values![0] = value;
            }
        }

        /// <summary>
        /// Gets or sets Monday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Monday
        {
            get
            {
                // Slots 1 to 7 run from Monday to Sunday, so a day's slot is its position counting
                // Monday as 0, plus one; for example, Thursday is slot 4.
                return (DlmsTypeUnsigned?)this.values![1];
            }

            set
            {
                this.values![1] = value;
            }
        }

        /// <summary>
        /// Gets or sets Tuesday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Tuesday
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![2];
            }

            set
            {
                this.values![2] = value;
            }
        }

        /// <summary>
        /// Gets or sets Wednesday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Wednesday
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![3];
            }

            set
            {
                this.values![3] = value;
            }
        }

        /// <summary>
        /// Gets or sets Thursday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Thursday
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![4];
            }

            set
            {
                this.values![4] = value;
            }
        }

        /// <summary>
        /// Gets or sets Friday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Friday
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![5];
            }

            set
            {
                this.values![5] = value;
            }
        }

        /// <summary>
        /// Gets or sets Saturday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Saturday
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![6];
            }

            set
            {
                this.values![6] = value;
            }
        }

        /// <summary>
        /// Gets or sets Sunday.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? Sunday
        {
            get
            {
                // Sunday is slot 7, the last one; the array has no room beyond it.
                return (DlmsTypeUnsigned?)this.values![7];
            }

            set
            {
                this.values![7] = value;
            }
        }
    }
}
