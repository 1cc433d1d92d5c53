/*
 * Holds a DLMS UTF-8 string as a .NET string and converts it to and from raw bytes with
 * Encoding.UTF8. The invariant and display views both return the stored string unchanged.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type UTF8-string (IC 12), DLMS Green book 9.4.2.2.3.
	/// </summary>
	public class DlmsTypeUTF8String : DlmsTypeSimple
	{
		public const byte TYPE_ID = 12;

		string value;

		#region Constructors

		public DlmsTypeUTF8String()
		{
		}

		public DlmsTypeUTF8String(ByteBuffer rawData)
		{
			this.value = parseRawData(rawData);
		}

		public DlmsTypeUTF8String(string value)
		{
			this.value = value;
		}

		#endregion

		#region Properties

		public override string TypeName
		{
			get { return "UTF8-string"; }
		}

		#region Value

		[XmlAttribute]
		public override string ValueAsInvariantString
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public override string ValueAsString
		{
			get { return ValueAsInvariantString; }
		}

		[XmlIgnore]
		public override ByteBuffer ValueAsRawData
		{
			// Reading raw data from an instance whose string was never set throws, because
			// createRawData rejects null.
			get { return createRawData(this.value); }
			set { this.value = parseRawData(value); }
		}

		#endregion

		#endregion

		#region Methods

		#region Private methods

		static ByteBuffer createRawData(string value)
		{
			if (value == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeUTF8String.createRawData: Value is null.");
			return Encoding.UTF8.GetBytes(value);
		}

		static string parseRawData(ByteBuffer rawData)
		{
			if (rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeUTF8String.paraseRawData: RawData is null.");
			// Invalid byte sequences do not make decoding fail, because Encoding.UTF8 replaces
			// them with U+FFFD. The byte count can differ from the character count; for example, é
			// takes two bytes.
			return Encoding.UTF8.GetString(rawData);
		}

		#endregion

		#endregion
	}
}
