/*
 * Represents a DLMS object of class 76 whose ten attributes, ids 2 to 11, are held as typed DLMS
 * values in properties. Each attribute-level override (name, get, set, short name, reverse
 * short-name lookup) switches on these ids and hands any other id to the DlmsObject base class.
 * Values come in through SetAttributeValue, which checks their DLMS type before storing them.
 * GetAttributeValue hands them back. Short-name addressing needs BaseName and places attribute n
 * at BaseName plus 8 × (n − 1). Two static helpers turn the nested enums into display text.
 */
namespace SelmeVia.Protocols.DLMS;

public class DlmsMBusPortSetup : DlmsObject
    {
        /// <summary>
        /// Attribute ids 2 through 11 are handled here; every switch below hands ids outside this
        /// range to the base class.
        /// </summary>
        public const sbyte MBUS_PROFILE_SELECTION_ATTR_ID = 2;
        public const sbyte MBUS_PORT_COMMUNICATION_STATE_ATTR_ID = 3;
        public const sbyte MBUS_DATA_HEADER_TYPE_ATTR_ID = 4;
        public const sbyte PRIMARY_ADDRESS_ATTR_ID = 5;
        public const sbyte IDENTIFICATION_NUMBER_ATTR_ID = 6;
        public const sbyte MANUFACTURER_ID_ATTR_ID = 7;
        public const sbyte VERSION_ATTR_ID = 8;
        public const sbyte DEVICE_TYPE_ATTR_ID = 9;
        public const sbyte MAX_PDU_SIZE_ATTR_ID = 10;
        public const sbyte LISTENING_WINDOW_ATTR_ID = 11;

        /// <summary>
        /// Reported through the ClassId override so callers can match the object against DLMS class
        /// 76.
        /// </summary>
        public const ushort CLASS_ID = 76;

        /// <summary>
        /// Values that MBusPortCommunicationState may carry; the property itself stores a
        /// DlmsTypeEnum and is never checked against this enum by the class, so out-of-range bytes
        /// are accepted.
        /// </summary>
        public enum CommunicationStateType : byte
        {
            NoAccess = 0x00,
            TemporaryNoAccess = 0x01,
            LimitedAccess = 0x02,
            UnlimitedAccess = 0x03
        }

        /// <summary>
        /// Values that MBusDataHeaderType may carry; like the communication state, the stored
        /// DlmsTypeEnum is not checked against these members.
        /// </summary>
        public enum DataHeaderType : byte
        {
            None = 0x00,
            Short = 0x01,
            Long = 0x02
        }

        /// <summary>
        /// Leaves every attribute property null until SetAttributeValue or a setter assigns it.
        /// </summary>
        public DlmsMBusPortSetup()
        {

        }

        /// <summary>
        /// Only the logical name is supplied; if the base leaves BaseName null,
        /// GetAttributeVariableName and GetAttributeId throw for this instance.
        /// </summary>
        public DlmsMBusPortSetup(DlmsTypeOctetString logicalName) : base(logicalName)
        {            

        }

        /// <summary>
        /// Supplies the base name needed for short-name addressing as well as the logical name.
        /// </summary>
        public DlmsMBusPortSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
        {
            
        }

        #region Attributes

        /// <summary>
        /// Every attribute property may be null; SetAttributeValue accepts null for each id and
        /// clears the property.
        /// </summary>
        public DlmsTypeOctetString MBusProfileSelection { get; set; }

        public DlmsTypeEnum MBusPortCommunicationState { get; set; }

        public DlmsTypeEnum MBusDataHeaderType { get; set; }

        public DlmsTypeUnsigned PrimaryAddress { get; set; }

        public DlmsTypeDoubleLongUnsigned IdentificationNumber { get; set; }

        public DlmsTypeLongUnsigned ManufacturerId { get; set; }

        public DlmsTypeUnsigned Version { get; set; }

        public DlmsTypeUnsigned DeviceType { get; set; }

        public DlmsTypeLongUnsigned MaxPduSize { get; set; }

        /// <summary>
        /// Can also be filled from a plain DlmsTypeArray, which SetAttributeValue wraps in this
        /// type.
        /// </summary>
        public DlmsTypeMBusWindowElementArray ListeningWindow { get; set; }
        #endregion

        public override ushort ClassId
        {
            get
            {
                return CLASS_ID;
            }
        }

        public override string DisplayDescription
        {
            get
            {
                // Builds the display text from attributes 2 and 5 only, so changes to the other
                // attributes do not alter it.
                return getAttributeDescriptions(new sbyte[] { MBUS_PROFILE_SELECTION_ATTR_ID, PRIMARY_ADDRESS_ATTR_ID });
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Only class version 0 is accepted; any other version byte returns false.
            return (version == 0);
        }        

        public override int LastAttributeId
        {
            get
            {
                // Attribute 11 is the highest id, matching the last case in each switch.
                return LISTENING_WINDOW_ATTR_ID;
            }
        }

        /// <summary>
        /// Returns the attribute names for ids 2 to 11; any other id, including invalid ones, is
        /// resolved by the base class.
        /// </summary>
        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case MBUS_PROFILE_SELECTION_ATTR_ID:
                    return "M-Bus_profile_selection";
                case MBUS_PORT_COMMUNICATION_STATE_ATTR_ID:
                    return "M-Bus_port_communication_state";
                case MBUS_DATA_HEADER_TYPE_ATTR_ID:
                    return "M-Bus_Data_Header_Type";
                case PRIMARY_ADDRESS_ATTR_ID:
                    return "primary_address";
                case IDENTIFICATION_NUMBER_ATTR_ID:
                    return "identification_number";
                case MANUFACTURER_ID_ATTR_ID:
                    return "manufacturer_id";
                case VERSION_ATTR_ID:
                    return "version";
                case DEVICE_TYPE_ATTR_ID:
                    return "device_type";
                case MAX_PDU_SIZE_ATTR_ID:
                    return "max_pdu_size";
                case LISTENING_WINDOW_ATTR_ID:
                    return "listening_window";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the stored object itself, not a copy, and returns null for an attribute that was
        /// never set.
        /// </summary>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch(id)
            {
                case MBUS_PROFILE_SELECTION_ATTR_ID:
                    return MBusProfileSelection;
                case MBUS_PORT_COMMUNICATION_STATE_ATTR_ID:
                    return MBusPortCommunicationState;
                case MBUS_DATA_HEADER_TYPE_ATTR_ID:
                    return MBusDataHeaderType;
                case PRIMARY_ADDRESS_ATTR_ID:
                    return PrimaryAddress;
                case IDENTIFICATION_NUMBER_ATTR_ID:
                    return IdentificationNumber;
                case MANUFACTURER_ID_ATTR_ID:
                    return ManufacturerId;
                case VERSION_ATTR_ID:
                    return Version;
                case DEVICE_TYPE_ATTR_ID:
                    return DeviceType;
                case MAX_PDU_SIZE_ATTR_ID:
                    return MaxPduSize;
                case LISTENING_WINDOW_ATTR_ID:
                    return ListeningWindow;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Each case follows the same rule: null clears the property, a value of the expected DLMS
        /// type is stored, and anything else throws DlmsException of kind InvalidDataFormat naming
        /// this class and the type received.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case MBUS_PROFILE_SELECTION_ATTR_ID:
                    // For example, passing a DlmsTypeEnum for id 2 throws, because profile
                    // selection accepts only a DlmsTypeOctetString.
                    if (value == null)
                        MBusProfileSelection = null;
                    else if (value is DlmsTypeOctetString)
                        MBusProfileSelection = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MBusProfileSelection.", GetType().Name, value.GetType().Name));
                    break;
                case MBUS_PORT_COMMUNICATION_STATE_ATTR_ID:
                    if (value == null)
                        MBusPortCommunicationState = null;
                    else if (value is DlmsTypeEnum)
                        MBusPortCommunicationState = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MBusPortCommunicationState.", GetType().Name, value.GetType().Name));
                    break;
                case MBUS_DATA_HEADER_TYPE_ATTR_ID:
                    if (value == null)
                        MBusDataHeaderType = null;
                    else if (value is DlmsTypeEnum)
                        MBusDataHeaderType = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MBusDataHeaderType.", GetType().Name, value.GetType().Name));
                    break;
                case PRIMARY_ADDRESS_ATTR_ID:
                    if (value == null)
                        PrimaryAddress = null;
                    else if (value is DlmsTypeUnsigned)
                        PrimaryAddress = (DlmsTypeUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PrimaryAddress.", GetType().Name, value.GetType().Name));
                    break;
                case IDENTIFICATION_NUMBER_ATTR_ID:
                    if (value == null)
                        IdentificationNumber = null;
                    else if (value is DlmsTypeDoubleLongUnsigned)
                        IdentificationNumber = (DlmsTypeDoubleLongUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for IdentificationNumber.", GetType().Name, value.GetType().Name));
                    break;
                case MANUFACTURER_ID_ATTR_ID:
                    if (value == null)
                        ManufacturerId = null;
                    else if (value is DlmsTypeLongUnsigned)
                        ManufacturerId = (DlmsTypeLongUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ManufacturerId.", GetType().Name, value.GetType().Name));
                    break;
                case VERSION_ATTR_ID:
                    if (value == null)
                        Version = null;
                    else if (value is DlmsTypeUnsigned)
                        Version = (DlmsTypeUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Version.", GetType().Name, value.GetType().Name));
                    break;
                case DEVICE_TYPE_ATTR_ID:
                    if (value == null)
                        DeviceType = null;
                    else if (value is DlmsTypeUnsigned)
                        DeviceType = (DlmsTypeUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DeviceType.", GetType().Name, value.GetType().Name));
                    break;
                case MAX_PDU_SIZE_ATTR_ID:
                    if (value == null)
                        MaxPduSize = null;
                    else if (value is DlmsTypeLongUnsigned)
                        MaxPduSize = (DlmsTypeLongUnsigned)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MaxPduSize.", GetType().Name, value.GetType().Name));
                    break;
                case LISTENING_WINDOW_ATTR_ID:
                    // The listening window is the only attribute that also converts an input type
                    // instead of rejecting it.
                    if (value == null)
                        ListeningWindow = null;
                    else if (value is DlmsTypeMBusWindowElementArray)
                        ListeningWindow = (DlmsTypeMBusWindowElementArray)value;
                    else if (value is DlmsTypeArray)
                        ListeningWindow = new DlmsTypeMBusWindowElementArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                            string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ListeningWindow.", GetType().Name, value.GetType().Name));
                    break;
                default:
                    // Ids outside 2 to 11 go to the base class, which decides whether they are
                    // valid.
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Short name of attribute n is BaseName + 8 × (n − 1); with BaseName 256, primary_address
        /// (id 5) maps to 256 + 32 = 288, and listening_window (id 11) maps to 336.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names cannot be formed without a base name, so this method throws rather than
            // returning an offset from nothing.
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case MBUS_PROFILE_SELECTION_ATTR_ID:
                    // The sum is cast to ushort, so in the default unchecked context it wraps
                    // modulo 65536: BaseName 65530 plus 8 gives 2.
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8));
                case MBUS_PORT_COMMUNICATION_STATE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 16));
                case MBUS_DATA_HEADER_TYPE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 24));
                case PRIMARY_ADDRESS_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 32));
                case IDENTIFICATION_NUMBER_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 40));
                case MANUFACTURER_ID_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 48));
                case VERSION_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 56));
                case DEVICE_TYPE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 64));
                case MAX_PDU_SIZE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 72));
                case LISTENING_WINDOW_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 80));
                default:
                    // Ids not handled here are resolved by the base class, which gets the same
                    // BaseName.
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Reverses GetAttributeVariableName by turning the offset from BaseName back into an
        /// attribute id.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            // Needs BaseName for the subtraction, so it throws when BaseName is null, like
            // GetAttributeVariableName.
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // The difference is cast to ushort, so it wraps the same way as the forward mapping:
            // shortName 74 with BaseName 65530 gives (ushort)(74 − 65530) = 80, which is
            // listening_window, matching the wrapped short name produced above.
            DlmsTypeLong value = new DlmsTypeLong((ushort)(shortName - BaseName.Value));

            // Only exact multiples of 8 from 8 to 80 match; a zero offset, an offset between
            // multiples, or one beyond 80 falls through to the base class.
            switch (value.Value)
            {
                case 8:
                    return MBUS_PROFILE_SELECTION_ATTR_ID;
                case 16:
                    return MBUS_PORT_COMMUNICATION_STATE_ATTR_ID;
                case 24:
                    return MBUS_DATA_HEADER_TYPE_ATTR_ID;
                case 32:
                    // Example: shortName 288 with BaseName 256 leaves an offset of 32, which
                    // selects primary_address (id 5).
                    return PRIMARY_ADDRESS_ATTR_ID;
                case 40:
                    return IDENTIFICATION_NUMBER_ATTR_ID;
                case 48:
                    return MANUFACTURER_ID_ATTR_ID;
                case 56:
                    return VERSION_ATTR_ID;
                case 64:
                    return DEVICE_TYPE_ATTR_ID;
                case 72:
                    return MAX_PDU_SIZE_ATTR_ID;
                case 80:
                    return LISTENING_WINDOW_ATTR_ID;
            }

            // The base class receives the original shortName, not the computed offset.
            return base.GetAttributeId(shortName);
        }

        /// <summary>
        /// Gets description for communication state.
        /// </summary>
        /// <param name="mode">Communication state.</param>
        public static string GetCommunicationStateDescription(CommunicationStateType mode)
        {
            // A byte that is not one of the four members, such as a cast from 7, reaches the
            // default branch, where Enum.ToString returns the number as text ("7").
            switch (mode)
            {
                case CommunicationStateType.NoAccess:
                    return "No access";
                case CommunicationStateType.TemporaryNoAccess:
                    return "Temporary no access";
                case CommunicationStateType.LimitedAccess:
                    return "Limited access";
                case CommunicationStateType.UnlimitedAccess:
                    return "Unlimited access";
                default:
                    return mode.ToString();
            }
        }


        /// <summary>
        /// Gets description for data header type.
        /// </summary>
        /// <param name="mode">Data header type.</param>
        public static string GetDataHeaderTypeDescription(DataHeaderType mode)
        {
            // For the three defined members the text equals the member name; any other byte value
            // falls to ToString and yields its number as text.
            switch (mode)
            {
                case DataHeaderType.None:
                    return "None";
                case DataHeaderType.Short:
                    return "Short";
                case DataHeaderType.Long:
                    return "Long";
                default:
                    return mode.ToString();
            }
        }
    }
