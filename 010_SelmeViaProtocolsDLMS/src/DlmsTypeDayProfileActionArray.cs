/*
 * Converts a raw DLMS array into typed day-profile actions, validating each element through the
 * DlmsTypeDayProfileAction constructor, and exposes them through a typed indexer.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeDayProfileActionArray : DlmsTypeArray
    {
        public DlmsTypeDayProfileActionArray() { }

        public DlmsTypeDayProfileActionArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"DlmsTypDayProfileActionArray: Source is null.");

            values = new DlmsType[source.Count];
            for (int ak = 0; ak < source.Count; ak++)
            {
                if (source[ak] != null && !(source[ak] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"DlmsTypDayProfileActionArray: Invalid type of item in Source.");

                // A null element passes the check above but is rejected by the action constructor,
                // so the result holds no null entries.
                values[ak] = new DlmsTypeDayProfileAction((DlmsTypeStructure)source[ak]);
            }
        }

        public DlmsTypeDayProfileAction this[int index]
        {
            get { return (DlmsTypeDayProfileAction)ValueAsArray[index]; }
        }
    }
}
