/*
 * Holds an unsigned 32-bit integer as a DLMS simple value with type id 6. Each construction and
 * every raw-data read or write passes through createRawData or parseRawData, which check the
 * length and call Swap on little-endian hosts. ValueIsMax flags the all-ones value.
 */
using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsTypeDoubleLongUnsigned : DlmsTypeSimple
  {
    public const byte TYPE_ID = 6;
    public const byte VALUE_SIZE = 4;
    private uint value;

    public DlmsTypeDoubleLongUnsigned()
    {
    }

    public DlmsTypeDoubleLongUnsigned(ByteBuffer rawData) => this.value = this.parseRawData(rawData);

    public DlmsTypeDoubleLongUnsigned(uint value) => this.value = value;

    public override string TypeName => "double-long-unsigned";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // Negative text such as "-1", or anything above 4294967295, makes uint.Parse throw before
      // the field is assigned.
      set => this.value = uint.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    /// <summary>
    /// True only for 4294967295, the largest uint; 4294967294 already gives false.
    /// </summary>
    public override bool ValueIsMax => this.value == uint.MaxValue;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeDoubleLongUnsigned.createRawData(this.value);
      set => this.value = this.parseRawData(value);
    }

    [XmlIgnore]
    public uint Value => this.value;

    private static ByteBuffer createRawData(uint value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private uint parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLongUnsigned.parseRawData: RawData is null.");
      // Only a 4-byte buffer is accepted; any other count throws InvalidDataFormat.
      if (rawData.Count != 4)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLongUnsigned.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToUInt32((byte[]) rawData, 0);
    }
  }
}
