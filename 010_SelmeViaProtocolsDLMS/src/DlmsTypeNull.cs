using System.Xml.Serialization;
#nullable disable
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Represents DLMS null-data, type id 0, a value that has no content. The string form is always
  /// null and setting it does nothing. The raw form is always an empty buffer, and the only raw
  /// input accepted is an empty, non-null buffer.
  /// </summary>
  public class DlmsTypeNull : DlmsTypeSimple
  {
    public const byte TYPE_ID = 0;
    public const byte VALUE_SIZE = 0;

    public DlmsTypeNull()
    {
    }

    /// <summary>
    /// The constructor only validates; it throws on null or non-empty input and otherwise stores
    /// nothing.
    /// </summary>
    public DlmsTypeNull(ByteBuffer rawData) => DlmsTypeNull.parseRawData(rawData);

    public override string TypeName => "null-data";

    [XmlAttribute]
    public override string ValueAsInvariantString
    {
      get => (string) null;
      set
      {
      }
    }

    public override string ValueAsString => this.ValueAsInvariantString;

    [XmlIgnore]
    public override ByteBuffer ValueAsRawData
    {
      get => DlmsTypeNull.createRawData();
      set => DlmsTypeNull.parseRawData(value);
    }

    private static ByteBuffer createRawData() => new ByteBuffer();

    private static void parseRawData(ByteBuffer rawData)
    {
      if (rawData == null)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeNull.parseRawData: RawData is null.");
      // A buffer holding even one byte is rejected, so any payload attached to a null type fails.
      if (rawData.Count != 0)
      throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeNull.parseRawData: Invalid data length.");
    }
  }
}
