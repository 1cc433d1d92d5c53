/*
 * Holds a DLMS visible string and converts it to and from raw bytes with Encoding.ASCII. Text
 * given to the string constructor is checked for non-ASCII characters. Raw data is cleaned while
 * it is decoded: reading stops at the first NUL, and characters below space are dropped.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type Visible-string (IC 10), DLMS Green book 9.4.2.2.2.
	/// </summary>
	public class DlmsTypeVisibleString : DlmsTypeSimple
	{
		public const byte TYPE_ID = 10;

		string value;

		#region Constructors

		public DlmsTypeVisibleString()
		{
		}

		public DlmsTypeVisibleString(ByteBuffer rawData)
		{
			this.value = parseRawData(rawData);
		}

		public DlmsTypeVisibleString(DlmsTypeOctetString source)
			: this(source.ValueAsRawData)
		{
		}

		public DlmsTypeVisibleString(string value)
		{
			var bytes = Encoding.ASCII.GetBytes(value);
			for (int i = 0; i < bytes.Length; i++)
			{
				var b = bytes[i];
				// Encoding.ASCII turns each non-ASCII character into '?', so a '?' byte whose
				// source character is not '?' marks one. For example, "aä" throws while "a?" is
				// accepted.
				if(b == '?' && value[i] != '?')
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeVisibleString: String contains non-ASCII characters.");
			}
			this.value = value;
		}

		#endregion

		#region Properties

		public override string TypeName
		{
			get { return "visible-string"; }
		}

		#region Value

		[XmlAttribute]
		public override string ValueAsInvariantString
		{
			get { return this.value; }
			// The setter stores the text as given, without the ASCII check that the string
			// constructor performs.
			set { this.value = value; }
		}

		public override string ValueAsString
		{
			get { return ValueAsInvariantString; }
		}

		/// <summary>
		/// String in original representation.
		/// </summary>
		public string ValueAsASCIIString
		{
			get { return this.value.ToString(); }
		}
		
		[XmlIgnore]
		public override ByteBuffer ValueAsRawData
		{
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
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeVisibleString.createRawData: Value is null.");
			return Encoding.ASCII.GetBytes(value);
		}

		static string parseRawData(ByteBuffer rawData)
		{
			if (rawData == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeVisibleString.parseRawData: RawData is null.");
			var rawString = Encoding.ASCII.GetString(rawData);
			var sb = new StringBuilder();
			foreach (var b in rawString)
			{
				// For example, bytes A, B, NUL, C decode to "AB", and A, tab, B also give "AB".
				// Bytes above 127 decode as '?' and are kept.
				if(b == '\0')
					break;
				if(b >= ' ') // ignore non-printable characters
					sb.Append(b);
			}
			return sb.ToString();
		}

		#endregion

		#endregion
	}
}
