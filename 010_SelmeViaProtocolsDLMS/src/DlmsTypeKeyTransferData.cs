/*
 * Types a two-element DLMS structure as one key-transfer entry: an enum key identifier and the
 * wrapped key bytes as an octet string. It can be built straight from those two values or
 * validated from a decoded structure. In that structure null slots are accepted and non-null slots
 * must have the expected type.
 */
#pragma warning disable CS1591

using Org.BouncyCastle.Crypto.Engines;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeKeyTransferData : DlmsTypeStructure
    {
        public DlmsTypeKeyTransferData() 
        {
            values = new DlmsType[2];
        }

        /// <summary>
        /// DlmsTypeKeyTransferDataArray uses this to package the output of key wrapping. The bytes
        /// arrive already wrapped, and nothing is encrypted here.
        /// </summary>
        public DlmsTypeKeyTransferData(byte keyId, byte[] keyWrapped):this()
        {
            KeyId = new DlmsTypeEnum(keyId);
            KeyWrapped = new DlmsTypeOctetString(keyWrapped);
        }

        public DlmsTypeKeyTransferData(DlmsTypeStructure source):this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeKeyTransferData)}: Source is null.");

            if (source.Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeKeyTransferData)}: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeEnum))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeKeyTransferData)}: Invalid type of KeyId in Source.");

            // The source elements are stored as given, not converted.
            values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    $"{nameof(DlmsTypeKeyTransferData)}: Invalid type of KeyWrapped in Source.");

            values[1] = source[1];
        }
               
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeEnum KeyId { get => (DlmsTypeEnum)values[0]; set => values[0] = value; }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString KeyWrapped { get => (DlmsTypeOctetString)values[1]; set => values[1] = value; }
    }
}
