/*
 * DLMS compact-array value (type id 19). It adds only its type name to DlmsTypeComplex.
 */
namespace SelmeVia.Protocols.DLMS
{
	public class DlmsTypeCompactArray : DlmsTypeComplex
	{
		public const byte TYPE_ID = 19;

		public DlmsTypeCompactArray()
		{ }

		public DlmsTypeCompactArray(DlmsType [] values) : base(values)
		{}
		
		public override string TypeName
		{
			get{return "compact-array";}
		}
	}
}
