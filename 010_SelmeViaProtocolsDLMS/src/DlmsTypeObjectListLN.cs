/*
 * Turns a decoded generic array into a list of DlmsTypeObjectListElementLN entries, converting
 * each element through that entry type's structure constructor, and exposes them through a typed
 * indexer.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectListLN : DlmsTypeArray
    {
        public DlmsTypeObjectListLN()
        { }

        /// <summary>
        /// Keeps the length and order of source. Each element is checked and converted in turn, so
        /// the first bad element stops the whole conversion with DlmsException.
        /// </summary>
        public DlmsTypeObjectListLN(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListLN: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListLN: Invalid type of item in Source.");
                values[x] = new DlmsTypeObjectListElementLN((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeObjectListElementLN this[Int32 index]
        {
            get
            {
                return ((DlmsTypeObjectListElementLN)ValueAsArray[index]);
            }
        }
    }
}
