/*
 * Converts a decoded DLMS array into a list of attribute access items, one per element, and gives
 * typed indexed access to them.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAttributeAccessList : DlmsTypeArray
    {
        public DlmsTypeAttributeAccessList() {

        }
        public DlmsTypeAttributeAccessList(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessList)}: Source is null.");
            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                // A null element passes this check, but the item constructor then throws for a
                // null source, so every element must be a structure.
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAttributeAccessList)}: Invalid type of item in Source.");
                values[x] = new DlmsTypeAttributeAccessItem((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeAttributeAccessItem this[int index] => (DlmsTypeAttributeAccessItem)ValueAsArray[index];
    }
}
