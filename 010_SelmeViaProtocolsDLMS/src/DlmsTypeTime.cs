/*
 * Holds a DLMS time of day as four bytes (hour, minute, second, hundredth) and converts it to and
 * from four-byte raw data, an invariant string, a DateTime and a day fraction. Raw data and
 * invariant strings both end in setValue, which copies the four bytes into the fields in that
 * order. Formatting and validity checks are handed to static helpers on DlmsTypeDateTime. The
 * DateTime and double views work only when those helpers report the time as valid.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type Time (IC 27), DLMS Green book 9.4.4.9.4.
	/// </summary>
	public class DlmsTypeTime : DlmsTypeSimple
	{
		public const byte TYPE_ID = 27;
		public const byte VALUE_SIZE = 4;

		byte hour;
		byte minute;
		byte second;
		byte hundredth;
		
		#region Constructors

		public DlmsTypeTime()
		{
		}

		public DlmsTypeTime(ByteBuffer rawData)
		{
			parseRawData(rawData);
		}

		/// <summary>
		/// The octet string's raw data must be exactly four bytes, otherwise parseRawData throws.
		/// </summary>
		public DlmsTypeTime(DlmsTypeOctetString source)
			: this(source.ValueAsRawData)
		{
		}

		public DlmsTypeTime(byte hour, byte minute, byte second, byte hundredth)
		{
			this.hour = hour;
			this.minute = minute;
			this.second = second;
			this.hundredth = hundredth;
		}

		public DlmsTypeTime(DateTime dateTime)
		{
			this.hour = (byte)dateTime.Hour;
			this.minute = (byte)dateTime.Minute;
			this.second = (byte)dateTime.Second;
			// Milliseconds are truncated to hundredths; for example, 987 ms gives 98. The date
			// part of the DateTime is dropped.
			this.hundredth = (byte)(dateTime.Millisecond/10);
		}

		#endregion

		#region Properties

		public override string TypeName
		{
			get { return "time"; }
		}

		#region Value

		[XmlAttribute]
		public override string ValueAsInvariantString
		{
			get { return DlmsTypeDateTime.TimeAsInvariantString(this.hour, this.minute, this.second, this.hundredth); }
			set { parseInvariantString(value); }
		}

		public override string ValueAsString
		{
			get { return DlmsTypeDateTime.TimeToString(this.hour, this.minute, this.second, this.hundredth); }
		}

		public override double ValueAsDouble
		{
			get
			{
				if (ValueIsNumber)
					return decimalPartOfOADate();
				else
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.ValueAsDateTime: Cannot convert the value to a double.");
			}
		}

		public override bool ValueIsNumber
		{
			get { return this.ValueIsDateTime; }
		}

		[XmlIgnore]
		public override ByteBuffer ValueAsRawData
		{
			get { return createRawData(this.hour, this.minute, this.second, this.hundredth); }
			set { parseRawData(value); }
		}

		public override DateTime ValueAsDateTime
		{
			get
			{
				if (this.ValueIsDateTime)
				{
					// The stored time is combined with today's date, so the date of the result
					// depends on when it is read. A hundredth of 45 becomes 450 ms.
					int milliseconds = this.hundredth * 10;
					return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, this.hour, this.minute, this.second, milliseconds);
				}
				else
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeTime.ValueAsDateTime: Cannot convert the value to a date/time.");
			}
		}
		
		public override bool ValueIsDateTime
		{
			get {return DlmsTypeDateTime.TimeIsValid(this.hour, this.minute, this.second, this.hundredth); }
		}
		
		public byte Hour
		{
			get { return hour; }
		}

		public byte Minute
		{
			get { return minute; }
		}

		public byte Second
		{
			get { return second; }
		}

		public byte Hundredth
		{
			get { return hundredth; }
		}

		#endregion

		#endregion

		#region Methods

		#region Internal methods

		static ByteBuffer createRawData(byte hour, byte minute, byte second, byte hundredth)
		{
			// The byte order here matches setValue, so raw data written and read back gives the
			// same four fields.
			ByteBuffer result = new byte[VALUE_SIZE] { hour, minute, second, hundredth };
			return result;
		}
		
		#endregion

		#region Private methods
		
		void parseRawData(ByteBuffer rawData)
		{
			if (rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeTime.parseRawData: RawData is null.");
			if (rawData.Count != VALUE_SIZE)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeTime.parseRawData: Invalid data length.");
			setValue(rawData);
		}

		void parseInvariantString(string invariantString)
		{
			if (string.IsNullOrEmpty(invariantString))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDateTime.parseInvariantString: InvariantString is null or empty.");
			setValue(DlmsTypeDateTime.ConvertTimeInvariantStringToBytes(invariantString));
		}

		/// <summary>
		/// Reads indexes 0 to 3 with no length check. parseRawData checks for exactly four bytes
		/// first, while the invariant-string path depends on the length of the converter's output.
		/// </summary>
		private void setValue(ByteBuffer data)
		{
			this.hour = data[0];
			this.minute = data[1];
			this.second = data[2];
			this.hundredth = data[3];
		}

		/// <summary>
		/// Returns the decimal fraction of the date/time represented by the instance.
		/// </summary>
		/// <returns>The decimal fraction</returns>
		private double decimalPartOfOADate()
		{
			// The fractional part of an OLE Automation date is the time of day as a fraction of a
			// day; for example, 18:00:00.00 gives about 0.75.
			double oaDate = this.ValueAsDateTime.ToOADate();
			return oaDate - Math.Floor(oaDate);
		}

		#endregion

		#endregion
	}
}
