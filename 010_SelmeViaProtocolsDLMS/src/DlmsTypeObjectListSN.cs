/*
 * Turns a decoded generic array into a list of DlmsTypeObjectListElementSN entries and lets
 * callers look an entry up by its base name.
 */
using SelmeVia.Protocols.DLMS;
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeObjectListSN : DlmsTypeArray
    {
        public DlmsTypeObjectListSN()
        { }

        /// <summary>
        /// Keeps the length and order of source. A null element is passed to the entry constructor,
        /// which rejects it with its Source-is-null exception.
        /// </summary>
        public DlmsTypeObjectListSN(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListSN: Source is null.");

            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeObjectListSN: Invalid type of item in Source.");
                values[x] = new DlmsTypeObjectListElementSN((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeObjectListElementSN this[Int32 index]
        {
            get
            {
                return (DlmsTypeObjectListElementSN)ValueAsArray[index];
            }
        }

        /// <summary>
        /// A linear scan that returns the first entry whose BaseName value equals shortName, or
        /// null when none matches or the list is empty. Every entry scanned needs BaseName set.
        /// Example: with base names 100 and 200, asking for 200 checks both entries and returns the
        /// second.
        /// </summary>
        public DlmsTypeObjectListElementSN GetElementByShortName(UInt16 shortName)
        {
            if (Count > 0)
            {
                for (int x = 0; x < this.Count; x++)
                {
                    if (this[x].BaseName.Value == shortName)
                        return this[x];
                }
            }

            return null;
        }
    }
}
