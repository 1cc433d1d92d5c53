/*
 * Holds a two-digit decimal value from 0 to 99 and converts it to and from the single packed-BCD
 * byte used for DLMS type 13, with one decimal digit per nibble. Raw data passes through
 * createRawData and parseRawData, and both throw DlmsException on values they cannot represent.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	public class DlmsTypeBcd : DlmsTypeSimple
	{
		public const byte TYPE_ID = 13;
		public const byte VALUE_SIZE = 1;

		private byte value;

		public DlmsTypeBcd()
		{}

		public DlmsTypeBcd(ByteBuffer rawData)
		{
			this.value = parseRawData(rawData);
		}

		public DlmsTypeBcd(byte value)
		{
			this.value = value;
		}

		public override string TypeName
		{
			get{return "bcd";}
		}

		[XmlAttribute]
		public override string ValueAsInvariantString
		{
			get{return this.value.ToString("X2", CultureInfo.InvariantCulture);}
			set{this.value = byte.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);}
		}

		public override string ValueAsString
		{
			// Shows the value in decimal with a leading zero, so 7 appears as "07".
			get { return this.value.ToString("D2"); }
		}

		public override double ValueAsDouble
		{
			get{return this.value;}
		}

		public override bool ValueIsNumber
		{
			get{return true;}
		}

		[XmlIgnore]
		public override ByteBuffer ValueAsRawData
		{
			get{return createRawData(value);}
			set{this.value = parseRawData(value);}
		}

		private static ByteBuffer createRawData(byte value)
		{
			// Values above 99 do not fit in two nibbles.
			if(value > 99)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBcd.createRawData: Invalid value to convert.");
			// Adding 6 for each tens digit moves the tens into the high nibble: 42 + 6*4 = 66 =
			// 0x42.
			return new ByteBuffer((byte) (value + 6*(value/10)));
		}

		private static byte parseRawData(ByteBuffer rawData)
		{
			if(rawData == null)
			 throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBcd.parseRawData: RawData is null.");
			if(rawData.Count != 1)
				 throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBcd.parseRawData: Invalid data length.");
			// The high nibble holds the tens and the low nibble the units, so 0x42 gives 4*10+2 =
			// 42. A nibble above 9, as in 0x4A, throws.
			return (byte)(decodeBCDDigit((byte)(rawData[0] >> 4 & 0x0F), true) * 10 + decodeBCDDigit((byte)(rawData[0] & 0x0F), true));
		}

		private static byte decodeBCDDigit(byte b, bool check)
		{
			if(check  && b > 9)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBcd.decodeBCDDigit: Invalid BCD.)");
			return b;
		}
	}
}
