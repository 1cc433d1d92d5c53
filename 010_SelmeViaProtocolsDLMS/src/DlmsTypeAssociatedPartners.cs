/*
 * Wraps a DLMS structure that must hold exactly two items: a client SAP as an integer and a server
 * SAP as a long unsigned. Every constructor funnels into the structure-based one, which checks the
 * item count and types. The typed properties then read and write those two slots directly.
 */
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Associated Partners - Data Structure holding the client SAP and the server SAP
    /// </summary>
    public class DlmsTypeAssociatedPartners : DlmsTypeStructure
    {
        #region Constructors

        /// <summary>
        /// Starts with a fresh default integer and long unsigned, so both slots are filled.
        /// </summary>
        public DlmsTypeAssociatedPartners()
            : this(new DlmsTypeInteger(), new DlmsTypeLongUnsigned())
        {
        }

        public DlmsTypeAssociatedPartners(DlmsTypeInteger clientSAP, DlmsTypeLongUnsigned serverSAP)
            : this(new DlmsTypeStructure(new DlmsType[] { clientSAP, serverSAP }))
        {
        }

        /// <summary>
        /// Items may be null, but a non-null item of the wrong type throws. Any count other than
        /// two also throws InvalidDataFormat; a three-item source is one example.
        /// </summary>
        public DlmsTypeAssociatedPartners(DlmsTypeStructure source)
            : base(source?.ValueAsArray)
        {
            if (Count != 2)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssociatedPartners: Invalid count in items in Source, expecting 2.");

            if (source[0] != null && !(source[0] is DlmsTypeInteger))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssociatedPartners: Invalid type of ClientSAP in Source.");

            if (source[1] != null && !(source[1] is DlmsTypeLongUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssociatedPartners: Invalid type of ServerSAP in Source.");
        }

        #endregion

        #region Overrides

        public override string ValueAsString
        {
            get
            {
                // If either slot is null, falls back to the base text instead of dereferencing
                // null.
                if (ClientSAP == null || ServerSAP == null) return base.ToString();

                return $"ClientSap: {ClientSAP.ValueAsString}, ServerSap: {ServerSAP.ToString()}";
            }
        }
        #endregion

        #region Properties

        [XmlIgnore]
        public DlmsTypeInteger ClientSAP
        {
            get
            {
                // The cast relies on the constructor's type check. A null slot returns null.
                return (DlmsTypeInteger)values[0];
            }
            set
            {
                values[0] = value;
            }
        }

        [XmlIgnore]
        public DlmsTypeLongUnsigned ServerSAP
        {
            get
            {
                return (DlmsTypeLongUnsigned)values[1];
            }
            set
            {
                values[1] = value;
            }
        }
        #endregion
    }
}
