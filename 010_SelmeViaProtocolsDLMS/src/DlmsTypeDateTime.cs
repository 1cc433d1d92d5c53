using System;
using System.Resources;
using System.Text;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Represents the DLMS type date_time.
    /// </summary>
    public class DlmsTypeDateTime : DlmsTypeSimple
    {

        #region Enums
        /// <summary>
        /// Defines values of wild card of year DLMS date/time component.
        /// </summary>
        public enum WildCardNotSpecified : int
        {
            // Year.
            Year = 0xFFFF,

            // Deviation.
            Deviation = -0x8000,

            // Other DLMS date/time components.
            Other = 0xff,
        }

        /// <summary>
        /// Defines values of wild card of month DLMS date/time component.
        /// </summary>
        public enum WildCardMonth : byte
        {
            // Daylight savings begin.
            DaylightSavingsBegin = 0xfe,

            // Daylight savings end.
            DaylightSavingsEnd = 0xfd,
        }

        /// <summary>
        /// Defines values of wild card of day of month DLMS date/time component.
        /// </summary>
        public enum WildCardDayOfMonth : byte
        {
            // Second last day of month.
            SecondLastDayOfMonth = 0xfd,

            // Last day of month.
            LastDayOfMonth = 0xfe,

        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        public DlmsTypeDateTime()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// Parses DateTime data in branch-of-bytes.
        /// </summary>
        /// <param name="rawData">Branch-of-bytes representing DlmsTypeDateTime value.</param>
        public DlmsTypeDateTime(ByteBuffer rawData)
        {
            parseRawData(rawData);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        /// <param name="source">Represents an octet string which represents an old date time.</param>
        public DlmsTypeDateTime(DlmsTypeOctetString source)
        {
            parseRawData(source.ValueAsRawData);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        /// <param name="year">Year to be set.</param>
        /// <param name="month">Month to be set.</param>
        /// <param name="dayOfMonth">Day of month to be set.</param>
        /// <param name="dayOfWeek">Day of week to be set.</param>
        /// <param name="hour">Hour to be set.</param>
        /// <param name="minute">Minute to be set.</param>
        /// <param name="second">Second to be set.</param>
        /// <param name="hundredth">Hundredth to be set.</param>
        /// <param name="deviation">Deviation to be set.</param>
        /// <param name="clockStatus">Clock status to be set.</param>
        public DlmsTypeDateTime(
            ushort year, byte month, byte dayOfMonth, byte dayOfWeek,
            byte hour, byte minute, byte second, byte hundredth,
            short deviation, byte clockStatus
            )
        {
            yearHigh = (byte)((year >> 8));
            yearLow = (byte)(year);

            this.month = month;

            this.dayOfMonth = dayOfMonth;

            this.dayOfWeek = dayOfWeek;

            this.hour = hour;

            this.minute = minute;

            this.second = second;

            this.hundredth = hundredth;

            // Deviation is a signed 16-bit count of minutes stored big-endian. For example, -60
            // (0xFFC4) becomes high 0xFF and low 0xC4.
            deviationHigh = (byte)((deviation >> 8));
            deviationLow = (byte)(deviation);

            this.clockStatus = clockStatus;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        /// <param name="dt">System DateTime to be converted to DLMS date/time.</param>
        public DlmsTypeDateTime(DateTime dt)
            : this(
            (ushort)dt.Year,
            (byte)dt.Month,
            (byte)dt.Day,
            DlmsTypeDateTime.ToDlmsDayOfWeek(dt.DayOfWeek),
            (byte)dt.Hour,
            (byte)dt.Minute,
            (byte)dt.Second,
            (byte)(dt.Millisecond * 0.1),
            (short)0,
            0)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        /// <param name="dateTime">System DateTime to be converted to DLMS date/time.</param>
        /// <param name="deviation">Data contained in status byte, which is od type signed short.</param>
        /// <param name="clockStatus">Data contained in status byte, which is od type signed short.</param>
        public DlmsTypeDateTime(DateTime dateTime, long deviation, byte clockStatus)
            : this(dateTime)
        {
            // Only the low 16 bits of the long are kept. There is no range check here, unlike the
            // TimeZoneInfo constructor.
            deviationHigh = (byte)(deviation >> 8);
            deviationLow = (byte)(deviation);

            this.clockStatus = clockStatus;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDateTime"/> class.
        /// </summary>
        /// <param name="dateTime">System DateTime to be converted to DLMS date/time.</param>
        /// <param name="zoneInfo">Time zone information.</param>
        /// <param name="ignoreDst">If true, daylight saving will be ignored.</param>
        public DlmsTypeDateTime(DateTime dateTime, TimeZoneInfo zoneInfo, Boolean ignoreDst)
            : this(dateTime)
        {
            byte status = 0x00;
            // Without daylight saving, the base offset is used. For example, a zone with
            // BaseUtcOffset +01:00 stores 60 and clock status 0.
            long deviation = (long)zoneInfo.BaseUtcOffset.TotalMinutes;

            if (!ignoreDst && zoneInfo.IsDaylightSavingTime(dateTime))
            {
                // The top status bit (0x80) marks daylight saving as active. In that case the
                // actual offset at dateTime replaces the base offset, for example 120 instead of
                // 60.
                status = 0b10000000;
                deviation = (long)zoneInfo.GetUtcOffset(dateTime).TotalMinutes;
            }

            // Any offset outside ±720 minutes is replaced by the fixed value 0x0800 rather than
            // being clamped to the limit.
            if (deviation > MAX_DEVIATION || deviation < MIN_DEVIATION)
                deviation = 0x0800;

            this.deviationHigh = (byte)(deviation >> 8);
            this.deviationLow = (byte)(deviation);

            this.clockStatus = status;
        }

        #endregion

        #region Members

        /// <summary>
        /// Defines the type identifier.
        /// </summary>
        public const byte TYPE_ID = 25;
        /// <summary>
        /// Defines the fixed length of value.
        /// </summary>
        public const byte VALUE_SIZE = 12;

        /// <summary>
        /// Represents high component of DLMS date/time year.
        /// </summary>
        private byte yearHigh;
        /// <summary>
        /// Represents low component of DLMS date/time year.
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
        /// <summary>
        /// Represents hour.
        /// </summary>
        private byte hour;
        /// <summary>
        /// Represents minute.
        /// </summary>
        private byte minute;
        /// <summary>
        /// Represents second.
        /// </summary>
        private byte second;
        /// <summary>
        /// Represents 1/100 second.
        /// </summary>
        private byte hundredth;
        /// <summary>
        /// Represents high component of deviation.
        /// </summary>
        private byte deviationHigh;
        /// <summary>
        /// Represents low component of deviation.
        /// </summary>
        private byte deviationLow;
        /// <summary>
        /// Represents clock status.
        /// </summary>
        private byte clockStatus;

        /// <summary>
        /// Separates parts of date time.
        /// </summary>
        private const char DATETIME_PARTS_DELIMITER = ' ';
        /// <summary>
        /// Separates components of date.
        /// </summary>
        private const char DATE_DELIMITER = '.';
        /// <summary>
        /// Separates components of time.
        /// </summary>
        private const char TIME_DELIMITER = ':';
        /// <summary>
        /// Separates seconds and hundredth.
        /// </summary>
        private const char HUNDREDTH_DELIMITER = '.';

        /// <summary>
        /// Separates parts of date time in invariant string.
        /// </summary>
        private const char INVARIANT_DATETIME_PARTS_DELIMITER = '#';
        /// <summary>
        /// Separates components of date in invariant string
        /// </summary>
        private const char INVARIANT_DATE_DELIMITER = '-';
        /// <summary>
        /// Separates components of time in invariant string.
        /// </summary>
        private const char INVARIANT_TIME_DELIMITER = ':';
        /// <summary>
        /// Separates seconds and hundredth in invariant string.
        /// </summary>
        private const char INVARIANT_HUNDREDTH_DELIMITER = '.';

        /// <summary>
        /// Resource manager. Associating resources and objects in assembly.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeDateTime));

        #region Max and min values
        /// <summary>
        /// Maximum day of month.
        /// </summary>
        private const byte MAX_DAY_IN_MONTH = 31;
        /// <summary>
        /// Maximum deviation.
        /// </summary>
        private const short MAX_DEVIATION = 720;
        /// <summary>
        /// Maximum hour in a day.
        /// </summary>
        private const byte MAX_HOUR_IN_DAY = 23;
        /// <summary>
        /// Maximum hundredths in a second.
        /// </summary>
        private const byte MAX_HUNDREDTH_IN_SECOND = 99;
        /// <summary>
        /// Maximum minute in an hour.
        /// </summary>
        private const byte MAX_MINUTE_IN_HOUR = 59;
        /// <summary>
        /// Maximum second in a minute.
        /// </summary>
        private const byte MAX_SECOND_IN_MINUTE = 59;
        /// <summary>
        /// Minimum deviation.
        /// </summary>
        private const short MIN_DEVIATION = -720;
        /// <summary>
        /// Minute in 1 hour.
        /// </summary>
        private const byte MINUTES_IN_HOUR = 60;
        /// <summary>
        /// Maximum year representable as OADate format.
        /// </summary>
        private const ushort MAX_OADATE = 9999;
        /// <summary>
        /// Minimum year representable as OADate format.
        /// </summary>
        private const ushort MIN_OADATE = 100;
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public override string TypeName => "date-time";

        /// <summary>
        /// Gets or sets the value of the DlmsTypeDateTime in invariant string representation.
        /// </summary>
        [XmlAttribute]
        public override string ValueAsInvariantString
        {
            get
            {
                var _deviation = deviationAsFormatedString();

                // Layout is "year-MM-DD-dow#HH:MM:SS.hh#±HH:MM#status". For example,
                // 2024-03-05-2#13:07:09.05#+01:00#128. A deviation of -0x8000 is written as a
                // formatted offset, not as the wildcard text, but the parser only recognises the
                // wildcard text.
                return $"{Year}{INVARIANT_DATE_DELIMITER}{month:D2}{INVARIANT_DATE_DELIMITER}{dayOfMonth:D2}{INVARIANT_DATE_DELIMITER}{dayOfWeek}{INVARIANT_DATETIME_PARTS_DELIMITER}" +
                    $"{hour:D2}{INVARIANT_TIME_DELIMITER}{minute:D2}{INVARIANT_TIME_DELIMITER}{second:D2}{INVARIANT_HUNDREDTH_DELIMITER}{hundredth:D2}{INVARIANT_DATETIME_PARTS_DELIMITER}" +
                    $"{_deviation}{INVARIANT_DATETIME_PARTS_DELIMITER}{clockStatus}";
            }
            set
            {
                parseInvariantString(value);
            }
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDateTime in string representation.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                // A valid value is shown in the current culture's format, without weekday,
                // deviation or status. Only an invalid or wildcard value shows all twelve fields.
                if (ValueIsDateTime) return this.ValueAsDateTime.ToString();
                else
                {
                    // Transform year to string.
                    string _year = yearToString(Year);

                    // Transform month to string.
                    string _month = monthToString(month);

                    // Transform day of month to string.
                    string _dayOfMonth = dayOfMonthToString(Year, month, dayOfMonth);

                    // Transform day of week to string.
                    string _dayOfWeek = dayOfWeekToString(dayOfWeek);

                    // Transform hour to string.
                    string _hour = hourToString(hour);

                    // Transform minute to string.
                    string _minute = minuteToString(minute);

                    // Transform second to string.
                    string _second = secondToString(second);

                    // Transfmor hundredth to string.
                    string _hundredth = hundredthToString(hundredth);

                    // Transform deviation to string.
                    string _deviation = deviationToString();

                    // Return full string representation of DlmsTypeDateTime.
                    return $"{_year}{DATE_DELIMITER}{_month}{DATE_DELIMITER}{_dayOfMonth}{DATE_DELIMITER}{_dayOfWeek}{DATETIME_PARTS_DELIMITER}" +
                        $"{_hour}{TIME_DELIMITER}{_minute}{TIME_DELIMITER}{_second}{HUNDREDTH_DELIMITER}{_hundredth}{DATETIME_PARTS_DELIMITER}{_deviation}{DATETIME_PARTS_DELIMITER}{clockStatus}";
                }
            }
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDateTime in class double.
        /// </summary>
        public override double ValueAsDouble
        {
            get
            {
                if (ValueIsNumber)
                    return ValueAsDateTime.ToOADate();
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeDateTime.ValueAsDateTime: Cannot convert the value to a double.");
            }
        }
        /// <summary>
        /// Gets a boolean value indicating, if this DlmsTypeDateTime can be represented as double.
        /// </summary>
        public override bool ValueIsNumber
        {
            // A DateTime exists for years 1 to 99, but OLE Automation dates do not. This extra
            // range check keeps ToOADate from being called on those years.
            get => ValueIsDateTime && ValueIsInOADateRange(Year);
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDateTime in raw data format.
        /// </summary>
        [XmlIgnore]
        public override ByteBuffer ValueAsRawData
        {
            get => createRawData(yearHigh, yearLow, month, dayOfMonth, dayOfWeek, hour,
                    minute, second, hundredth, deviationHigh, deviationLow, clockStatus);
            set => parseRawData(value);
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDateTime in System.DateTime structure.
        /// </summary>
        public override DateTime ValueAsDateTime
        {
            get
            {
                if (ValueIsDateTime)
                {
                    // Set default 0 value to hundreds when hundred is not specified and validation ignored.
                    byte realHundredth = this.hundredth;
                    // With validation off, an out-of-range hundredth such as 0xFF is treated as 0
                    // so that the DateTime constructor does not throw. With validation on,
                    // ValueIsDateTime has already rejected it.
                    if (!hundredthIsValid(realHundredth) && !this.ValidateHundreths) realHundredth = 0;

                    // Hundredths become milliseconds, so 5 becomes 50 ms. Deviation and clock
                    // status are dropped, and the result has DateTimeKind.Unspecified.
                    return new DateTime(Year, month, dayOfMonth, hour, minute, second, realHundredth * 10);
                }
                else
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeDateTime.ValueAsDateTime: Cannot convert the value to a date/time.");
                }
            }
        }

        /// <summary>
        /// Gets a boolean value indicating, if this DlmsTypeDateTime can be represented as System DateTime structure.
        /// </summary>
        public override bool ValueIsDateTime
        {
            get
            {
                // With validation off, the hundredth is checked as 0, so any stored byte passes.
                var _hundredth = ValidateHundreths ? this.hundredth : (byte)0;

                return DateIsValid(this.Year, this.month, this.dayOfMonth) && TimeIsValid(this.hour, this.minute, this.second, _hundredth);
            }
        }

        /// <summary>
        /// Returns the DLMS Year component of the DlmsTypeDateTime as an unsigned short value.
        /// </summary>
        public ushort Year
        {
            get => YearBytesToUShort(yearLow, yearHigh);
        }

        /// <summary>
        /// Returns the DLMS Month component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte Month
        {
            get => month;
        }

        /// <summary>
        /// Returns the DLMS DayOfMonth component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte DayOfMonth
        {
            get => dayOfMonth;
        }

        /// <summary>
        /// Returns the DLMS DayOfWeek component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte DayOfWeek
        {
            get => dayOfWeek;
        }

        /// <summary>
        /// Returns the DLMS Hour component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte Hour
        {
            get => hour;
        }

        /// <summary>
        /// Returns the DLMS Minute component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte Minute
        {
            get => minute;
        }

        /// <summary>
        /// Returns the DLMS Second component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte Second
        {
            get => second;
        }

        /// <summary>
        /// Returns the DLMS Hundredth component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte Hundredth
        {
            get => hundredth;
        }

        /// <summary>
        /// Returns the DLMS Deviation component of the DlmsTypeDateTime as an signed short value.
        /// </summary>
        public short Deviation
        {
            get => deviationBytesToShort();
        }

        /// <summary>
        /// Returns the DLMS ClockStatus component of the DlmsTypeDateTime as an byte value.
        /// </summary>
        public byte ClockStatus
        {
            get => clockStatus;
        }

        /// <summary>
        /// Gets or sets the value indicating, if hundreds will be validated.
        /// </summary>
        [XmlIgnore]
        public bool ValidateHundreths
        {
            get; set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates raw data from given arguments.
        /// </summary>
        /// <param name="yearHigh">High component of year.</param>
        /// <param name="yearLow">Low component of year.</param>
        /// <param name="month">Month.</param>
        /// <param name="dayOfMonth">Day of month.</param>
        /// <param name="dayOfWeek">Day of week.</param>
        /// <param name="hour">Hour.</param>
        /// <param name="minute">Minute.</param>
        /// <param name="second">Second.</param>
        /// <param name="hundredth">Hundredth.</param>
        /// <param name="deviationHigh">High component of deviation.</param>
        /// <param name="deviationLow">Low component of deviation.</param>
        /// <param name="clockStatus">Clock status.</param>
        /// <returns>Byte buffer composed of the given arguments.</returns>
        private static ByteBuffer createRawData(
            byte yearHigh,
            byte yearLow,
            byte month,
            byte dayOfMonth,
            byte dayOfWeek,
            byte hour,
            byte minute,
            byte second,
            byte hundredth,
            byte deviationHigh,
            byte deviationLow,
            byte clockStatus
            )
        {
            // Rezervuj si pole.
            byte[] buffer = { yearHigh, yearLow, month, dayOfMonth, dayOfWeek, hour, minute, second,
                                hundredth, deviationHigh, deviationLow, clockStatus };
            // Vrat pole.
            return buffer;
        }

        /// <summary>
        /// Parses raw data.
        /// </summary>
        /// <param name="rawData">Byte buffer with raw data.</param>
        private void parseRawData(ByteBuffer rawData)
        {
            if (rawData == null) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseRawData: RawData is null.");
            if (rawData.Count != 12) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseRawData: Invalid data length.");

            setValue(rawData);
        }

        /// <summary>
        /// Parses data in invariant string into particular fields.
        /// </summary>
        /// <param name="invariantString">Invariant string.</param>
        private void parseInvariantString(string invariantString)
        {
            if (string.IsNullOrEmpty(invariantString)) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseInvariantString: InvariantString is null or empty.");

            // Exactly four '#' parts are required: date, time, deviation and status.
            string[] parts = invariantString.Split(INVARIANT_DATETIME_PARTS_DELIMITER);

            if (parts.Length != 4) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseInvariantString: Invalid InvariantString format.");

            string[] date = splitDatePartOfInvariantString(parts[0]);

            string[] time = splitTimePartOfInvariantString(parts[1]);

            byte[] _date = dateStringsToBytes(date);

            byte[] _time = timeStringsToBytes(time);

            string _deviation = parts[2];
            byte[] tmpDeviation = deviationToBytes(_deviation);

            // The status part goes through Convert.ToByte, so non-numeric or out-of-range text
            // throws FormatException or OverflowException rather than DlmsException.
            byte[] resultRawData = toByteArray(_date, _time, tmpDeviation, Convert.ToByte(parts[3]));

            setValue(resultRawData);
        }

        /// <summary>
        /// Represents day of week as byte as defined in DLMS standard, calculated from system DateTime.
        /// </summary>
        /// <param name="dayOfWeek">Input system day of week.</param>
        /// <returns>Day of week as byte as defined in DLMS standard.</returns>
        public static byte ToDlmsDayOfWeek(DayOfWeek dayOfWeek)
        {
            // System.DayOfWeek counts Sunday as 0, and the encoding here counts Monday as 1
            // through Sunday as 7. Monday to Saturday therefore keep their numeric value and only
            // Sunday changes.
            switch (dayOfWeek)
            {
                case System.DayOfWeek.Monday:
                case System.DayOfWeek.Tuesday:
                case System.DayOfWeek.Wednesday:
                case System.DayOfWeek.Thursday:
                case System.DayOfWeek.Friday:
                case System.DayOfWeek.Saturday:
                    return (byte)dayOfWeek;
                case System.DayOfWeek.Sunday:
                    return 7;
            }

            // Only reached for values outside the enum; 255 is the "not specified" day of week.
            return 255;
        }

        /// <summary>
        /// Represents day of week, which holds DateTime structure from day of week specified in DLMS.
        /// </summary>
        /// <param name="dayOfWeek">DLMS day of week.</param>
        /// <returns>DateTime structure day of week.</returns>
        public static DayOfWeek FromDlmsDayOfWeek(byte dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case 1:
                    return System.DayOfWeek.Monday;
                case 2:
                    return System.DayOfWeek.Tuesday;
                case 3:
                    return System.DayOfWeek.Wednesday;
                case 4:
                    return System.DayOfWeek.Thursday;
                case 5:
                    return System.DayOfWeek.Friday;
                case 6:
                    return System.DayOfWeek.Saturday;
                case 7:
                    return System.DayOfWeek.Sunday;
                default:
                    // Wildcard 0xFF and 0 are also rejected here.
                    throw new ArgumentException(nameof(dayOfWeek));
            }
        }


        #region Parse invariant string

        /// <summary>
        /// Converts date part of invariant string into bytes.
        /// </summary>
        /// <param name="dateString">Date part of invariant string.</param>
        /// <returns></returns>
        protected internal static byte[] ConvertDateInvariantStringToBytes(string dateString)
        {
            string[] fragments = splitDatePartOfInvariantString(dateString);
            return dateStringsToBytes(fragments);
        }

        /// <summary>
        /// Splits date part of invariant string into string components.
        /// </summary>
        /// <param name="dateString">Date part of invariant string.</param>
        /// <returns></returns>
        private static string[] splitDatePartOfInvariantString(string dateString)
        {
            string[] date = dateString.Split(INVARIANT_DATE_DELIMITER);

            if (date.Length != 4) throw new DlmsException(
                                             DlmsExceptionKind.InvalidDataFormat,
                                             "DlmsTypeDateTime.parseInvariantString: Invalid date format.");
            return date;
        }

        /// <summary>
        /// Converts time part of invariant string into bytes.
        /// </summary>
        /// <param name="timeString">Time part of invariant string.</param>
        /// <returns></returns>
        protected internal static byte[] ConvertTimeInvariantStringToBytes(string timeString)
        {
            string[] fragments = splitTimePartOfInvariantString(timeString);
            return timeStringsToBytes(fragments);
        }

        /// <summary>
        /// Splits time part of invariant string into string components.
        /// </summary>
        /// <param name="timeString">Time part of invariant string.</param>
        private static string[] splitTimePartOfInvariantString(string timeString)
        {
            string[] time = new string[4];
            string[] tmpTimes = timeString.Split(INVARIANT_TIME_DELIMITER);

            // Check time.
            if (tmpTimes.Length != 3) throw new DlmsException(
                                                  DlmsExceptionKind.InvalidDataFormat,
                                                  "DlmsTypeDateTime.parseInvariantString: Invalid time format.");

            // Extract seconds and hundredth.
            string[] secondsAndHundredth = tmpTimes[2].Split(INVARIANT_HUNDREDTH_DELIMITER);
            // Check length.
            if (secondsAndHundredth.Length != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeDateTime.parseInvariantString: Invalid seconds and decimals format.");

            // Build time array.
            Array.Copy(tmpTimes, 0, time, 0, 2);
            // The result is always four strings: hour, minute, second and hundredth. For example
            // "13:07:09.05" gives ["13","07","09","05"].
            Array.Copy(secondsAndHundredth, 0, time, 2, 2);

            return time;
        }

        #endregion

        #region Parse to bytes

        /// <summary>
        /// Sets the new value of all members of DlmsTypeDateTime.
        /// </summary>
        /// <param name="data">Given byte representation of new value.</param>
        private void setValue(ByteBuffer data)
        {
            yearHigh = data[0];
            yearLow = data[1];
            month = data[2];
            dayOfMonth = data[3];
            dayOfWeek = data[4];
            hour = data[5];
            minute = data[6];
            second = data[7];
            hundredth = data[8];
            deviationHigh = data[9];
            deviationLow = data[10];
            clockStatus = data[11];
        }

        /// <summary>
        /// Transforms given date from string to byte representation.
        /// </summary>
        /// <param name="date">String array of date components.</param>
        /// <returns>Byte array of date components.</returns>
        private static byte[] dateStringsToBytes(string[] date)
        {
            ushort year = YearStringToUShort(date[0]);
            byte month = monthStringToByte(date[1]);
            byte dayOfMonth = dayOfMonthStringToByte(date[2]);
            byte dayOfWeek = dayOfWeekStringToByte(date[3]);

            // Same big-endian year split as the raw data. For example 65535 gives 0xFF, 0xFF, the
            // year wildcard.
            byte[] result = { (byte)(year >> 8), (byte)year, month, dayOfMonth, dayOfWeek };

            return result;
        }

        /// <summary>
        /// Transforms given time from string to the byte representation.
        /// </summary>
        /// <param name="time">String array of time components.</param>
        /// <returns>Byte array of time components.</returns>
        private static byte[] timeStringsToBytes(string[] time)
        {
            byte hour = timeStringToByte(time[0]);
            byte minute = timeStringToByte(time[1]);
            byte second = timeStringToByte(time[2]);
            byte hundredth = timeStringToByte(time[3]);

            byte[] result = { hour, minute, second, hundredth };

            return result;
        }

        /// <summary>
        /// Transforms given deviation from string representation to the byte representation.
        /// </summary>
        /// <param name="deviation">Deviation in string representation.</param>
        /// <returns>Deviation in byte representation (high byte first).</returns>
        private static byte[] deviationToBytes(string deviation)
        {
            byte[] arr;

            // The wildcard is matched against the localized text from the resource manager, so it
            // only parses back under the same UI culture that produced it.
            if (string.Equals(deviation, rsNotSpecified)) return deviationShortToBytes((short)WildCardNotSpecified.Deviation);

            short _deviation;

            if (deviationTryParseToMinutes(deviation, out _deviation))
            {
                arr = deviationShortToBytes(_deviation);
                return arr;
            }

            throw new DlmsException(string.Format("DlmsTypeDateTime.deviationToBytes: String representation of deviation cannot be evaluated. Given string: {0}", deviation));
        }

        /// <summary>
        /// Splits deviation into high and low byte.
        /// </summary>
        /// <param name="deviation">Deviation in minutes.</param>
        /// <returns>High byte followed by low byte.</returns>
        private static byte[] deviationShortToBytes(short deviation)
        {
            return new byte[] { (byte)(deviation >> 8), (byte)deviation };
        }

        /// <summary>
        /// Transforms given string deviation to signed short in minutes.
        /// </summary>
        /// <returns>Parsed deviation.</returns>
        private static bool deviationTryParseToMinutes(string deviation, out short _deviation)
        {
            string[] time = deviation.Split(':');

            if (time.Length != 2) throw new DlmsException(
                                              DlmsExceptionKind.InvalidDataFormat,
                                              "DlmsTypeDateTime.deviationTryParseToMinutes: Deviation has invalid format.");

            short hours;
            short minutes;

            if (short.TryParse(time[0], out hours) && short.TryParse(time[1], out minutes))
            {
                // The sign of the hours part is applied to the minutes as well, so "-01:30" gives
                // -90 and not -30. Checking for "-" also covers "-00:30", where hours parse as 0.
                if (time[0].Contains("-")) _deviation = (short)(hours * 60 - minutes);
                else _deviation = (short)(hours * 60 + minutes);

                // Never returns false; every failure throws, so the caller's throw after the call
                // is not reached.
                return true;
            }

            throw new DlmsException(string.Format("DlmsTypeDateTime.deviationTryParseToMinutes: String representation of deviation cannot be evaluated. Given string: {0}", deviation));
        }

        /// <summary>
        /// Transforms given year from string to unsigned short.
        /// </summary>
        /// <param name="year">Year in string representation.</param>
        /// <returns>Year in unsigned short representation.</returns>
        protected internal static ushort YearStringToUShort(string year)
        {
            ushort _year;

            if (ushort.TryParse(year, out _year)) return _year;

            throw new DlmsException(string.Format("DlmsTypeDateTime.yearStringToUShort: String representation of year cannot be evaluated. Given string: {0}", year));
        }

        /// <summary>
        /// Transforms given month from string representation to the byte representation.
        /// </summary>
        /// <param name="month">Month in string representation.</param>
        /// <returns>Month in byte representation.</returns>
        private static byte monthStringToByte(string month)
        {
            byte _month;

            if (byte.TryParse(month, out _month)) return _month;

            else throw new DlmsException(string.Format("DlmsTypeDateTime.monthStringToByte: String representation of month cannot be evaluated. Given string: {0}", month));
        }

        /// <summary>
        /// Transforms given day of month from string representation to the byte representation.
        /// </summary>
        /// <param name="dayOfMonth">Day of month in string representation.</param>
        /// <returns>Day of month in byte representation.</returns>
        private static byte dayOfMonthStringToByte(string dayOfMonth)
        {
            byte _dayOfMonth;

            if (byte.TryParse(dayOfMonth, out _dayOfMonth)) return _dayOfMonth;

            else throw new DlmsException(string.Format("DlmsTypeDateTime.dayOfMonthStringToByte: String representation of dayOfMonth cannot be evaluated. Given string: {0}", dayOfMonth));
        }

        /// <summary>
        /// Transforms given day of week from string representation to the byte representation.
        /// </summary>
        /// <param name="dayOfWeek">Day of week in string representation.</param>
        /// <returns>Day of week in byte representation.</returns>
        private static byte dayOfWeekStringToByte(string dayOfWeek)
        {
            byte _dayOfWeek;

            if (byte.TryParse(dayOfWeek, out _dayOfWeek))
                return Convert.ToByte(dayOfWeek);

            else throw new DlmsException(string.Format("DlmsTypeDateTime.dayOfWeekStringToByte: String representation of dayOfWeek cannt be evaluated. Given string: {0}", dayOfWeek));
        }

        /// <summary>
        /// Transforms given time component from string representation to the byte reperesntation.
        /// </summary>
        /// <param name="time">Time component in string representation.</param>
        /// <returns>Time component in byte representation.</returns>
        private static byte timeStringToByte(string time)
        {
            byte _time;

            if (byte.TryParse(time, out _time)) return _time;

            else throw new DlmsException(string.Format("DlmsTypeDateTime.timeStringToByte: String representation of year cannot be evaluated. Given string: {0}", time));
        }

        #endregion

        #region Transform to byte array

        /// <summary>
        /// Transforms given parameters into array of bytes.
        /// </summary>
        /// <param name="date">Array of date components.</param>
        /// <param name="time">Array of time components.</param>
        /// <param name="deviation">Array of deviation bytes.</param>
        /// <param name="status">Clock status as a byte.</param>
        /// <returns></returns>
        private static byte[] toByteArray(byte[] date, byte[] time, byte[] deviation, byte status)
        {
            // Offsets follow the raw layout: date 0 to 4, time 5 to 8, deviation 9 to 10 and
            // status 11.
            byte[] tmp = new byte[12];
            date.CopyTo(tmp, 0);
            time.CopyTo(tmp, 5);
            deviation.CopyTo(tmp, 9);
            tmp[11] = status;

            return tmp;
        }

        #endregion

        #region ToString methods
        /// <summary>
        /// Creates the date component in string representation.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <param name="month">Month component.</param>
        /// <param name="dayOfMonth">Day of month component.</param>
        /// <param name="dayOfWeek">Day of week component.</param>
        /// <returns></returns>
        protected internal static string DateToString(ushort year, byte month, byte dayOfMonth, byte dayOfWeek)
        {
            return $"{yearToString(year)}{DATE_DELIMITER}{monthToString(month)}{DATE_DELIMITER}{dayOfMonthToString(year, month, dayOfMonth)}{DATE_DELIMITER}{dayOfWeekToString(dayOfWeek)}";
        }

        /// <summary>
        /// Creates the date component in invariant string.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <param name="month">Month component.</param>
        /// <param name="dayOfMonth">Day of month component.</param>
        /// <param name="dayOfWeek">Day of week component.</param>
        /// <returns></returns>
        protected internal static string DateAsInvariantString(ushort year, byte month, byte dayOfMonth, byte dayOfWeek)
        {
            return $"{year}{INVARIANT_DATE_DELIMITER}{month:D2}{INVARIANT_DATE_DELIMITER}{dayOfMonth:D2}{INVARIANT_DATE_DELIMITER}{dayOfWeek}";
        }

        /// <summary>
        /// Validates values of date component.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <param name="month">Month component.</param>
        /// <param name="dayOfMonth">Day of month component.</param>
        /// <returns>Boolean value indicating, if date is valid.</returns>
        protected internal static bool DateIsValid(ushort year, byte month, byte dayOfMonth)
        {
            return yearIsValid(year) && monthIsValid(month) && dayOfMonthIsValid(year, month, dayOfMonth);
        }

        #region Date component to string

        /// <summary>
        /// Transforms year component from byte representation to string.
        /// </summary>
        /// <param name="year">Year component in byte representation.</param>
        /// <returns>Year component in string representation.</returns>
        private static string yearToString(ushort year)
        {
            switch (year)
            {
                case ((ushort)WildCardNotSpecified.Year):
                    return rsNotSpecified;
            }

            return year.ToString();
        }

        /// <summary>
        /// Transforms year component from separated bytes into unsigned short.
        /// </summary>
        /// <param name="yearHigh">High component of year.</param>
        /// <param name="yearLow">Low component of year</param>
        /// <returns>Year component in unsigned short representation.</returns>
        protected internal static ushort YearBytesToUShort(byte yearLow, byte yearHigh)
        {
            byte[] arr = { yearLow, yearHigh };

            // BitConverter follows machine endianness. The low-then-high array order gives the
            // correct value on little-endian hardware only.
            return BitConverter.ToUInt16(arr, 0);
        }

        /// <summary>
        /// Transforms month component from byte representation to string.
        /// </summary>
        /// <param name="month">Month component in byte representation.</param>
        /// <returns>Month component in string representation.</returns>
        private static string monthToString(byte month)
        {
            switch (month)
            {
                case (byte)WildCardMonth.DaylightSavingsBegin:
                    return rsDaylightSavingsBegin;
                case (byte)WildCardMonth.DaylightSavingsEnd:
                    return rsDaylightSavingsEnd;
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
                default:
                    if (monthIsValid(month))
                        return month.ToString("D2");
                    return rsUndefinedValue;
            }

        }

        /// <summary>
        /// Transforms day of month component from byte representation to string.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <param name="month">Mpmth component.</param>
        /// <param name="dayOfMonth">Day of month component in byte representation.</param>
        /// <returns></returns>
        private static string dayOfMonthToString(ushort year, byte month, byte dayOfMonth)
        {
            switch (dayOfMonth)
            {
                case (byte)WildCardDayOfMonth.SecondLastDayOfMonth:
                    return rsSecondLastDayOfMonth;
                case (byte)WildCardDayOfMonth.LastDayOfMonth:
                    return rsLastDayOfMonth;
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
                default:
                    if (dayOfMonthIsValid(year, month, dayOfMonth))
                        return dayOfMonth.ToString("D2");
                    return rsUndefinedValue;
            }
        }

        /// <summary>
        /// Validates day of month component.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <param name="month">Month component.</param>
        /// <param name="dayOfMonth">Day of month component.</param>
        /// <returns>Boolean value indicating if day of month component is valid.</returns>
        private static bool dayOfMonthIsValid(ushort year, byte month, byte dayOfMonth)
        {
            if (yearIsValid(year) && monthIsValid(month))
            {
                // With a real year and month, the exact length is used, so 29 February is valid
                // only in leap years. Otherwise the general limit of 31 applies.
                byte daysInMonth = (byte)DateTime.DaysInMonth(year, month);
                return dayOfMonthIsInRange(dayOfMonth, daysInMonth);
            }
            else return dayOfMonthIsInRange(dayOfMonth, MAX_DAY_IN_MONTH);
        }

        /// <summary>
        /// Validates year component.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <returns>Boolean value indicating if year component is valid.</returns>
        private static bool yearIsValid(ushort year)
        {
            // The lower limit of 1 matches DateTime, not MIN_OADATE, so years 1 to 99 count as
            // valid dates.
            return (year >= 1 && year <= MAX_OADATE);
        }

        /// <summary>
        /// Validates month component.
        /// </summary>
        /// <param name="month">Month component.</param>
        /// <returns>Boolean value indicating if month component is valid.</returns>
        private static bool monthIsValid(byte month)
        {
            return (month >= 1 && month <= 12);
        }

        /// <summary>
        /// Validates, if day of month is in range of days in month.
        /// </summary>
        /// <param name="dayOfMonth">Day of month component.</param>
        /// <param name="daysInMonth">Days in month.</param>
        /// <returns>Boolean value indicating if day of month is valid.</returns>
        private static bool dayOfMonthIsInRange(byte dayOfMonth, byte daysInMonth)
        {
            return (dayOfMonth >= 1 && dayOfMonth <= daysInMonth);
        }

        /// <summary>
        /// Transforms day of week component from byte representation to the string.
        /// </summary>
        /// <param name="dayOfWeek">Day of week in byte representation.</param>
        /// <returns></returns>
        private static string dayOfWeekToString(byte dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case 7:
                    return rsSunday;
                case 1:
                    return rsMonday;
                case 2:
                    return rsTuesday;
                case 3:
                    return rsWednesday;
                case 4:
                    return rsThursday;
                case 5:
                    return rsFriday;
                case 6:
                    return rsSaturday;
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
            }

            return rsUndefinedValue;
        }

        #endregion

        /// <summary>
        /// Creates the time component in string representation.
        /// </summary>
        /// <param name="hour">Hour component.</param>
        /// <param name="minute">Minute component.</param>
        /// <param name="second">Second component.</param>
        /// <param name="hundredth">Hundredth component.</param>
        /// <returns></returns>
        protected internal static string TimeToString(byte hour, byte minute, byte second, byte hundredth)
        {
            return $"{hourToString(hour)}{TIME_DELIMITER}{minuteToString(minute)}{TIME_DELIMITER}{secondToString(second)}{HUNDREDTH_DELIMITER}{hundredthToString(hundredth)}";
        }

        /// <summary>
        /// Creates the time component in invariant string.
        /// </summary>
        /// <param name="hour">Hour component.</param>
        /// <param name="minute">Minute component.</param>
        /// <param name="second">Second component.</param>
        /// <param name="hundredth">Hundredth component.</param>
        /// <returns></returns>
        protected internal static string TimeAsInvariantString(byte hour, byte minute, byte second, byte hundredth)
        {
            return $"{hour:D2}{INVARIANT_TIME_DELIMITER}{minute:D2}{INVARIANT_TIME_DELIMITER}{second:D2}{INVARIANT_HUNDREDTH_DELIMITER}{hundredth:D2}";
        }

        /// <summary>
        /// Validates values of time component.
        /// </summary>
        /// <param name="hour">Hour component.</param>
        /// <param name="minute">Minute component.</param>
        /// <param name="second">Second component.</param>
        /// <param name="hundredth">Hundredth component.</param>
        /// <returns>Boolean value indicating, if time is valid.</returns>
        protected internal static bool TimeIsValid(byte hour, byte minute, byte second, byte hundredth)
        {
            return hourIsValid(hour) && minuteIsValid(minute) && secondIsValid(second) && hundredthIsValid(hundredth);
        }

        /// <summary>
        /// Validates, if year value is in OADate range.
        /// </summary>
        /// <param name="year">Year component.</param>
        /// <returns>Boolean value indicating year can be represented as OADate.</returns>
        protected internal static bool ValueIsInOADateRange(ushort year)
        {
            return (year >= MIN_OADATE) && (year <= MAX_OADATE);
        }

        #region Time component to string

        /// <summary>
        /// Transforms hour component from byte representation to the string.
        /// </summary>
        /// <param name="hour">Hour component in byte representation.</param>
        /// <returns>Hour component in string representation.</returns>
        private static string hourToString(byte hour)
        {
            switch (hour)
            {
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
            }

            if (hourIsValid(hour))
                return hour.ToString("D2");
            return rsUndefinedValue;
        }

        /// <summary>
        /// Validates hour component.
        /// </summary>
        /// <param name="hour">Hour component.</param>
        /// <returns>Boolean value indicating if hour component is valid.</returns>
        private static bool hourIsValid(byte hour)
        {
            return (hour >= 0 && hour <= MAX_HOUR_IN_DAY);
        }

        /// <summary>
        /// Transforms minute component from byte representation to the string.
        /// </summary>
        /// <param name="minute">Minute component in byte representation.</param>
        /// <returns>Minute component in string representation.</returns>
        private static string minuteToString(byte minute)
        {
            switch (minute)
            {
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
            }

            if (minuteIsValid(minute))
                return minute.ToString("D2");
            return rsUndefinedValue;
        }

        /// <summary>
        /// Validates minute component.
        /// </summary>
        /// <param name="minute">Minute component.</param>
        /// <returns>Boolean value indicating if minute component is valid.</returns>
        private static bool minuteIsValid(byte minute)
        {
            return (minute >= 0 && minute <= MAX_MINUTE_IN_HOUR);
        }

        /// <summary>
        /// Transforms second component from byte representation to the string.
        /// </summary>
        /// <param name="second">Second component in byte representation.</param>
        /// <returns>Second component in string representation.</returns>
        private static string secondToString(byte second)
        {
            switch (second)
            {
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
            }

            if (secondIsValid(second))
                return second.ToString("D2");
            return rsUndefinedValue;
        }

        /// <summary>
        /// Validates second component.
        /// </summary>
        /// <param name="second">Second component.</param>
        /// <returns>Boolean value indicating if second component is valid.</returns>
        private static bool secondIsValid(byte second)
        {
            return (second >= 0 && second <= MAX_SECOND_IN_MINUTE);
        }

        /// <summary>
        /// Transforms hundredth component from byte representation to the string.
        /// </summary>
        /// <param name="hundredth">Hundredth component in byte representation.</param>
        /// <returns>Hundredth component in string representation.</returns>
        private static string hundredthToString(byte hundredth)
        {
            switch (hundredth)
            {
                case (byte)WildCardNotSpecified.Other:
                    return rsNotSpecified;
            }

            if (hundredthIsValid(hundredth))
                return HundredthAsFormatedString(hundredth);
            return rsUndefinedValue;
        }

        /// <summary>
        /// Validates hundredth component.
        /// </summary>
        /// <param name="hundredth">Hundredth component.</param>
        /// <returns></returns>
        private static bool hundredthIsValid(byte hundredth)
        {
            return (hundredth >= 0 && hundredth <= MAX_HUNDREDTH_IN_SECOND);
        }

        /// <summary>
        /// Returns formated string representation of hundred.
        /// </summary>
        /// <param name="hundredth">Value of hundredth.</param>
        /// <returns></returns>
        protected internal static string HundredthAsFormatedString(byte hundredth)
        {
            if (hundredth < 10) return $"0{hundredth}";
            else return hundredth.ToString();
        }

        #endregion


        /// <summary>
        /// Transforms deviation component from the byte arrays to the string.
        /// </summary>
        /// <returns>Deviation component in string representation.</returns>
        private string deviationToString()
        {
            int _deviation = deviationBytesToShort();

            // Compared as an int, so only the exact value -32768 (bytes 0x80 0x00) counts as the
            // wildcard.
            switch (_deviation)
            {
                case (short)WildCardNotSpecified.Deviation:
                    return rsNotSpecified;
            }

            if (deviationIsValid())
                return deviationAsFormatedString();
            return rsUndefinedValue;
        }

        /// <summary>
        /// Validates deviation component.
        /// </summary>
        /// <returns>Boolean value indicating if deviation component is valid.</returns>
        private bool deviationIsValid()
        {
            int deviation = deviationBytesToShort();

            // Valid offsets are -720 to +720 minutes, that is ±12 hours.
            return (deviation >= MIN_DEVIATION && deviation <= MAX_DEVIATION);
        }

        /// <summary>
        /// Returns formated string representation of deviation.
        /// </summary>
        /// <returns></returns>
        private string deviationAsFormatedString()
        {
            short _deviation = deviationBytesToShort();

            short hours = (short)(_deviation / 60);
            short minutes = (short)(_deviation % 60);

            // Integer division truncates toward zero, so both parts carry the sign. For example
            // -90 gives -1 and -30, formatted as "-01:30", and 330 gives "+05:30".
            if (hours >= 0 && minutes >= 0)
                return $"+{hours:D2}:{minutes:D2}";

            return $"-{Math.Abs(hours):D2}:{Math.Abs(minutes):D2}";
        }

        /// <summary>
        /// Transforms deviation from byte representation into the signed short.
        /// </summary>
        /// <returns>Deviation component in signed short representation.</returns>
        private short deviationBytesToShort()
        {
            byte[] arr = { deviationLow, deviationHigh };

            // Same endianness dependence as YearBytesToUShort; the bytes are passed low byte
            // first.
            return BitConverter.ToInt16(arr, 0);
        }
        #region Resources
        private static string rsDaylightSavingsBegin
        {
            get
            {
                // The resource text is wrapped in brackets so that a marker cannot be confused
                // with a number in the display string. A missing resource key leaves an empty
                // "[]".
                return $"[{rm.GetString("DaylightSavingsBegin")}]";
            }
        }

        private static string rsDaylightSavingsEnd
        {
            get
            {
                return $"[{rm.GetString("DaylightSavingsEnd")}]";
            }
        }

        private static string rsFriday
        {
            get
            {
                return $"[{rm.GetString("Friday")}]";
            }
        }

        private static string rsLastDayOfMonth
        {
            get
            {
                return $"[{rm.GetString("LastDayOfMonth")}]";
            }
        }

        private static string rsMonday
        {
            get
            {
                return $"[{rm.GetString("Monday")}]";
            }
        }

        private static string rsNotSpecified
        {
            get
            {
                return $"[{rm.GetString("NotSpecified")}]";
            }
        }

        private static string rsSaturday
        {
            get
            {
                return $"[{rm.GetString("Saturday")}]";
            }
        }

        private static string rsSecondLastDayOfMonth
        {
            get
            {
                return $"[{rm.GetString("SecondLastDayOfMonth")}]";
            }
        }

        private static string rsSunday
        {
            get
            {
                return $"[{rm.GetString("Sunday")}]";
            }
        }

        private static string rsThursday
        {
            get
            {
                return $"[{rm.GetString("Thursday")}]";
            }
        }

        private static string rsTuesday
        {
            get
            {
                return $"[{rm.GetString("Tuesday")}]";
            }
        }

        private static string rsUndefinedValue
        {
            get
            {
                return $"[{rm.GetString("UndefinedValue")}]";
            }
        }

        private static string rsWednesday
        {
            get
            {
                return $"[{rm.GetString("Wednesday")}]";
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
