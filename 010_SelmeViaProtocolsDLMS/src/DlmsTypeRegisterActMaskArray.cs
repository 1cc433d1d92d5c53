/*
 * Turns a decoded generic array into an array of DlmsTypeRegisterActMask items, converting each
 * element through that type's structure constructor, and exposes them through a typed indexer.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeRegisterActMaskArray : DlmsTypeArray
    {
        public DlmsTypeRegisterActMaskArray()
        { }

        /// <summary>
        /// Keeps the length and order of source. A null element reaches the mask constructor, which
        /// throws DlmsException for a null source.
        /// </summary>
        public DlmsTypeRegisterActMaskArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMaskArray: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeRegisterActMaskArray: Invalid type of item in Source.");
                values[x] = new DlmsTypeRegisterActMask((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeRegisterActMask this[Int32 index]
        {
            get
            {
                return ((DlmsTypeRegisterActMask)ValueAsArray[index]);
            }
        }
    }
}
