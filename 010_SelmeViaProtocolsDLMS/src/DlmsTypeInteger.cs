/*
 * Holds a signed 8-bit integer as a DLMS value with type id 15. The raw form is one byte carrying
 * the two's-complement bit pattern. createRawData and parseRawData convert between that byte and
 * sbyte by plain casts.
 */
using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsTypeInteger : DlmsTypeSimple
  {
    public const byte TYPE_ID = 15;
    public const byte VALUE_SIZE = 1;
    private sbyte value;

    public DlmsTypeInteger()
    {
    }

    public DlmsTypeInteger(ByteBuffer rawData) => this.value = DlmsTypeInteger.parseRawData(rawData);

    public DlmsTypeInteger(sbyte value) => this.value = value;

    public override string TypeName => "integer";

    [XmlIgnore]
    public sbyte Value => this.value;

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // sbyte.Parse accepts only -128..127, so "200" throws and the value stays unchanged.
      set => this.value = sbyte.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeInteger.createRawData(this.value);
      set => this.value = DlmsTypeInteger.parseRawData(value);
    }

    /// <summary>
    /// The cast keeps the bit pattern, so -1 is stored as 0xFF and -128 as 0x80.
    /// </summary>
    private static ByteBuffer createRawData(sbyte value) => new ByteBuffer((new byte[1]
    {
      (byte) value
    }));

    private static sbyte parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInteger.parseRawData: RawData is null.");
      // A buffer of any length other than 1 throws InvalidDataFormat.
      if (rawData.Count != 1)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInteger.parseRawData: Invalid data length.");
      // Reading back reverses the cast: 0xFF gives -1 and 0x7F gives 127.
      return (sbyte) rawData[0];
    }
  }
}
