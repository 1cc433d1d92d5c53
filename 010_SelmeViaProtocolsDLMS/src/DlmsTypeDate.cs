using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Represents the DLMS type date.
    /// </summary>
    public class DlmsTypeDate : DlmsTypeSimple
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDate"/> class.
        /// </summary>
        public DlmsTypeDate()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDate"/> class.
        /// Parses DateTime data in branch-of-bytes.
        /// </summary>
        /// <param name="rawData">Branch-of-bytes representing DlmsTypeDateTime value.</param>
        public DlmsTypeDate(ByteBuffer rawData)
        {
            parseRawData(rawData);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDate"/> class.
        /// </summary>
        /// <param name="source">Represents an octet string which represents an old date time.</param>
        public DlmsTypeDate(DlmsTypeOctetString source) : this(source.ValueAsRawData)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDate"/> class.
        /// </summary>
        /// <param name="year">Year to be set.</param>
        /// <param name="month">Month to be set.</param>
        /// <param name="dayOfMonth">Day of month to be set.</param>
        /// <param name="dayOfWeek">Day of week to be set.</param>
        public DlmsTypeDate(ushort year, byte month, byte dayOfMonth, byte dayOfWeek)
        {
            // The year is stored big-endian as two bytes; for example 2024 (0x07E8) becomes
            // yearHigh 0x07 and yearLow 0xE8. Passing 0xFFFF keeps both bytes at 0xFF, the "not
            // specified" year.
            yearHigh = (byte) ((year >> 8));
            yearLow = (byte) (year);

            this.month = month;

            this.dayOfMonth = dayOfMonth;

            this.dayOfWeek = dayOfWeek;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDate"/> class.
        /// </summary>
        /// <param name="dateTime">System DateTime to be converted to DLMS date.</param>
        public DlmsTypeDate(DateTime dateTime)
        {
            // Year is split big-endian like the ushort constructor; DateTime years never exceed
            // 9999, so the high byte is always below 0x28.
            yearHigh = (byte)((dateTime.Year >> 8));
            yearLow = (byte)(dateTime.Year);

            month = (byte)dateTime.Month;

            dayOfMonth = (byte)dateTime.Day;

            dayOfWeek = DlmsTypeDateTime.ToDlmsDayOfWeek(dateTime.DayOfWeek);
        }

        #endregion

        #region Members

        /// <summary>
        /// Defines the type identifier.
        /// </summary>
        public const byte TYPE_ID = 26;
        /// <summary>
        /// Definines the fixed length of value.
        /// </summary>
        public const byte VALUE_SIZE = 5;

        /// <summary>
        /// Represents high component of DLMS date year.
        /// </summary>
        private byte yearHigh;
        /// <summary>
        /// Represents low component of DLMS date year.
        /// </summary>
        private byte yearLow;
        /// <summary>
        /// Represents month.
        /// </summary>
        private byte month;
        /// <summary>
        /// Represents day of month.
        /// </summary>
        private byte dayOfMonth;
        /// <summary>
        /// Represents day of week.
        /// </summary>
        private byte dayOfWeek;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public override string TypeName => "date";

        /// <summary>
        /// Gets or sets the value of the DlmsTypeDateTime in invariant string representation.
        /// </summary>
        [XmlAttribute]
        public override string ValueAsInvariantString
        {
            // Month and day are zero-padded, but year and day of week are not. For example 2024,
            // 3, 5, 2 gives "2024-03-05-2", which ConvertDateInvariantStringToBytes reads back to
            // the same five bytes.
            get => DlmsTypeDateTime.DateAsInvariantString(Year, month, dayOfMonth, dayOfWeek);
            set => parseInvariantString(value);
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDate in string representation.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // Falls back to the per-field text, with wildcard and undefined markers, whenever
                // the date cannot be built as a DateTime, for example when the year is 0xFFFF or
                // the day is "last day of month".
                return ValueIsDateTime ? ValueAsDateTime.ToShortDateString() : DlmsTypeDateTime.DateToString(
                    Year,
                    month,
                    dayOfMonth,
                    dayOfWeek);
            }
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDate in double.
        /// </summary>
        public override double ValueAsDouble
        {
            get
            {
                // The date is turned into an OLE Automation date at midnight. Only years 100
                // through 9999 are accepted, so years 1 to 99 pass ValueIsDateTime but are not
                // numbers.
                return ValueIsNumber ? ValueAsDateTime.ToOADate() : throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeDate.ValueAsDateTime: Cannot convert the value to a double.");
            }
        }

        /// <summary>
        /// Gets a bool value indicating, if this DlmsTypeDate can be represented as double.
        /// </summary>
        public override bool ValueIsNumber
        {
            get => ValueIsDateTime && DlmsTypeDateTime.ValueIsInOADateRange(Year);
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDate in raw data format.
        /// </summary>
        [XmlIgnore]
        public override ByteBuffer ValueAsRawData
        {
            get => createRawData(yearHigh, yearLow, month, dayOfMonth, dayOfWeek);
            set => parseRawData(value);
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDate in System DateTime structure.
        /// </summary>
        public override DateTime ValueAsDateTime
        {
            get
            {
                if (ValueIsDateTime)
                {
                    // Day of week is ignored here, so a stored weekday that contradicts the date
                    // does not stop the conversion.
                    return new DateTime(Year, month, dayOfMonth);
                }

                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeDate.ValueAsDateTime: Cannot convert the value to a date/time.");
            }
        }

        /// <summary>
        /// Gets a bool value indicating, if this DlmsTypeDate can be represented as System DateTime structure.
        /// </summary>
        public override bool ValueIsDateTime
        {
            get => DlmsTypeDateTime.DateIsValid(Year, month, dayOfMonth);
        }

        /// <summary>
        /// Returns the DLMS Year component of the DlmsTypeDate as an unsigned short value.
        /// </summary>
        public ushort Year
        {
            // Argument order is low byte then high byte, the reverse of the field order in the raw
            // data.
            get => DlmsTypeDateTime.YearBytesToUShort(yearLow, yearHigh);
        }

        /// <summary>
        /// Returns the DLMS Month component of the DlmsTypeDate as an byte value.
        /// </summary>
        public byte Month
        {
            get => month;
        }

        /// <summary>
        /// Returns the DLMS DayOfMonth component of the DlmsTypeDate as an byte value.
        /// </summary>
        public byte DayOfMonth
        {
            get => dayOfMonth;
        }

        /// <summary>
        /// Returns the DLMS DayOfWeek component of the DlmsTypeDate as an byte value.
        /// </summary>
        public byte DayOfWeek
        {
            get => dayOfWeek;
        }

        #endregion

        #region Methods
        private static ByteBuffer createRawData(
            byte yearHigh,
            byte yearLow,
            byte month,
            byte dayOfMonth,
            byte dayOfWeek
            )
        {
            // Rezervuj si pole.
            byte[] buffer = { yearHigh, yearLow, month, dayOfMonth, dayOfWeek };
            // Vrat pole.
            return buffer;
        }

        /// <summary>
        /// Parses raw data.
        /// </summary>
        /// <param name="rawData">Byte buffer with raw data.</param>
        private void parseRawData(ByteBuffer rawData)
        {
            // Exactly VALUE_SIZE (5) bytes are required, so setValue can index 0 to 4 without
            // checking again.
            if (rawData == null) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDate.parseRawData: RawData is null.");
            if (rawData.Count != 5) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDate.parseRawData: Invalid data length.");

            setValue(rawData);
        }

        /// <summary>
        /// Parses data in invariant string into particular fields.
        /// </summary>
        /// <param name="invariantString">Invariant string.</param>
        private void parseInvariantString(string invariantString)
        {
            if (string.IsNullOrEmpty(invariantString)) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseInvariantString: InvariantString is null or empty.");

            // The string must have four '-'-separated parts. Any part that does not parse as a
            // number throws, so wildcards have to be given as their numeric values, for example
            // 65535 for the year.
            var rawData = DlmsTypeDateTime.ConvertDateInvariantStringToBytes(invariantString);

            setValue(rawData);
        }

        /// <summary>
        /// The caller must pass at least five bytes in wire order: year high, year low, month, day
        /// of month, day of week.
        /// </summary>
        private void setValue(ByteBuffer data)
        {
            yearHigh = data[0];
            yearLow = data[1];
            month = data[2];
            dayOfMonth = data[3];
            dayOfWeek = data[4];
        }
        #endregion
    }
}
