using System.Globalization;
using System;
using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsTypeFloat64 : DlmsTypeSimple
  {
    public const byte TYPE_ID = 24;
    public const byte VALUE_SIZE = 8;
    private double value;

    public DlmsTypeFloat64()
    {
    }

    public DlmsTypeFloat64(ByteBuffer rawData) => this.value = DlmsTypeFloat64.parseRawData(rawData);

    public DlmsTypeFloat64(double value) => this.value = value;

    public override string TypeName => "float64";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => this.value.ToString(CultureInfo.InvariantCulture);
      // Text such as "2.5" parses, while text in another culture's format or text that is not a
      // number throws; the field is assigned only after a successful parse.
      set => this.value = double.Parse(value, CultureInfo.InvariantCulture);
    }

    public override string ValueAsString => this.value.ToString();

    public override double ValueAsDouble => this.value;

    public override bool ValueIsNumber => true;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeFloat64.createRawData(this.value);
      set => this.value = DlmsTypeFloat64.parseRawData(value);
    }

    private static ByteBuffer createRawData(double value)
    {
      ByteBuffer b = (ByteBuffer) BitConverter.GetBytes(value);
      if (BitConverter.IsLittleEndian)
      b.Swap();
      return b;
    }

    private static double parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloat64.parseRawData: RawData is null.");
      // Only 8 bytes are accepted; a 4-byte float buffer throws here instead of being widened.
      if (rawData.Count != 8)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeFloat64.parseRawData: Invalid data length.");
      byte[] bytes = rawData;
      if (BitConverter.IsLittleEndian)
      Array.Reverse(bytes);
      return BitConverter.ToDouble(bytes, 0);
    }
  }
}
