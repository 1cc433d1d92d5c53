using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds an unsigned 64-bit integer as a DLMS value with type id 21, carried raw as 8 bytes.
  /// Values pass through createRawData and parseRawData, which call Swap on little-endian hosts and
  /// check the length. ValueIsMax flags the all-ones value.
  /// </summary>
  public class DlmsTypeLong64Unsigned : DlmsTypeSimple
  {
    public const byte TYPE_ID = 21;
    public const byte VALUE_SIZE = 8;
    private ulong value;

    public DlmsTypeLong64Unsigned()
    {
    }

    public DlmsTypeLong64Unsigned(ByteBuffer rawData) => this.value = DlmsTypeLong64Unsigned.parseRawData(rawData);

    public DlmsTypeLong64Unsigned(ulong value) => this.value = value;

    public override string TypeName => "long64-unsigned";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // ulong.Parse rejects a leading minus sign and anything above 18446744073709551615, and the
      // value is not changed when it throws.
      set => this.value = ulong.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    /// <summary>
    /// Precision is lost above 2^53, so the double can differ from the exact counter value.
    /// </summary>
    public override double ValueAsDouble => this.value;

    /// <summary>
    /// True only for 18446744073709551615; every smaller value gives false.
    /// </summary>
    public override bool ValueIsMax => this.value == ulong.MaxValue;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeLong64Unsigned.createRawData(this.value);
      set => this.value = DlmsTypeLong64Unsigned.parseRawData(value);
    }

    private static ByteBuffer createRawData(ulong value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static ulong parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong64Unsigned.parseRawData: RawData is null.");
      // Anything but 8 bytes throws InvalidDataFormat.
      if (rawData.Count != 8)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong64Unsigned.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToUInt64((byte[]) rawData, 0);
    }
  }
}
