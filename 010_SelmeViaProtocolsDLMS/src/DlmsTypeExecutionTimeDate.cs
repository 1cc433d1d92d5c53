namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Two-element structure holding an execution time and date, each stored as an octet string.
    /// </summary>
    public class DlmsTypeExecutionTimeDate : DlmsTypeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeExecutionTimeDate" /> class.
        /// </summary>
        public DlmsTypeExecutionTimeDate() 
        {
            values = new DlmsType[2];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeExecutionTimeDate" /> class.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="date">The date.</param>
        public DlmsTypeExecutionTimeDate(DlmsTypeOctetString time, DlmsTypeOctetString date):this()
        {
            // The two parts are stored as given; no type or length check is made on this path.
            values[0] = time;
            values[1] = date;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeExecutionTimeDate" /> class.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="date">The date.</param>
        public DlmsTypeExecutionTimeDate(DlmsTypeTime time, DlmsTypeDate date):
            this(new DlmsTypeOctetString(time.ValueAsRawData), new DlmsTypeOctetString(date.ValueAsRawData))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeExecutionTimeDate" /> class.
        /// </summary>
        public DlmsTypeExecutionTimeDate(DlmsTypeStructure source) : this()
        {
            // Messages for the two slots say ClassId and Version, although the slots hold time and
            // date.
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeExecutionTimeDate)}: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeExecutionTimeDate)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeExecutionTimeDate)}: Invalid type of ClassId in Source.");

            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeExecutionTimeDate)}: Invalid type of Version in Source.");

            values[1] = source[1];
        }

        public override string ValueAsString
        {
            get
            {
                // Time and Date never return null because each read creates a new object, so this
                // fallback is reached only if that conversion allows it.
                if (Time == null || Date == null)
                    return base.ToString();

                return Time.ToString() + " " + Date.ToString();
            }
        }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeTime Time
        {
            // A new time object is built from the stored octets on every read; changes to it are
            // not written back.
            get { return new DlmsTypeTime(((DlmsTypeSimple)values[0]).ValueAsRawData); }
            // The setter stores the typed object itself, while the structure constructor stores
            // octet strings, so values[0] can hold either type.
            set { values[0] = value; }
        }

        /// <summary>
        /// Gets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDate Date
        {
            // Same as Time: every read creates a new date object from the octets in values[1].
            get { return new DlmsTypeDate(((DlmsTypeSimple)values[1]).ValueAsRawData); }
            set { values[1] = value; }
        }
    }
}
