/*
 * DLMS array value (type id 1). Element storage and encoding come from DlmsTypeComplex.
 */
namespace SelmeVia.Protocols.DLMS
{
	public class DlmsTypeArray : DlmsTypeComplex
	{
	public const byte TYPE_ID = 1;

		public DlmsTypeArray()
		{ }

		public DlmsTypeArray(DlmsType [] values) : base(values)
		{}
		
		public override string TypeName
		{
			get{return "array";}
		}
	}
}
