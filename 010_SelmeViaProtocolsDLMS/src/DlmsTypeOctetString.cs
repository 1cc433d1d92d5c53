using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a DLMS octet string, type id 9, as a byte buffer of any length. The same bytes can be
  /// read or written as a hex string for XML, as text with one char per byte, as numbers separated
  /// by dots, or in OBIS form. Both static parsers split the text and parse each part as a byte.
  /// Their FormatException and OverflowException are rethrown as DlmsException with
  /// InvalidDataFormat, so callers only have to catch the DLMS exception type.
  /// </summary>
  public class DlmsTypeOctetString : DlmsTypeSimple
  {
    public const byte TYPE_ID = 9;
    private ByteBuffer value;

    /// <summary>
    /// Splits on '.' and parses each part as a decimal byte, for example "1.0.99" gives [1, 0, 99];
    /// "1.300" overflows and "1.a" is a format error, and both surface as DlmsException.
    /// </summary>
    public static ByteBuffer ParseValueDotDivided(string value)
    {
      if (value == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueDotDivided: Value is null.");
      ByteBuffer byteBuffer = new ByteBuffer();
      try
      {
        string[] strArray = value.Split('.');
        for (int index = 0; index < strArray.Length; ++index)
        byteBuffer.Add(byte.Parse(strArray[index]));
      }
      catch (FormatException ex)
      {
        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueDotDivided: " + ex.Message);
      }
      catch (OverflowException ex)
      {
        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueDotDivided: " + ex.Message);
      }
      return byteBuffer;
    }

    public static ByteBuffer ParseValueObis(string value)
    {
      if (value == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueObis: Value is null.");
      ByteBuffer byteBuffer = new ByteBuffer();
      try
      {
        string[] strArray = value.Split('-', ':', '.');
        for (int index = 0; index < strArray.Length; ++index)
        byteBuffer.Add(byte.Parse(strArray[index]));
      }
      catch (FormatException ex)
      {
        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueObis: " + ex.Message);
      }
      catch (OverflowException ex)
      {
        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.ParseValueObis: " + ex.Message);
      }
      return byteBuffer;
    }

    /// <summary>
    /// Starting with an empty buffer lets the getters and the AsHexStringLSB setter work on a
    /// default instance without a null value.
    /// </summary>
    public DlmsTypeOctetString() => this.value = new ByteBuffer();

    public DlmsTypeOctetString(ByteBuffer rawData) => this.value = DlmsTypeOctetString.parseRawData(rawData);

    /// <summary>
    /// Each char is cast to a byte, which keeps only its low 8 bits; "AB" gives [0x41, 0x42].
    /// </summary>
    public DlmsTypeOctetString(string value)
    {
      if (value == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString: Value is null.");
      this.value = new ByteBuffer();
      for (int index = 0; index < value.Length; ++index)
      this.value.Add((byte) value[index]);
    }

    public override string TypeName => "octet-string";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.AsHexStringLSB;
      // Writes through to the existing buffer instead of replacing it.
      set => this.value.AsHexStringLSB = value;
    }

    public override string ValueAsString => this.ValueAsInvariantString;

    [XmlIgnore]
    public string ValueAsASCIIString
    {
      get => this.value.ToString();
      set => this.value = new ByteBuffer(value);
    }

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeOctetString.createRawData(this.value);
      set => this.value = DlmsTypeOctetString.parseRawData(value);
    }

    [XmlIgnore]
    public string ValueDotDivided
    {
      get
      {
        // Builds the decimal form byte by byte, for example [1, 0, 99] gives "1.0.99"; an empty
        // buffer gives an empty string.
        string str = "";
        for (int index = 0; index < this.value.Count; ++index)
        {
          if (index > 0)
            str += ".";
          str += this.value[index].ToString();
        }
        return str;
      }
      set => this.value = DlmsTypeOctetString.ParseValueDotDivided(value);
    }

    [XmlIgnore]
    public string ValueObis
    {
      get
      {
        return this.value.Count != 6 ? this.ValueDotDivided : this.value[0].ToString() + "-" + this.value[1].ToString() + ":" + this.value[2].ToString() + "." + this.value[3].ToString() + "." + this.value[4].ToString() + "." + this.value[5].ToString();
      }
      set => this.value = DlmsTypeOctetString.ParseValueObis(value);
    }

    private static ByteBuffer createRawData(ByteBuffer value)
    {
      // A null buffer throws InvalidDataFormat instead of producing an empty result.
      return value != null ? new ByteBuffer(value) : throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.createRawData: Value is null.");
    }

    private static ByteBuffer parseRawData(ByteBuffer rawData)
    {
      // A null input throws; any length, including zero, is accepted.
      return rawData != null ? new ByteBuffer(rawData) : throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeOctetString.parseRawData: RawData is null.");
    }
  }
}
