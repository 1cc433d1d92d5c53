using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a 32-bit float as a DLMS simple value with type id 7. Its raw form is the same 4-byte
  /// single-precision layout that DlmsTypeFloat32 uses, so the two classes differ only in type id
  /// and TypeName. Raw bytes are built by createRawData, which calls Swap on little-endian hosts.
  /// parseRawData reverses the incoming bytes before reading them.
  /// </summary>
  public class DlmsTypeFloatingPoint : DlmsTypeSimple
  {
    public const byte TYPE_ID = 7;
    public const byte VALUE_SIZE = 4;
    private float value;

    public DlmsTypeFloatingPoint()
    {
    }

    public DlmsTypeFloatingPoint(ByteBuffer rawData) => this.value = DlmsTypeFloatingPoint.parseRawData(rawData);

    public DlmsTypeFloatingPoint(float value) => this.value = value;

    public override string TypeName => "flotaing-point";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      set => this.value = float.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    /// <summary>
    /// Widening the float to double keeps its exact binary value, so 0.1f reads as
    /// 0.100000001490116 rather than 0.1.
    /// </summary>
    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeFloatingPoint.createRawData(this.value);
      set => this.value = DlmsTypeFloatingPoint.parseRawData(value);
    }

    private static ByteBuffer createRawData(float value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static float parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloatingPoint.parseRawData: RawData is null.");
      // Anything but 4 bytes is rejected with InvalidDataFormat.
      if (rawData.Count != 4)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloatingPoint.parseRawData: Invalid data length.");
      byte[] bytes = rawData;
      // The reverse is needed only where BitConverter expects least-significant byte first.
      if (BitConverter.IsLittleEndian)
      Array.Reverse(bytes);
      return BitConverter.ToSingle(bytes, 0);
    }
  }
}
