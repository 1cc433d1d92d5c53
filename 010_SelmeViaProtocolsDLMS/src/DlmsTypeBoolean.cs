/*
 * Holds a DLMS boolean and converts it to text, to 1 or 0 as a number, and to a single raw byte.
 */
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	public class DlmsTypeBoolean : DlmsTypeSimple
	{
		public const byte TYPE_ID = 3;
		public const byte VALUE_SIZE = 1;

		private bool value;

		public DlmsTypeBoolean()
		{}

		public DlmsTypeBoolean(ByteBuffer rawData)
		{
			value = parseRawData(rawData);
		}

		public DlmsTypeBoolean(bool value)
		{
			this.value = value;
		}

		public override string TypeName
		{
			get {return "boolean";}
		}

		[XmlAttribute]  
		public override string ValueAsInvariantString
		{
			get {return value.ToString();}
			// Text uses .NET bool formatting, "True" or "False". bool.Parse accepts these
			// regardless of case and throws on anything else.
			set {this.value = bool.Parse(value);}
		}

		public override string ValueAsString
		{
			get { return ValueAsInvariantString; }
		}

		public override double ValueAsDouble
		{
			get { if (value) return 1; else return 0; }
		}

		public override bool ValueIsNumber
		{
			get { return true; }
		}

		[XmlIgnore]  
		public override ByteBuffer ValueAsRawData
		{
			get{return createRawData(value);}
			set{this.value = parseRawData(value);}
		}

		[XmlIgnore]  
		public bool Value
		{
			get{return value;}
		}

		private static ByteBuffer createRawData(bool value)
		{
			// True is written as byte 1 and false as a single zero byte.
			if (value)
				return new byte[]{(byte) 1};
			return new byte [1];
		}

		private static bool parseRawData(ByteBuffer rawData)
		{
			if(rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBoolean: RawData is null.");
			if(rawData.Count != 1)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeBoolean: Invalid data length.");
			// Exactly one byte is required, and any non-zero byte, not only 1, reads as true.
			return rawData[0] != 0;
		}
	}
}
