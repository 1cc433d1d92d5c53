/*
 * Wraps a single unsigned byte as a DLMS simple value and converts it to and from one-byte raw
 * data, an invariant-culture string and a double. ValueIsNumber is always true, and ValueAsDouble
 * simply widens the byte.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type Unsigned (IC 17), DLMS Green book 9.4.1.10.4.
	/// </summary>
	public class DlmsTypeUnsigned : DlmsTypeSimple
	{
		public const byte TYPE_ID = 17;
		public const byte VALUE_SIZE = 1;

		byte value;

		#region Constructors

		public DlmsTypeUnsigned()
		{
		}
	
		public DlmsTypeUnsigned(ByteBuffer rawData)
		{
			this.value = parseRawData(rawData);
		}

		public DlmsTypeUnsigned(byte value)
		{
			this.value = value;
		}

		#endregion

		#region Properties

		public override string TypeName
		{
			get { return "unsigned"; }
		}

		#region Value

		[XmlAttribute]
		public override string ValueAsInvariantString
		{
			get { return this.value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
			// byte.Parse throws for text outside 0 to 255 or text that is not a plain integer, for
			// example 256 or -1. In that case the old value stays in place.
			set { this.value = byte.Parse(value, System.Globalization.CultureInfo.InvariantCulture); }
		}

		public override string ValueAsString
		{
			get { return this.value.ToString(); }
		}

		public override double ValueAsDouble
		{
			get { return this.value; }
		}
		public override bool ValueIsMax
		{
			// Only 255, the largest byte value, counts as the maximum.
			get { return this.value == 0xFF; }
		}

		public override bool ValueIsNumber
		{
			get { return true; }
		}

		[XmlIgnore]
		public override ByteBuffer ValueAsRawData
		{
			get { return createRawData(this.value); }
			set { this.value = parseRawData(value); }
		}

		public byte Value
		{
			get { return value; }
		}

		#endregion

		#endregion

		#region Methods

		#region Static methods

		private static ByteBuffer createRawData(byte value)
		{
			ByteBuffer result = new byte[VALUE_SIZE] { value };
			return result;
		}

		private static byte parseRawData(ByteBuffer rawData)
		{
			if (rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeUnsigned.parseRawData: RawData is null.");
			// Raw data must be exactly one byte; both an empty buffer and a two-byte buffer throw.
			if (rawData.Count != VALUE_SIZE)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeUnsigned.parseRawData: Invalid data length.");
			return rawData[0];
		}
	
		#endregion

		#endregion
	}
}
