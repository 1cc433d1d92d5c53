/*
 * Converts a raw DLMS array of structures into typed day profiles, each built and validated by the
 * DlmsTypeDayProfile constructor, with a typed indexer for reading them back.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeDayProfileArray : DlmsTypeArray
    {
        public DlmsTypeDayProfileArray() { }

        public DlmsTypeDayProfileArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{GetType().Name}: Source is null.");

            values = new DlmsType[source.Count];
            for (int ak = 0; ak < source.Count; ak++)
            {
                if (source[ak] != null && !(source[ak] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{GetType().Name}: Invalid type of item in Source.");

                values[ak] = new DlmsTypeDayProfile((DlmsTypeStructure)source[ak]);
            }
        }

        public DlmsTypeDayProfile this[int index]
        {
            get { return (DlmsTypeDayProfile)ValueAsArray[index]; }
        }
    }
}
