/*
 * Holds a six-item DLMS certificate-information structure: entity and type enums, then serial
 * number, issuer, subject and a sixth octet string. It can be built from raw values or checked
 * from a decoded structure, and the structure path upgrades the two enum items to their specific
 * types. SerialNumberStr, IssuerStr and SubjectStr decode the stored bytes with the platform ASN.1
 * reader and X.500 name parser on each read.
 */
using System.Formats.Asn1;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeCertificateInfo : DlmsTypeStructure
    {
        public DlmsTypeCertificateInfo()
        {
            // Six empty slots, one per structure item, in the order entity, type, serial number,
            // issuer, subject, sixth octet string.
            values = new DlmsType[6];
        }

        public DlmsTypeCertificateInfo(byte certificateEntity, byte certificateType, string serialNumber, string issuer, string subject, string subjectAltTime)
        {
            // Each raw argument is wrapped in its DLMS type: the bytes become enum values and the
            // strings become octet strings.
            CertificateEntity = new DlmsTypeCertificateEntity(certificateEntity);
            CertificateType = new DlmsTypeCertificateType(certificateType);
            SerialNumber = new DlmsTypeOctetString(serialNumber);
            Issuer = new DlmsTypeOctetString(issuer);
            Subject = new DlmsTypeOctetString(subject);
            SubjectAltTime = new DlmsTypeOctetString(subjectAltTime);
        }

        public DlmsTypeCertificateInfo(DlmsTypeStructure source)
            : this()
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeAssignment: Source is null.");

            if (source.Count != 6)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"DlmsTypeAssignment: Invalid count in items in Source, expecting 3.");

            // An item already of the specific type is kept as is, and a plain enum is converted by
            // its Value. Anything else, including null, throws, so the first two items are
            // required.
            if (source[0] is DlmsTypeCertificateEntity)
                values[0] = source[0];
            else if (source[0] is DlmsTypeEnum)
                values[0] = new DlmsTypeCertificateEntity(((DlmsTypeEnum)source[0]).Value);
            else
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of {nameof(CertificateEntity)} in Source.");

            if (source[1] is DlmsTypeCertificateType)
                values[1] = source[1];
            else if (source[1] is DlmsTypeEnum)
                values[1] = new DlmsTypeCertificateType(((DlmsTypeEnum)source[1]).Value);
            else
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of CertiricateType in Source.");

            // The four octet-string items may be null, which leaves the matching string property
            // null too.
            if (source[2] != null && !(source[2] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of Serial number in Source.");
            values[2] = source[2];

            if (source[3] != null && !(source[3] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of Issuer in Source.");
            values[3] = source[3];

            if (source[4] != null && !(source[4] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of Subject in Source.");
            values[4] = source[4];

            if (source[5] != null && !(source[5] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeCertificateInfo)}: Invalid type of Subject Alt name in Source.");
            values[5] = source[5];
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeCertificateEntity CertificateEntity
        {
            get { return (DlmsTypeCertificateEntity)values[0]; }
            set { values[0] = value; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeCertificateType CertificateType
        {
            get { return (DlmsTypeCertificateType)values[1]; }
            set { values[1] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString SerialNumber
        {
            get { return (DlmsTypeOctetString)values[2]; }
            set { values[2] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string SerialNumberStr
        {
            get
            {
                if (SerialNumber != null)
                    return parseSerialNumber(SerialNumber.ValueAsRawData);
                else
                    return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString Issuer
        {
            get { return (DlmsTypeOctetString)values[3]; }
            set { values[3] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string IssuerStr
        {
            get
            {
                // Parsing runs again on every read; nothing is cached.
                if (Issuer != null)
                    return parseDistinguishedName(Issuer.ValueAsRawData);
                else
                    return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString Subject
        {
            get { return (DlmsTypeOctetString)values[4]; }
            set { values[4] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string SubjectStr
        {
            get
            {
                if (Subject != null)
                    return parseDistinguishedName(Subject.ValueAsRawData);
                else
                    return null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString SubjectAltTime
        {
            // No decoded string form is offered for this item; it is returned only as the raw
            // octet string.
            get { return (DlmsTypeOctetString)values[5]; }
            set { values[5] = value; }
        }


        private static string parseSerialNumber(ByteBuffer data)
        {
            // The bytes must hold a complete BER INTEGER with tag and length, not just its
            // content; for example, bytes 02 02 01 00 decode to 256. Bytes after the first element
            // are left unread, and malformed input makes ReadInteger throw.
            var reader = new AsnReader((byte[])data, AsnEncodingRules.BER);
            var value = reader.ReadInteger();

            // ReadInteger returns a BigInteger, so serial numbers of any length print in decimal,
            // and the invariant culture keeps the digits free of local formatting.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string parseDistinguishedName(ByteBuffer data)
        {
            // Expects the encoded X.500 Name and returns the platform's text form of it, such as
            // CN=..., O=....
            var name = new X500DistinguishedName((byte[])data);

            return name.Name;
        }
    }
}
