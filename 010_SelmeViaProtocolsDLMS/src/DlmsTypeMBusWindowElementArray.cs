/*
 * Converts a raw DLMS array of structures into typed MBus window elements, each checked by the
 * DlmsTypeMBusWindowElement constructor, with a typed indexer.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeMBusWindowElementArray : DlmsTypeArray
    {
        public DlmsTypeMBusWindowElementArray() { }

        public DlmsTypeMBusWindowElementArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{nameof(DlmsTypeMBusWindowElementArray)}: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                // Non-structure elements are rejected here. The element constructor then checks
                // for exactly two elements and their octet-string types.
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{nameof(DlmsTypeMBusWindowElementArray)}: Invalid type of item in Source.");

                values[x] = new DlmsTypeMBusWindowElement((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeMBusWindowElement this[int index]
        {
            get { return (DlmsTypeMBusWindowElement)ValueAsArray[index]; }
        }
    }
}
