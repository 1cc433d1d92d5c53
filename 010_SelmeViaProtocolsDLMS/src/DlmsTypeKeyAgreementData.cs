/*
 * Wraps a two-element DLMS structure made of a key identifier enum and an octet-string payload,
 * with typed accessors over the base class's values array. The parameterless constructor allocates
 * both slots. The other constructors fill them, either from a raw key ID and buffer or by checking
 * the elements of a decoded generic structure and adopting them. Null elements pass every check
 * and are stored as null, so KeyID or Data can return null.
 */
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS {
    /// <summary>
    /// KeyAgreementData (DLMS/COSEM structure)
    /// </summary>
    /// <remarks>
    /// This is a structure which represents key agreement data (ECKCG 2.0 KA specific data).
    /// </remarks>
    public class DlmsTypeKeyAgreementData : DlmsTypeStructure {

        public DlmsTypeKeyAgreementData() {
            // Every other constructor chains here through this(), so index 0 and 1 always exist
            // before the accessors use them.
            values = new DlmsType[2];
        }

        public DlmsTypeKeyAgreementData(byte keyID, ByteBuffer data) : this() {
            KeyID = new DlmsTypeEnum(keyID);
            Data = new DlmsTypeOctetString(data);
        }

        public DlmsTypeKeyAgreementData(DlmsTypeStructure source) : this() {
            if (source == null) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementData: Source is null.");
            }
            if(source.Count != 2) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementData: Invalid count in items in Source, expecting 2.");
            }
            // Null is allowed here; any other non-enum element is rejected so that the KeyID cast
            // cannot fail later.
            if (source[0] != null && source[0] is not DlmsTypeEnum) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementData: Invalid type of KeyID in Source.");
            }
            values[0] = source[0];
            if (source[1] != null && source[1] is not DlmsTypeOctetString) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementData: Invalid type of Data in Source.");
            }
            // The payload must be exactly 192 bytes, so a 191-byte octet string throws; a null
            // payload skips this check.
            if (source[1] != null && ((DlmsTypeOctetString)source[1]).ValueAsRawData.Count != 192)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeKeyAgreementData: Invalid length of Data in Source. Expecting 192 bytes.");
            }
            values[1] = source[1];
        }

        /// <summary>
        /// Accesses the element which represents key ID.
        /// </summary>
        [XmlIgnore()]
        public DlmsTypeEnum KeyID {
            // A direct cast rather than 'as', so a non-enum element throws InvalidCastException
            // instead of giving null.
            get { return (DlmsTypeEnum)values[0]; }
            set { values[0] = value; }
        }

        /// <summary>
        /// Accesses the element which represents key data.
        /// </summary>
        [XmlIgnore()]
        public DlmsTypeOctetString Data {
            get { return (DlmsTypeOctetString)values[1]; }
            set { values[1] = value; }
        }

    }

}
