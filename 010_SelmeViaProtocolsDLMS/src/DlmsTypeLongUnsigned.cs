using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds an unsigned 16-bit integer as a DLMS value with type id 18, carried raw as 2 bytes.
  /// Values pass through createRawData and parseRawData, which call Swap on little-endian hosts and
  /// check the length. ValueIsMax detects 65535, and Value exposes the number without any
  /// conversion.
  /// </summary>
  public class DlmsTypeLongUnsigned : DlmsTypeSimple
  {
    public const byte TYPE_ID = 18;
    public const byte VALUE_SIZE = 2;
    private ushort value;

    public DlmsTypeLongUnsigned()
    {
    }

    public DlmsTypeLongUnsigned(ByteBuffer rawData) => this.value = DlmsTypeLongUnsigned.parseRawData(rawData);

    public DlmsTypeLongUnsigned(ushort value) => this.value = value;

    public override string TypeName => "long-unsigned";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // ushort.Parse rejects negative text and anything above 65535, leaving the value unchanged
      // when it throws.
      set => this.value = ushort.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    /// <summary>
    /// True only at 65535; 65534 gives false.
    /// </summary>
    public override bool ValueIsMax => this.value == ushort.MaxValue;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeLongUnsigned.createRawData(this.value);
      set => this.value = DlmsTypeLongUnsigned.parseRawData(value);
    }

    [XmlIgnore]
    public ushort Value => this.value;

    private static ByteBuffer createRawData(ushort value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static ushort parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLongUnsigned.parseRawData: RawData is null.");
      // Only a 2-byte buffer is accepted; a single byte or four bytes throw InvalidDataFormat.
      if (rawData.Count != 2)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLongUnsigned.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToUInt16((byte[]) rawData, 0);
    }
  }
}
