/*
 * Models a GSM diagnostic object of DLMS class 47 as typed attribute slots with ids 2 to 8, which
 * generic DlmsObject code reads and writes by id. SetAttributeValue type-checks each incoming
 * value. It wraps generic structure, array and octet-string values into the cell-info,
 * adjacent-cell and date-time types. GetAttributeValue hands back whatever is stored, including
 * null. For short-name addressing, GetAttributeVariableName and GetAttributeId convert between
 * attribute ids and offsets from BaseName in steps of 8, so BaseName must be set before either is
 * called. Static helpers turn raw status, attachment, packet-service and signal-quality values
 * into readable text.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Every attribute property starts out null and only gets a value through its setter or
    /// SetAttributeValue, so readers must expect null for anything not yet read from a device.
    /// </summary>
    public class DlmsGsmDiagnostic : DlmsObject
    {
        public DlmsGsmDiagnostic()
        {
        }

        public DlmsGsmDiagnostic(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
        }

        /// <summary>
        /// Supplying baseName here is what makes the short-name conversions usable, since both of
        /// them compute every attribute's short name from it.
        /// </summary>
        public DlmsGsmDiagnostic(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        /// <summary>
        /// Attribute 2. SetAttributeValue accepts only a DlmsTypeVisibleString for it and throws on
        /// any other type.
        /// </summary>
        public DlmsTypeVisibleString Operator { get; set; }

        /// <summary>
        /// Attribute 3, kept as a generic DlmsTypeEnum. StatusType gives names for its byte values,
        /// and GetStatusTypeDescription turns them into text.
        /// </summary>
        public DlmsTypeEnum Status { get; set; }

        /// <summary>
        /// Attribute 4, also a generic DlmsTypeEnum. Its values are named by CsAttachmentType.
        /// </summary>
        public DlmsTypeEnum CsAttachment { get; set; }

        /// <summary>
        /// Attribute 5, a generic DlmsTypeEnum whose values are named by PsStatusType.
        /// </summary>
        public DlmsTypeEnum PsStatus { get; set; }

        /// <summary>
        /// Attribute 6. A plain DlmsTypeStructure handed to SetAttributeValue is rebuilt into
        /// DlmsTypeCellInfo, so this property only ever holds the specialised type or null.
        /// </summary>
        public DlmsTypeCellInfo CellInfo { get; set; }

        /// <summary>
        /// Attribute 7. A plain DlmsTypeArray is wrapped into DlmsTypeAdjacentCellInfoArray on
        /// assignment through SetAttributeValue.
        /// </summary>
        public DlmsTypeAdjacentCellInfoArray AdjacentCells { get; set; }
        
        /// <summary>
        /// Attribute 8. An octet string passed to SetAttributeValue is converted to
        /// DlmsTypeDateTime before it is stored here.
        /// </summary>
        public DlmsTypeDateTime CaptureTime { get; set; }

        /// <summary>
        /// The enum is byte-backed so a raw enum byte can be cast straight to it. Bytes outside 0
        /// to 5 have no name and are shown as their number by GetStatusTypeDescription.
        /// </summary>
        public enum StatusType : byte
        {
            NotRegistered = 0,
            RegisteredHomeNetwork = 1,
            NotRegisteredButSearching = 2,
            RegistrationDenied = 3,
            Unknown = 4,
            RegisteredRoaming = 5
        }

        public enum CsAttachmentType : byte
        {
            Inactive = 0,
            IncommingCall = 1,
            Active = 2
        }
        
        /// <summary>
        /// Codes 0 to 9 name the packet-service technology in use. Any other byte falls through to
        /// its plain number in GetPsStatusTypeDescription.
        /// </summary>
        public enum PsStatusType : byte
        {
            Inactive = 0,
            Gprs = 1,
            Edge = 2,
            Umts = 3,
            Hsdpa = 4,
            Lte = 5,
            Cdma = 6,
            LteCatM1 = 7,
            LteCatNB1 = 8,
            LteCatNB2 = 9
        }

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Builds the summary text from only the operator and status attributes, so cell data and
        /// capture time never appear in it.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                return getAttributeDescriptions(new sbyte[] {
                    OPERATOR_ATTR_ID, 
                    STATUS_ATTR_ID
                });
            }
        }

        /// <summary>
        /// Accepts class versions 0, 1 and 2 and rejects every other version number.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 0 || version == 1 || version == 2;
        }

        /// <summary>
        /// Each attribute id is used both as a switch label in every accessor and as the input to
        /// the (id-1)*8 short-name offset, so changing an id also moves its short name.
        /// </summary>
        public const ushort CLASS_ID = 47;
        public const sbyte OPERATOR_ATTR_ID = 2;
        public const sbyte STATUS_ATTR_ID = 3;
        public const sbyte CS_ATTACHMENT_ATTR_ID = 4;
        public const sbyte PS_STATUS_ATTR_ID = 5;
        public const sbyte CELL_INFO_ATTR_ID = 6;
        public const sbyte ADJACENT_CELLS_ATTR_ID = 7;
        public const sbyte CAPTURE_TIME_ATTR_ID = 8;

        /// <summary>
        /// Tells the base class that this object's attributes end at id 8, capture_time.
        /// </summary>
        public override int LastAttributeId
        {
            get { return CAPTURE_TIME_ATTR_ID; }
        }

        /// <summary>
        /// Ids not listed here are passed to the base class to be named.
        /// </summary>
        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case OPERATOR_ATTR_ID:
                    return "operator:";
                case STATUS_ATTR_ID:
                    return "status";
                case CS_ATTACHMENT_ATTR_ID:
                    return "cs_attachment";
                case PS_STATUS_ATTR_ID:
                    return "ps_status";
                case CELL_INFO_ATTR_ID:
                    return "cell_info";
                case ADJACENT_CELLS_ATTR_ID:
                    return "adjacent_cells";
                case CAPTURE_TIME_ATTR_ID:
                    return "capture_time";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the stored object as it is, so an attribute that was never set comes back as
        /// null rather than a default value.
        /// </summary>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case OPERATOR_ATTR_ID:
                    return Operator;
                case STATUS_ATTR_ID:
                    return Status;
                case CS_ATTACHMENT_ATTR_ID:
                    return CsAttachment;
                case PS_STATUS_ATTR_ID:
                    return PsStatus;
                case CELL_INFO_ATTR_ID:
                    return CellInfo;
                case ADJACENT_CELLS_ATTR_ID:
                    return AdjacentCells;
                case CAPTURE_TIME_ATTR_ID:
                    return CaptureTime;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Each case clears the attribute on null and accepts its exact DLMS type. Any other type
        /// throws a DlmsException of kind InvalidDataFormat naming that type. Ids this class does
        /// not handle go to the base class.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case OPERATOR_ATTR_ID:
                    if(value == null)
                        Operator = null;
                    else if(value is DlmsTypeVisibleString)
                        Operator = (DlmsTypeVisibleString) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for Operator.",
                            GetType().Name, value.GetType().Name));
                    break;
                case STATUS_ATTR_ID:
                    if(value == null)
                        Status = null;
                    else if(value is DlmsTypeEnum)
                        Status = (DlmsTypeEnum) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for Status.",
                            GetType().Name, value.GetType().Name));
                    break;
                case CS_ATTACHMENT_ATTR_ID:
                    if(value == null)
                        CsAttachment = null;
                    else if(value is DlmsTypeEnum)
                        CsAttachment = (DlmsTypeEnum) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for cs_attachment.",
                            GetType().Name, value.GetType().Name));
                    break;
                case PS_STATUS_ATTR_ID:
                    if(value == null)
                        PsStatus = null;
                    else if(value is DlmsTypeEnum)
                        PsStatus = (DlmsTypeEnum) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for ps_status.",
                            GetType().Name, value.GetType().Name));
                    break;
                case CELL_INFO_ATTR_ID:
                    // Raw parser output arrives as a generic structure, and passing it to the
                    // DlmsTypeCellInfo constructor gives the property its specialised type.
                    if(value == null)
                        CellInfo = null;
                    else if(value is DlmsTypeCellInfo)
                        CellInfo = (DlmsTypeCellInfo) value;
                    else if(value is DlmsTypeStructure)
                        CellInfo = new DlmsTypeCellInfo((DlmsTypeStructure) value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for cell_info.",
                            GetType().Name, value.GetType().Name));
                    break;
                case ADJACENT_CELLS_ATTR_ID:
                    // A generic DLMS array is wrapped into DlmsTypeAdjacentCellInfoArray here, so
                    // callers can pass decoded data straight through.
                    if(value == null)
                        AdjacentCells = null;
                    else if(value is DlmsTypeAdjacentCellInfoArray)
                        AdjacentCells = (DlmsTypeAdjacentCellInfoArray) value;
                    else if(value is DlmsTypeArray)
                        AdjacentCells = new DlmsTypeAdjacentCellInfoArray((DlmsTypeArray) value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for adjacent_cells.",
                            GetType().Name, value.GetType().Name));
                    break;
                case CAPTURE_TIME_ATTR_ID:
                    // Capture time may arrive as a raw octet string, which is turned into
                    // DlmsTypeDateTime before it is stored.
                    if(value == null)
                        CaptureTime = null;
                    else if(value is DlmsTypeDateTime)
                        CaptureTime = (DlmsTypeDateTime) value;
                    else if(value is DlmsTypeOctetString)
                        CaptureTime = new DlmsTypeDateTime((DlmsTypeOctetString) value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for capture_time.",
                            GetType().Name, value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Maps attribute id n to BaseName + (n-1)*8. For example, BaseName 512 with status (id 3)
        /// gives 512 + 16 = 528. The ushort cast keeps only 16 bits, so a sum past 65535 wraps
        /// around to a small value.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names are offsets from BaseName, so without it no short name can be computed
            // and the call throws.
            if(BaseName == null)
                throw new DlmsException(String.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case OPERATOR_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (OPERATOR_ATTR_ID-1)*8));
                case STATUS_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (STATUS_ATTR_ID-1)*8));
                case CS_ATTACHMENT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (CS_ATTACHMENT_ATTR_ID-1)*8));
                case PS_STATUS_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (PS_STATUS_ATTR_ID-1)*8));
                case CELL_INFO_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (CELL_INFO_ATTR_ID-1)*8));
                case ADJACENT_CELLS_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (ADJACENT_CELLS_ATTR_ID-1)*8));
                case CAPTURE_TIME_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (CAPTURE_TIME_ATTR_ID-1)*8));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Reverses GetAttributeVariableName by subtracting BaseName and matching the offset. For
        /// example, 528 - 512 = 16, which gives id 3. A short name below BaseName wraps through the
        /// ushort cast to a large value, matches no case and goes to the base class.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            // The reverse mapping also needs BaseName as its reference point, so it throws when
            // BaseName is missing.
            if(BaseName == null)
                throw new DlmsException(String.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            DlmsTypeLong diff = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            
            switch (diff.Value)
            {
                case (OPERATOR_ATTR_ID-1)*8:
                    return OPERATOR_ATTR_ID;
                case (STATUS_ATTR_ID-1)*8:
                    return STATUS_ATTR_ID;
                case (CS_ATTACHMENT_ATTR_ID-1)*8:
                    return CS_ATTACHMENT_ATTR_ID;
                case (PS_STATUS_ATTR_ID-1)*8:
                    return PS_STATUS_ATTR_ID;
                case (CELL_INFO_ATTR_ID-1)*8:
                    return CELL_INFO_ATTR_ID;
                case (ADJACENT_CELLS_ATTR_ID-1)*8:
                    return ADJACENT_CELLS_ATTR_ID;
                case (CAPTURE_TIME_ATTR_ID-1)*8:
                    return CAPTURE_TIME_ATTR_ID;
                case (9-1)*8:
                    return 9;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        /// <summary>
        /// Returns fixed English text for each named status. A byte with no name falls to
        /// Enum.ToString, which prints the number, so (StatusType)9 gives "9".
        /// </summary>
        public static string GetStatusTypeDescription(StatusType status)
        {
            switch(status)
            {
                case StatusType.NotRegistered:
                    return "not registered";
                case StatusType.RegisteredHomeNetwork:
                    return "registered, home network";
                case StatusType.NotRegisteredButSearching:
                    return "not registered, but MT is currently searching a new operator to register to";
                case StatusType.RegistrationDenied:
                    return "registration denied";
                case StatusType.Unknown:
                    return "unknown";
                case StatusType.RegisteredRoaming:
                    return "registered, roaming";
                default:
                    return status.ToString();
            }
        }
        
        /// <summary>
        /// Works the same way for circuit-switched attachment codes 0 to 2. Any other byte is
        /// returned as its number.
        /// </summary>
        public static string GetCsAttachmentTypeDescription(CsAttachmentType status)
        {
            switch(status)
            {
                case CsAttachmentType.Inactive:
                    return "inactive";
                case CsAttachmentType.IncommingCall:
                    return "incomming call";
                case CsAttachmentType.Active:
                    return "active";
                default:
                    return status.ToString();
            }
        }
        
        /// <summary>
        /// Returns technology labels for codes 0 to 9. An unnamed code such as 12 comes back as
        /// "12" from Enum.ToString.
        /// </summary>
        public static string GetPsStatusTypeDescription(PsStatusType status)
        {
            switch (status)
            {
                case PsStatusType.Inactive:
                    return "inactive";
                case PsStatusType.Gprs:
                    return "GPRS";
                case PsStatusType.Edge:
                    return "EDGE";
                case PsStatusType.Umts:
                    return "UMTS";
                case PsStatusType.Hsdpa:
                    return "HSDPA";
                case PsStatusType.Lte:
                    return "LTE";
                case PsStatusType.Cdma:
                    return "CDMA";
                case PsStatusType.LteCatM1:
                    return "LTE Cat M1";
                case PsStatusType.LteCatNB1:
                    return "LTE Cat NB1";
                case PsStatusType.LteCatNB2:
                    return "LTE Cat NB2";
                default:
                    return status.ToString();
            }
        }
        
        /// <summary>
        /// Marker for an unknown signal quality. It lies outside the 0 to 31 scale that
        /// GetSignalQualityDescription maps to dBm.
        /// </summary>
        public const byte SIGNAL_QUALITY_NOT_KNOWN = 99;
        
        /// <summary>
        /// Maps a signal-quality byte to dBm text. 0 and 31 are open-ended bounds and 1 is an exact
        /// value. 2 to 30 all share one range text rather than a figure per value, and 99 means not
        /// known. Anything else, 32 to 98 or 100 to 255, gives "Undefined value" plus the number,
        /// so 50 gives "Undefined value 50".
        /// </summary>
        public static string GetSignalQualityDescription(byte value)
        {
            if(value == 0)
                return "-113 dBm or less";
            else if(value == 1)
                return "-111 dBm";
            else if(value >= 2 && value <= 30)
                return "-109 .. -53 dBm";
            else if(value == 31)
                return "-51 dBm or greater";
            else if(value == SIGNAL_QUALITY_NOT_KNOWN)
                return "Not known or not detectable";
            else
                return "Undefined value " + value.ToString();
        }

        private static string rsValueNotRead { get {return rm.GetString("ValueNotRead");} }
        /// <summary>
        /// Built with DlmsData's type, so the strings come from the resources belonging to that
        /// class rather than from resources of this class.
        /// </summary>
        private static System.Resources.ResourceManager rm = new SelmeVia.CompactResourceManager(typeof(DlmsData));
    }
}
