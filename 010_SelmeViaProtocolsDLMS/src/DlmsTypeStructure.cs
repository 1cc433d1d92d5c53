/*
 * Declares a DLMS structure, type id 2, and leaves element storage and handling to
 * DlmsTypeComplex.
 */
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsTypeStructure : DlmsTypeComplex
  {
    public const byte TYPE_ID = 2;

    public DlmsTypeStructure()
    {
    }

    public DlmsTypeStructure(DlmsType[] values)
      : base(values)
    {
    }

    public override string TypeName => "structure";
  }
}
