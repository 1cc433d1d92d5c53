using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a single unsigned byte as a DLMS enum value with type id 22. The raw form is exactly one
  /// byte, so no byte-order handling is needed. The field is protected and the Value property is
  /// settable, so derived classes and callers can change the code directly.
  /// </summary>
  public class DlmsTypeEnum : DlmsTypeSimple
  {
    public const byte TYPE_ID = 22;
    public const byte VALUE_SIZE = 1;
    protected byte value;

    public DlmsTypeEnum()
    {
    }

    public DlmsTypeEnum(ByteBuffer rawData) => this.value = DlmsTypeEnum.parseRawData(rawData);

    public DlmsTypeEnum(byte value) => this.value = value;

    public override string TypeName => "enum";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // byte.Parse limits the text to 0..255, so "256" throws and leaves the value unchanged.
      set => this.value = byte.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeEnum.createRawData(this.value);
      set => this.value = DlmsTypeEnum.parseRawData(value);
    }

    [XmlIgnore]
    public byte Value
    {
      get => this.value;
      set => this.value = value;
    }

    /// <summary>
    /// The raw buffer is just the one byte, for example 3 becomes [0x03].
    /// </summary>
    private static ByteBuffer createRawData(byte value) => (ByteBuffer) new byte[1]{ value };

    private static byte parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeEnum.parseRawData: RawData is null.");
      // A buffer of any length other than 1 throws, so multi-byte data cannot be read as an enum.
      if (rawData.Count != 1)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeEnum.parseRawData: Invalid data length.");
      return rawData[0];
    }
  }
}
