using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a 32-bit IEEE float as a DLMS simple value with type id 23. createRawData calls Swap on
  /// little-endian hosts. parseRawData reverses with Array.Reverse before BitConverter.ToSingle
  /// reads the bytes. The invariant string keeps "." as the decimal separator whatever the culture.
  /// </summary>
  public class DlmsTypeFloat32 : DlmsTypeSimple
  {
    public const byte TYPE_ID = 23;
    public const byte VALUE_SIZE = 4;
    private float value;

    public DlmsTypeFloat32()
    {
    }

    public DlmsTypeFloat32(ByteBuffer rawData) => this.value = DlmsTypeFloat32.parseRawData(rawData);

    public DlmsTypeFloat32(float value) => this.value = value;

    public override string TypeName => "float32";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // float.Parse with the invariant culture expects forms such as "1.5" or "1E3"; "1,5" does
      // not read as one and a half.
      set => this.value = float.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeFloat32.createRawData(this.value);
      set => this.value = DlmsTypeFloat32.parseRawData(value);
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
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloat32.parseRawData: RawData is null.");
      // Exactly 4 bytes are required, matching VALUE_SIZE.
      if (rawData.Count != 4)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloat32.parseRawData: Invalid data length.");
      byte[] bytes = rawData;
      // Array.Reverse changes the most-significant-first wire order into the little-endian order
      // BitConverter reads on such hosts; on big-endian hosts the bytes are used unchanged.
      if (BitConverter.IsLittleEndian)
      Array.Reverse(bytes);
      return BitConverter.ToSingle(bytes, 0);
    }
  }
}
