/*
 * Converts a raw DLMS array into a list of long-unsigned values. It checks the type of each
 * element, keeps the elements themselves, and offers a typed indexer.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeLongUnsignedList : DlmsTypeArray
    {
        public DlmsTypeLongUnsignedList() { }

        public DlmsTypeLongUnsignedList(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
                    $"{nameof(DlmsTypeLongUnsignedList)}: Source is null.");

           // The backing array is typed DlmsTypeLongUnsigned, so a later store of any other
           // element type throws ArrayTypeMismatchException. Null elements are kept.
           values = new DlmsTypeLongUnsigned[source.Count];
            for (int ak = 0; ak < source.Count; ak++)
            {
                if (source[ak] != null && !(source[ak] is DlmsTypeLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
                        $"{nameof(DlmsTypeLongUnsignedList)}: Invalid type of item in Source.");

                values[ak] = source[ak];
            }
        }

        public DlmsTypeLongUnsigned this[int index]
        {
            get { return (DlmsTypeLongUnsigned)ValueAsArray[index]; }
        }
    }
}
