/*
 * Converts a raw DLMS array into a list of method access items, building each one through the
 * DlmsTypeMethodAccessItem constructor, and returns them through a typed indexer.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeMethodAccessList : DlmsTypeArray
    {
        public DlmsTypeMethodAccessList() { }

        public DlmsTypeMethodAccessList(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{nameof(DlmsTypeMethodAccessList)}: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x]!= null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{nameof(DlmsTypeMethodAccessList)}: Invalid type of item in Source.");

                // A null element passes the check above but is rejected by the item constructor
                // with a DlmsException, so the list has no null entries.
                values[x] = new DlmsTypeMethodAccessItem((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeMethodAccessItem this[int index]
        {
            get { return (DlmsTypeMethodAccessItem)ValueAsArray[index]; }
        }
    }
}
