using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Holds a signed 16-bit integer as a DLMS value with type id 16, stored raw as 2 bytes. The
  /// ushort constructor builds the high byte first and then runs parseRawData, so parseRawData
  /// reads its input most-significant byte first. createRawData calls Swap on little-endian hosts
  /// to write the raw form. ValueAsHexString formats that raw form through the buffer's
  /// AsHexStringLSB.
  /// </summary>
  public class DlmsTypeLong : DlmsTypeSimple
  {
    public const byte TYPE_ID = 16;
    public const byte VALUE_SIZE = 2;
    private short value;

    public DlmsTypeLong()
    {
    }

    public DlmsTypeLong(ByteBuffer rawData) => this.value = DlmsTypeLong.parseRawData(rawData);

    public DlmsTypeLong(short value) => this.value = value;

    /// <summary>
    /// Reinterprets the unsigned bits as signed: 65535 becomes bytes FF FF and parses to -1, while
    /// 32768 becomes 80 00 and parses to -32768.
    /// </summary>
    public DlmsTypeLong(ushort value)
    {
      ByteBuffer byteBuffer = new ByteBuffer();
      // High byte first, then the low byte, for example 0x1234 gives 0x12 followed by 0x34.
      byteBuffer.Add((byte) (value >> 8));
      byteBuffer.Add((byte) value);
      this.value = DlmsTypeLong.parseRawData(byteBuffer);
    }

    public override string TypeName => "long";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      set => this.value = short.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeLong.createRawData(this.value);
      set => this.value = DlmsTypeLong.parseRawData(value);
    }

    /// <summary>
    /// Built from a fresh ValueAsRawData each call, so it always follows the current value.
    /// </summary>
    public string ValueAsHexString => this.ValueAsRawData.AsHexStringLSB;

    public short Value => this.value;

    private static ByteBuffer createRawData(short value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static short parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong.parseRawData: RawData is null.");
      // Exactly 2 bytes are required; the ushort constructor always supplies two.
      if (rawData.Count != 2)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLong.parseRawData: Invalid data length.");
      if (BitConverter.IsLittleEndian)
      rawData.Swap();
      return BitConverter.ToInt16((byte[]) rawData, 0);
    }
  }
}
