using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a signed 64-bit integer as a DLMS value with type id 20, carried raw as 8 bytes.
  /// createRawData and parseRawData call Swap on little-endian hosts and check the length, and the
  /// string forms use the invariant culture.
  /// </summary>
  public class DlmsTypeLong64 : DlmsTypeSimple
  {
    public const byte TYPE_ID = 20;
    public const byte VALUE_SIZE = 8;
    private long value;

    public DlmsTypeLong64()
    {
    }

    public DlmsTypeLong64(ByteBuffer rawData) => this.value = DlmsTypeLong64.parseRawData(rawData);

    public DlmsTypeLong64(long value) => this.value = value;

    public override string TypeName => "long64";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      set => this.value = long.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    /// <summary>
    /// Converting to double loses precision above 2^53, so 9007199254740993 is reported as
    /// 9007199254740992.
    /// </summary>
    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeLong64.createRawData(this.value);
      set => this.value = DlmsTypeLong64.parseRawData(value);
    }

    private static ByteBuffer createRawData(long value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static long parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong64.parseRawData: RawData is null.");
      // Only 8-byte buffers are accepted; any other count throws InvalidDataFormat.
      if (rawData.Count != 8)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong64.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToInt64((byte[]) rawData, 0);
    }
  }
}
