/*
 * Holds xDLMS context info as a six-slot structure: a conformance bit string, maximum receive and
 * send PDU sizes as long unsigned values, a DLMS version number as unsigned, quality of service as
 * an integer, and ciphering info as an octet string. The structure constructor hands the source's
 * item array to the base structure and then checks the count and the type of each item, so the
 * properties can cast their slots directly. The parameterless constructor passes a structure of
 * six null items, which every check accepts.
 */
namespace SelmeVia.Protocols.DLMS
{
    using System.Xml.Serialization;

    /// <summary>
    /// xDLMS context info.
    /// </summary>
    public class DlmsTypexDlmsContextInfo : DlmsTypeStructure
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypexDlmsContextInfo"/> class.
        /// Creates new instance.
        /// </summary>
        public DlmsTypexDlmsContextInfo()
            : this(new DlmsTypeStructure(new DlmsType[6]))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypexDlmsContextInfo"/> class.
        /// Creates new instance from structure.
        /// </summary>
        /// <param name="source">Structure..</param>
        /// <exception cref="DlmsException">Invalsi data format.</exception>
        public DlmsTypexDlmsContextInfo(DlmsTypeStructure source)
            : base(source?.ValueAsArray)
        {
            // The count is read from this instance, built by the base from the source's items,
            // rather than from the source itself; exactly six items are required.
            if (this.Count != 6)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid count in items in Source, expecting 2.");
            }

            // Every item check lets a null through, so an instance may hold empty slots; only a
            // non-null item of the wrong type throws. Nothing is assigned here, because the slots
            // come from the array passed to the base constructor.
            if (source![0] != null && !(source![0] is DlmsTypeBitString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ClientSap in Source.");
            }

            // Slots 1 and 2 both take long unsigned values, the receive size first and the send
            // size second, matching MaxReceivePduSize and MaxSendPduSize.
            if (source[1] != null && !(source[1] is DlmsTypeLongUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ServerSap in Source.");
            }

            if (source[2] != null && !(source[2] is DlmsTypeLongUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ServerSap in Source.");
            }

            // Slot 3 holds an unsigned version number and slot 4 a signed integer quality of
            // service.
            if (source[3] != null && !(source[3] is DlmsTypeUnsigned))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ServerSap in Source.");
            }

            if (source[4] != null && !(source[4] is DlmsTypeInteger))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ServerSap in Source.");
            }

            // Slot 5, the last one, must be an octet string and is read by CipheringInfo.
            if (source[5] != null && !(source[5] is DlmsTypeOctetString))
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeAssociatedPartnersId: Invalid type of ServerSap in Source.");
            }
        }

        /// <summary>
        /// Gets or sets conformane.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeBitString? Conformance
        {
            get
            {
                // Each property reads and writes one fixed slot of the inherited values array,
                // indexes 0 to 5 in the order the constructor checks them.
                return (DlmsTypeBitString?)this.values![0];
            }

            set
            {
                this.values![0] = value;
            }
        }

        /// <summary>
        /// Gets or sets max revice pdu size.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeLongUnsigned? MaxReceivePduSize
        {
            get
            {
                return (DlmsTypeLongUnsigned?)this.values![1];
            }

            set
            {
                this.values![1] = value;
            }
        }

        /// <summary>
        /// Gets or sets max send pdu size.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeLongUnsigned? MaxSendPduSize
        {
            get
            {
                return (DlmsTypeLongUnsigned?)this.values![2];
            }

            set
            {
                this.values![2] = value;
            }
        }

        /// <summary>
        /// Gets or sets DLMS version number.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeUnsigned? DlmsVersionNumber
        {
            get
            {
                return (DlmsTypeUnsigned?)this.values![3];
            }

            set
            {
                this.values![3] = value;
            }
        }

        /// <summary>
        /// Gets or sets quality of service.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeInteger? QualityOfService
        {
            get
            {
                return (DlmsTypeInteger?)this.values![4];
            }

            set
            {
                this.values![4] = value;
            }
        }

        /// <summary>
        /// Gets or sets ciphering info.
        /// </summary>
        [XmlIgnore]
        public DlmsTypeOctetString? CipheringInfo
        {
            get
            {
                return (DlmsTypeOctetString?)this.values![5];
            }

            set
            {
                this.values![5] = value;
            }
        }
    }
}
