/*
 * Converts a decoded DLMS array into certificate-information entries, one per element, and gives
 * typed indexed access to them.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeCertificateInfoArray : DlmsTypeArray
    {
        public DlmsTypeCertificateInfoArray()
        {
        }

        public DlmsTypeCertificateInfoArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfoArray)}: Source is null.");
            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++)
            {
                // A null element passes this check, but DlmsTypeCertificateInfo then throws for a
                // null source, and each structure must itself have six valid items.
                if (source[x] != null && !(source[x] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfoArray)}: Invalid type of item in Source.");
                values[x] = new DlmsTypeCertificateInfo((DlmsTypeStructure)source[x]);
            }
        }

        public DlmsTypeCertificateInfo this[int index] => (DlmsTypeCertificateInfo)ValueAsArray[index];
    }
}
