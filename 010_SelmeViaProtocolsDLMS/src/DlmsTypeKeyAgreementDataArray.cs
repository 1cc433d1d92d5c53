using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS {
    /// <summary>
    /// KeyAgreementDataArray (DLMS/COSEM array)
    /// </summary>
    /// <remarks>
    /// This is an array which contains 0, 1, 2 or more KeyAgreementData objects.
    /// </remarks>
    public class DlmsTypeKeyAgreementDataArray : DlmsTypeArray {

        public DlmsTypeKeyAgreementDataArray() {
        }

        /// <summary>
        /// Converts every element of a decoded array into key agreement data, so each element is
        /// checked for count, types and the 192-byte length. An empty source gives an empty array.
        /// </summary>
        public DlmsTypeKeyAgreementDataArray(DlmsTypeArray source) : this() {
            if (source == null) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementDataArray: Source is null.");
            }
            values = new DlmsType[source.Count];
            for (int x = 0; x < source.Count; x++) {
                // A null element passes this check and is handed on as null, where the element
                // constructor throws.
                if (source[x] != null && source[x] is not DlmsTypeStructure ) {
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeKeyAgreementDataArray: Invalid type of item in Source.");
                }
                values[x] = new DlmsTypeKeyAgreementData((DlmsTypeStructure) source[x]);
            }
        }

        public new DlmsTypeKeyAgreementData this[int index] {
            get { return (DlmsTypeKeyAgreementData)ValueAsArray[index]; }
        }

        /// <summary>
        /// Returns the key agreement data identified by given key ID. If this array contains
        /// no key with given ID, null is returned.
        /// </summary>
        public DlmsTypeKeyAgreementData GetByKeyID(int keyID) {
            // An empty array returns null at once, without enumerating.
            if (Count <= 0)
                return null;
            foreach (var item in ValueAsArray)
            {
                // Entries without a key ID are skipped, not matched. If several entries share an
                // ID, the first one wins.
                if(((DlmsTypeKeyAgreementData)item).KeyID != null &&
                    ((DlmsTypeKeyAgreementData)item).KeyID.Value == keyID)
                {
                    return (DlmsTypeKeyAgreementData)item;
                }
            }
            return null;
        }
    }

}
