/*
 * Turns a decoded generic array into an array of DlmsTypeObjectDefinitionShort items, converting
 * each element through that type's structure constructor, and exposes them through a typed
 * indexer.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectDefinitionShortArray : DlmsTypeArray
    {
        public DlmsTypeObjectDefinitionShortArray()
        { }

        /// <summary>
        /// Keeps the length and order of source. A null element is not skipped: it reaches the
        /// element constructor, which throws DlmsException for a null source.
        /// </summary>
        public DlmsTypeObjectDefinitionShortArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinitionShortArray: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectDefinitionShortArray: Invalid type of item in Source.");
                values[x] = new DlmsTypeObjectDefinitionShort((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeObjectDefinitionShort this[Int32 index]
        {
            get
            {
                return ((DlmsTypeObjectDefinitionShort)ValueAsArray[index]);
            }
        }
    }
}
