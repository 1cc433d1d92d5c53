/*
 * Holds a signed 32-bit integer as a DLMS simple value with type id 5. The value can be read or
 * set in three forms: the int itself, an invariant-culture string that serves as the XML
 * attribute, and a 4-byte raw buffer. Every raw-data path goes through createRawData or
 * parseRawData, and both call Swap on little-endian hosts, so the buffer's byte order does not
 * follow the host's.
 */
using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsTypeDoubleLong : DlmsTypeSimple
  {
    public const byte TYPE_ID = 5;
    public const byte VALUE_SIZE = 4;
    private int value;

    public DlmsTypeDoubleLong()
    {
    }

    public DlmsTypeDoubleLong(ByteBuffer rawData) => this.value = DlmsTypeDoubleLong.parseRawData(rawData);

    public DlmsTypeDoubleLong(int value) => this.value = value;

    public override string TypeName => "double-long";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // int.Parse throws on text that is not an integer or lies outside the int range, and the
      // stored value then stays as it was.
      set => this.value = int.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeDoubleLong.createRawData(this.value);
      set => this.value = DlmsTypeDoubleLong.parseRawData(value);
    }

    private static ByteBuffer createRawData(int value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static int parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLong.parseRawData: RawData is null.");
      // Any length but exactly 4 is rejected with InvalidDataFormat, so a short or padded buffer
      // is never read partially.
      if (rawData.Count != 4)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLong.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToInt32((byte[]) rawData, 0);
    }
  }
}
