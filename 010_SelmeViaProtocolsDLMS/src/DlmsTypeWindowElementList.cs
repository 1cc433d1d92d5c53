/*
 * Builds an array of window elements from a plain array. Each item must be a structure and is
 * passed to the window element constructor, which checks its two items. Any bad item aborts the
 * whole conversion with an exception.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Array in which every item is converted to a window element on construction.
    /// </summary>
    public class DlmsTypeWindowElementList : DlmsTypeArray
    {
        public DlmsTypeWindowElementList() { }

        public DlmsTypeWindowElementList(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{nameof(DlmsTypeWindowElementList)}: Source is null.");

            // The array is sized to the source count, so an empty source gives an empty list.
            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{nameof(DlmsTypeWindowElementList)}: Invalid type of item in Source.");

                values[x] = new DlmsTypeWindowElement((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeWindowElement this[int index]
        {
            get { return (DlmsTypeWindowElement)ValueAsArray[index]; }
        }
    }
}
