/*
 * Defines three DLMS object classes (image transfer, limiter and MAC address setup), each a cache
 * of typed attribute values on top of DlmsObject. A caller stores a decoded value with
 * SetAttributeValue(id, value), which checks its type and stores it or throws DlmsException.
 * GetAttributeValue then returns the cached object, and GetAttributeName gives its protocol name.
 * For short-name addressing, GetAttributeVariableName turns an attribute id into BaseName plus 8
 * per step, and GetAttributeId turns such a number back into the id; both throw unless BaseName
 * was set first, such as through the two-argument constructor. In every switch, ids this class
 * does not handle fall through to DlmsObject.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    ///     DLMS CLASS: image transfer
    /// </summary>
    public class DlmsImageTransfer : DlmsObject
    {
        #region SUBTYPES

        /// <summary>
        /// Byte-sized status codes 0 to 7 for the transfer, verification and activation stages. The
        /// ImageTransferStatus attribute below is held as a DlmsTypeEnum, not as this enum, so code
        /// reading that attribute has to compare or cast the raw value itself.
        /// </summary>
        public enum ImageTransferStatusValue : byte
        {
            ImageTransferNotInitiated = 0,    //Image transfer not initiated
            ImageTransferInitiated = 1,       //Image transfer initiated
            ImageVerificationInitiated = 2,   //Image verification initiated
            ImageVerificationSuccessful = 3,  //Image verification successful
            ImageVerificationFailed = 4,      //Image verification failed
            ImageActivationInitiated = 5,     //Image activation initiated
            ImageActivationSuccessful = 6,    //Image activation successful
            ImageActivationFailed = 7         //Image activation failed
        }

        #endregion //SUBTYPES

        #region ATTRIBUTES: Short Names

        /// <summary>
        /// Attribute ids start at 2, so id 1 and any id above 7 are not handled here and go to the
        /// DlmsObject base in every switch below. The same constants are the case labels in the
        /// name, value, set and short-name switches, so a new attribute needs a case in each of
        /// them plus a new LastAttributeId.
        /// </summary>
        public const sbyte IMAGE_BLOCK_SIZE_ATTR_ID = 2;
        public const sbyte IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID = 3;
        public const sbyte IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID = 4;
        public const sbyte IMAGE_TRANSFER_ENABLED_ATTR_ID = 5;
        public const sbyte IMAGE_TRANSFER_STATUS_ATTR_ID = 6;
        public const sbyte IMAGE_TO_ACTIVATE_INFO_ATTR_ID = 7;

        #endregion //ATTRIBUTES: Short Names

        #region ATTRIBUTES: CACHE

        /// <summary>
        /// Cached attribute values, null until SetAttributeValue or a property setter fills them;
        /// nothing here reads them from a device.
        /// </summary>
        private DlmsTypeDoubleLongUnsigned _ImageBlockSize;
        private DlmsTypeBitString _ImageTransferedBlocksStatus;
        private DlmsTypeDoubleLongUnsigned _ImageFirstNotTransferredBlockNumber;
        private DlmsTypeBoolean _ImageTransferEnabled;
        private DlmsTypeEnum _ImageTransferStatus;
        private DlmsTypeArray _ImageToActivateInfo;

        #endregion //ATTRIBUTES: CACHE

        #region CLASS: CONSTRUCTOR

        /// <summary>
        /// Leaves logical name and base name to the base defaults; the short-name methods below
        /// throw until BaseName is set.
        /// </summary>
        public DlmsImageTransfer() : base()
        {
        }

        public DlmsImageTransfer(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        /// <summary>
        /// The only constructor here that supplies a base name, which GetAttributeVariableName and
        /// GetAttributeId require.
        /// </summary>
        public DlmsImageTransfer(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        #endregion //CLASS: CONSTRUCTOR

        #region PROPERTIES

        /// <summary>
        /// The property setters store any value, null included, without type checks; the checks and
        /// the wrapping of raw structures happen only in SetAttributeValue.
        /// </summary>
        public DlmsTypeDoubleLongUnsigned ImageBlockSize
        {
            get { return _ImageBlockSize; }
            set { _ImageBlockSize = value; }
        }

        public DlmsTypeBitString ImageTransferedBlocksStatus
        {
            get { return _ImageTransferedBlocksStatus; }
            set { _ImageTransferedBlocksStatus = value; }
        }

        public DlmsTypeDoubleLongUnsigned ImageFirstNotTransferredBlockNumber
        {
            get { return _ImageFirstNotTransferredBlockNumber; }
            set { _ImageFirstNotTransferredBlockNumber = value; }
        }

        public DlmsTypeBoolean ImageTransferEnabled
        {
            get { return _ImageTransferEnabled; }
            set { _ImageTransferEnabled = value; }
        }

        public DlmsTypeEnum ImageTransferStatus
        {
            get { return _ImageTransferStatus; }
            set { _ImageTransferStatus = value; }
        }

        public DlmsTypeArray ImageToActivateInfo
        {
            get { return _ImageToActivateInfo; }
            set { _ImageToActivateInfo = value; }
        }

        #endregion //PROPERTIES

        #region CLASS: Interface

        /// <summary>
        /// Interface class id that ClassId reports for this object type.
        /// </summary>
        public const UInt16 CLASS_ID = 18;

        public override UInt16 ClassId
        { get { return CLASS_ID; } }

        public override string DisplayDescription
        {
            get
            {
                // Builds the display text from block size, transferred-blocks status and transfer
                // status only; the other attributes are left out of it.
                return getAttributeDescriptions(new SByte[] { IMAGE_BLOCK_SIZE_ATTR_ID, IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID, IMAGE_TRANSFER_STATUS_ATTR_ID });
            }
        }

        /// <summary>
        /// Accepts version 0 only; any other version number returns false.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }

        #endregion //CLASS: Interface

        #region ATTRIBUTES: Interface

        /// <summary>
        /// Highest attribute id, 7, so ids 2 through 7 are the ones handled by this class.
        /// </summary>
        public override int LastAttributeId { get { return IMAGE_TO_ACTIVATE_INFO_ATTR_ID; } }

        /// <summary>
        /// Maps ids 2 to 7 to their protocol attribute names; the base handles all other ids.
        /// </summary>
        public override String GetAttributeName(SByte attributeId)
        {
            switch (attributeId)
            {
                case IMAGE_BLOCK_SIZE_ATTR_ID:
                    return "image_block_size";
                case IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID:
                    return "image_transfered_blocks_status";
                case IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID:
                    return "image_first_not_transferred_block_number";
                case IMAGE_TRANSFER_ENABLED_ATTR_ID:
                    return "image_transfer_enabled";
                case IMAGE_TRANSFER_STATUS_ATTR_ID:
                    return "image_transfer_status";
                case IMAGE_TO_ACTIVATE_INFO_ATTR_ID:
                    return "image_to_activate_info";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the cached object itself, or null if the attribute was never set or was cleared.
        /// </summary>
        public override DlmsType GetAttributeValue(SByte id)
        {
            switch (id)
            {
                case IMAGE_BLOCK_SIZE_ATTR_ID:
                    return ImageBlockSize;
                case IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID:
                    return ImageTransferedBlocksStatus;
                case IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID:
                    return ImageFirstNotTransferredBlockNumber;
                case IMAGE_TRANSFER_ENABLED_ATTR_ID:
                    return ImageTransferEnabled;
                case IMAGE_TRANSFER_STATUS_ATTR_ID:
                    return ImageTransferStatus;
                case IMAGE_TO_ACTIVATE_INFO_ATTR_ID:
                    return ImageToActivateInfo;

                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// For each attribute, null clears the cache, a value of the exact expected DLMS type is
        /// stored by reference, and any other type throws a DlmsException of kind InvalidDataFormat
        /// naming the class and the type given. Unlike some limiter attributes, none of these
        /// attributes wraps a generic structure, so an untyped array or structure is rejected
        /// unless it is already the expected type.
        /// </summary>
        public override void SetAttributeValue(SByte id, DlmsType value)
        {
            switch (id)
            {
                case IMAGE_BLOCK_SIZE_ATTR_ID:
                    if (value == null) ImageBlockSize = null;
                    else if (value is DlmsTypeDoubleLongUnsigned) ImageBlockSize = (DlmsTypeDoubleLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageBlockSize.", GetType().Name, value.GetType().Name));
                    break;
                case IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID:
                    if (value == null) ImageTransferedBlocksStatus = null;
                    else if (value is DlmsTypeBitString) ImageTransferedBlocksStatus = (DlmsTypeBitString)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageTransferedBlocksStatus.", GetType().Name, value.GetType().Name));
                    break;
                case IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID:
                    if (value == null) ImageFirstNotTransferredBlockNumber = null;
                    else if (value is DlmsTypeDoubleLongUnsigned) ImageFirstNotTransferredBlockNumber = (DlmsTypeDoubleLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageFirstNotTransferredBlockNumber.", GetType().Name, value.GetType().Name));
                    break;
                case IMAGE_TRANSFER_ENABLED_ATTR_ID:
                    if (value == null) ImageTransferEnabled = null;
                    else if (value is DlmsTypeBoolean) ImageTransferEnabled = (DlmsTypeBoolean)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageTransferEnabled.", GetType().Name, value.GetType().Name));
                    break;
                case IMAGE_TRANSFER_STATUS_ATTR_ID:
                    if (value == null) ImageTransferStatus = null;
                    else if (value is DlmsTypeEnum) ImageTransferStatus = (DlmsTypeEnum)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageTransferStatus.", GetType().Name, value.GetType().Name));
                    break;
                case IMAGE_TO_ACTIVATE_INFO_ATTR_ID:
                    if (value == null) ImageToActivateInfo = null;
                    else if (value is DlmsTypeArray) ImageToActivateInfo = (DlmsTypeArray)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ImageToActivateInfo.", GetType().Name, value.GetType().Name));
                    break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Short name of attribute id n is BaseName + 8 * (n - 1). For example, with BaseName
        /// 0x1000, id 2 gives 0x1008 and id 7 gives 0x1030. The sum is cast to UInt16, so in an
        /// unchecked context a base name near 65535 wraps around.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(SByte id)
        {
            // Precondition: BaseName must be set; logical-name-only objects cannot be addressed
            // this way.
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case IMAGE_BLOCK_SIZE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 8));
                case IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 16));
                case IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 24));
                case IMAGE_TRANSFER_ENABLED_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 32));
                case IMAGE_TRANSFER_STATUS_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 40));
                case IMAGE_TO_ACTIVATE_INFO_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 48));

                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Inverse of GetAttributeVariableName: subtracts BaseName and matches the offset. With
        /// BaseName 0x1000, shortName 0x1010 gives offset 16 and so id 3.
        /// </summary>
        public override SByte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // The difference is cast to UInt16; a shortName below BaseName wraps to a value near
            // 65535 in an unchecked context, which matches no case here and goes to the base.
            var t = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

            switch (t.Value)
            {
                case 8:
                    return IMAGE_BLOCK_SIZE_ATTR_ID;
                case 16:
                    return IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID;
                case 24:
                    return IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID;
                case 32:
                    return IMAGE_TRANSFER_ENABLED_ATTR_ID;
                case 40:
                    return IMAGE_TRANSFER_STATUS_ATTR_ID;
                case 48:
                    return IMAGE_TO_ACTIVATE_INFO_ATTR_ID;

                default:
                    // Offsets that are not one of the six multiples of 8 from 8 to 48 (including
                    // 0, the base name itself) are passed on unchanged to the base.
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion //ATTRIBUTES: Interface

        #region METHODS: Short Names

        /// <summary>
        /// Method ids 1 to 4: initiate, block transfer, verify, activate.
        /// </summary>
        public const sbyte METHOD_IMAGE_TRANSFER_INITIATE = 1;
        public const sbyte METHOD_IMAGE_BLOCK_TRANSFER = 2;
        public const sbyte METHOD_IMAGE_VERIFY = 3;
        public const sbyte METHOD_ACTIVATE = 4;

        #endregion

        #region METHODS: Interface

        /// <summary>
        /// Returns a new array each call, listing the four method ids in ascending order.
        /// </summary>
        public override SByte[] GetMethodIds()
        {
            return new SByte[] { METHOD_IMAGE_TRANSFER_INITIATE, METHOD_IMAGE_BLOCK_TRANSFER, METHOD_IMAGE_VERIFY, METHOD_ACTIVATE };
        }

        /// <summary>
        /// Names for method ids 1 to 4; other ids go to the base.
        /// </summary>
        public override String GetMethodName(SByte methodId)
        {
            switch (methodId)
            {
                case METHOD_IMAGE_TRANSFER_INITIATE:
                    return "image_transfer_initiate";
                case METHOD_IMAGE_BLOCK_TRANSFER:
                    return "image_block_transfer";
                case METHOD_IMAGE_VERIFY:
                    return "image_verify";
                case METHOD_ACTIVATE:
                    return "image_activate";
                default:
                    return base.GetMethodName(methodId);
            }
        }

        #endregion //METHODS: Interface

        #region RESOURCES

        /// <summary>
        /// Each class in this file creates its own static resource manager over the DlmsData
        /// resources.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

        /// <summary>
        /// Reads the "ValueNotRead" text from the shared resources on each access.
        /// </summary>
        static private String rsValueNotRead
        { get { return rm.GetString("ValueNotRead"); } }

        #endregion //RESOURCES
    }

    /// <summary>
    ///     DLMS CLASS: limiter
    /// </summary>
    public class DlmsLimiter : DlmsObject
    {
        #region ATTRIBUTES: Short Names

        /// <summary>
        /// Limiter attribute ids run from 2 to 11 and follow the same scheme as the image transfer
        /// ids.
        /// </summary>
        public const sbyte MONITORED_VALUE_ATTR_ID = 2;
        /// <summary>
        /// Private, unlike the other ids, so outside code can't name it; id 3 still works through
        /// the public Get/SetAttributeValue.
        /// </summary>
        private const sbyte THRESHOLD_ACTIVE_ATTR_ID = 3;
        public const sbyte THRESHOLD_NORMAL_ATTR_ID = 4;
        public const sbyte THRESHOLD_EMERGENCY_ATTR_ID = 5;
        public const sbyte MIN_OVER_THRESHOLD_DURATION_ATTR_ID = 6;
        public const sbyte MIN_UNDER_THRESHOLD_DURATION_ATTR_ID = 7;
        public const sbyte EMERGENCY_PROFILE_ATTR_ID = 8;
        public const sbyte EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID = 9;
        public const sbyte EMERGENCY_PROFILE_ACTIVE_ATTR_ID = 10;
        public const sbyte ACTÍONS_ATTR_ID = 11;

        #endregion //ATTRIBUTES: Short Names

        #region ATTRIBUTES: CACHE

        /// <summary>
        /// Cached limiter attributes, null until set.
        /// </summary>
        private DlmsTypeValueDefinition _MonitoredValue;
        /// <summary>
        /// The three thresholds are typed as DlmsTypeSimple, so any simple DLMS type subclass is
        /// accepted for them.
        /// </summary>
        private DlmsTypeSimple _TresholdActive;
        private DlmsTypeSimple _TresholdNormal;
        private DlmsTypeSimple _TresholdEmergency;
        private DlmsTypeDoubleLongUnsigned _MinOverTresholdDuration;
        private DlmsTypeDoubleLongUnsigned _MinUnderTresholdDuration;
        private DlmsTypeEmergencyProfile _EmergencyProfile;
        private DlmsTypeLongUnsignedList _EmergencyProfileGroupIdList;
        private DlmsTypeBoolean _EmergencyProfileActive;
        private DlmsTypeAction _Actions;

        #endregion //ATTRIBUTES: CACHE

        #region CLASS: CONSTRUCTOR

        public DlmsLimiter() : base()
        {
        }

        /// <summary>
        /// Logical-name-only construction; short-name lookups throw until BaseName is set.
        /// </summary>
        public DlmsLimiter(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        public DlmsLimiter(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        #endregion //CLASS: CONSTRUCTOR

        #region PROPERTIES

        /// <summary>
        /// Setters store values as given; only SetAttributeValue checks types or converts
        /// structures and arrays.
        /// </summary>
        public DlmsTypeValueDefinition MonitoredValue
        {
            get { return _MonitoredValue; }
            set { _MonitoredValue = value; }
        }

        public DlmsTypeSimple TresholdActive
        {
            get { return _TresholdActive; }
            set { _TresholdActive = value; }
        }

        public DlmsTypeSimple TresholdNormal
        {
            get { return _TresholdNormal; }
            set { _TresholdNormal = value; }
        }

        public DlmsTypeSimple TresholdEmergency
        {
            get { return _TresholdEmergency; }
            set { _TresholdEmergency = value; }
        }

        public DlmsTypeDoubleLongUnsigned MinOverTresholdDuration
        {
            get { return _MinOverTresholdDuration; }
            set { _MinOverTresholdDuration = value; }
        }

        public DlmsTypeDoubleLongUnsigned MinUnderTresholdDuration
        {
            get { return _MinUnderTresholdDuration; }
            set { _MinUnderTresholdDuration = value; }
        }

        public DlmsTypeEmergencyProfile EmergencyProfile
        {
            get { return _EmergencyProfile; }
            set { _EmergencyProfile = value; }
        }

        public DlmsTypeLongUnsignedList EmergencyProfileGroupIdList
        {
            get { return _EmergencyProfileGroupIdList; }
            set { _EmergencyProfileGroupIdList = value; }
        }

        public DlmsTypeBoolean EmergencyProfileActive
        {
            get { return _EmergencyProfileActive; }
            set { _EmergencyProfileActive = value; }
        }

        public DlmsTypeAction Actions
        {
            get { return _Actions; }
            set { _Actions = value; }
        }

        #endregion //PROPERTIES

        #region CLASS: Interface

        /// <summary>
        /// Interface class id that ClassId reports for the limiter.
        /// </summary>
        public const UInt16 CLASS_ID = 71;

        public override UInt16 ClassId
        { get { return CLASS_ID; } }

        public override string DisplayDescription
        {
            get
            {
                // The display text is built from the monitored value alone.
                return getAttributeDescriptions(new SByte[] { MONITORED_VALUE_ATTR_ID });
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Only version 0 is supported.
            return version == 0;
        }

        #endregion //CLASS: Interface

        #region ATTRIBUTES: Interface

        /// <summary>
        /// Highest limiter attribute id, 11.
        /// </summary>
        public override int LastAttributeId { get { return ACTÍONS_ATTR_ID; } }

        /// <summary>
        /// Maps ids 2 to 11 to protocol attribute names; other ids go to the base.
        /// </summary>
        public override String GetAttributeName(SByte attributeId)
        {
            switch (attributeId)
            {
                case MONITORED_VALUE_ATTR_ID:
                    return "monitored_value";
                case THRESHOLD_ACTIVE_ATTR_ID:
                    return "treshold_active";
                case THRESHOLD_NORMAL_ATTR_ID:
                    return "treshold_normal";
                case THRESHOLD_EMERGENCY_ATTR_ID:
                    return "treshold_emergency";
                case MIN_OVER_THRESHOLD_DURATION_ATTR_ID:
                    return "min_over_treshold_duration";
                case MIN_UNDER_THRESHOLD_DURATION_ATTR_ID:
                    return "min_under_treshold_duration";
                case EMERGENCY_PROFILE_ATTR_ID:
                    return "emergency_profile";
                case EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID:
                    return "emergency_profile_group_id_list";
                case EMERGENCY_PROFILE_ACTIVE_ATTR_ID:
                    return "emergency_profile_active";
                case ACTÍONS_ATTR_ID:
                    return "actions";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the cached object for ids 2 to 11, possibly null.
        /// </summary>
        public override DlmsType GetAttributeValue(SByte id)
        {
            switch (id)
            {
                case MONITORED_VALUE_ATTR_ID:
                    return MonitoredValue;
                case THRESHOLD_ACTIVE_ATTR_ID:
                    return TresholdActive;
                case THRESHOLD_NORMAL_ATTR_ID:
                    return TresholdNormal;
                case THRESHOLD_EMERGENCY_ATTR_ID:
                    return TresholdEmergency;
                case MIN_OVER_THRESHOLD_DURATION_ATTR_ID:
                    return MinOverTresholdDuration;
                case MIN_UNDER_THRESHOLD_DURATION_ATTR_ID:
                    return MinUnderTresholdDuration;
                case EMERGENCY_PROFILE_ATTR_ID:
                    return EmergencyProfile;
                case EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID:
                    return EmergencyProfileGroupIdList;
                case EMERGENCY_PROFILE_ACTIVE_ATTR_ID:
                    return EmergencyProfileActive;
                case ACTÍONS_ATTR_ID:
                    return Actions;

                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Same rules as the image transfer setter: null clears, the expected type is stored by
        /// reference, anything else throws InvalidDataFormat. Four attributes also accept a generic
        /// decoded container and wrap it in a new typed object.
        /// </summary>
        public override void SetAttributeValue(SByte id, DlmsType value)
        {
            switch (id)
            {
                case MONITORED_VALUE_ATTR_ID:
                    // Accepts a ready DlmsTypeValueDefinition, or a plain DlmsTypeStructure that
                    // is wrapped in a new DlmsTypeValueDefinition; the typed check runs first, so
                    // a value that is already typed is stored as is.
                    if (value == null) MonitoredValue = null;
                    else if (value is DlmsTypeValueDefinition) MonitoredValue = (DlmsTypeValueDefinition)value;
                    else if (value is DlmsTypeStructure) MonitoredValue = new DlmsTypeValueDefinition((DlmsTypeStructure)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MonitoredValue.", GetType().Name, value.GetType().Name));
                    break;
                case THRESHOLD_ACTIVE_ATTR_ID:
                    // Any DlmsTypeSimple subclass is taken as is, so the threshold keeps whatever
                    // numeric type the device sent.
                    if (value == null) TresholdActive = null;
                    else if (value is DlmsTypeSimple) TresholdActive = (DlmsTypeSimple)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for TresholdActive.", GetType().Name, value.GetType().Name));
                    break;
                case THRESHOLD_NORMAL_ATTR_ID:
                    if (value == null) TresholdNormal = null;
                    else if (value is DlmsTypeSimple) TresholdNormal = (DlmsTypeSimple)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for TresholdNormal.", GetType().Name, value.GetType().Name));
                    break;
                case THRESHOLD_EMERGENCY_ATTR_ID:
                    if (value == null) TresholdEmergency = null;
                    else if (value is DlmsTypeSimple) TresholdEmergency = (DlmsTypeSimple)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for TresholdEmergency.", GetType().Name, value.GetType().Name));
                    break;
                case MIN_OVER_THRESHOLD_DURATION_ATTR_ID:
                    if (value == null) MinOverTresholdDuration = null;
                    else if (value is DlmsTypeDoubleLongUnsigned) MinOverTresholdDuration = (DlmsTypeDoubleLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MinOverTresholdDuration.", GetType().Name, value.GetType().Name));
                    break;
                case MIN_UNDER_THRESHOLD_DURATION_ATTR_ID:
                    if (value == null) MinUnderTresholdDuration = null;
                    else if (value is DlmsTypeDoubleLongUnsigned) MinUnderTresholdDuration = (DlmsTypeDoubleLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MinUnderTresholdDuration.", GetType().Name, value.GetType().Name));
                    break;

                case EMERGENCY_PROFILE_ATTR_ID:
                    // A plain DlmsTypeStructure is wrapped in a new DlmsTypeEmergencyProfile; an
                    // existing profile object is stored unchanged.
                    if (value == null) EmergencyProfile = null;
                    else if (value is DlmsTypeEmergencyProfile) EmergencyProfile = (DlmsTypeEmergencyProfile)value;
                    else if (value is DlmsTypeStructure) EmergencyProfile = new DlmsTypeEmergencyProfile((DlmsTypeStructure)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for EmergencyProfile.", GetType().Name, value.GetType().Name));
                    break;
                case EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID:
                    // The group id list comes either typed or as a DlmsTypeArray, which is wrapped
                    // in a new DlmsTypeLongUnsignedList.
                    if (value == null) EmergencyProfileGroupIdList = null;
                    else if (value is DlmsTypeLongUnsignedList) EmergencyProfileGroupIdList = (DlmsTypeLongUnsignedList)value;
                    else if (value is DlmsTypeArray) EmergencyProfileGroupIdList = new DlmsTypeLongUnsignedList((DlmsTypeArray)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for EmergencyProfileGroupIdList.", GetType().Name, value.GetType().Name));
                    break;
                case EMERGENCY_PROFILE_ACTIVE_ATTR_ID:
                    if (value == null) EmergencyProfileActive = null;
                    else if (value is DlmsTypeBoolean) EmergencyProfileActive = (DlmsTypeBoolean)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for EmergencyProfileActive.", GetType().Name, value.GetType().Name));
                    break;
                case ACTÍONS_ATTR_ID:
                    // A plain DlmsTypeStructure is wrapped in a new DlmsTypeAction; other non-null
                    // types throw.
                    if (value == null) Actions = null;
                    else if (value is DlmsTypeAction) Actions = (DlmsTypeAction)value;
                    else if (value is DlmsTypeStructure) Actions = new DlmsTypeAction((DlmsTypeStructure)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Actions.", GetType().Name, value.GetType().Name));
                    break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Same BaseName + 8 * (n - 1) rule over ids 2 to 11. For example, with BaseName 0x2000, id
        /// 11 gives 0x2050 (offset 80).
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(SByte id)
        {
            // Throws if BaseName was never set.
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case MONITORED_VALUE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 8));
                case THRESHOLD_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 16));
                case THRESHOLD_NORMAL_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 24));
                case THRESHOLD_EMERGENCY_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 32));
                case MIN_OVER_THRESHOLD_DURATION_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 40));
                case MIN_UNDER_THRESHOLD_DURATION_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 48));
                case EMERGENCY_PROFILE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 56));
                case EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 64));
                case EMERGENCY_PROFILE_ACTIVE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 72));
                case ACTÍONS_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 80));


                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Reverse lookup of offsets 8 to 80 in steps of 8; other offsets go to the base.
        /// </summary>
        public override SByte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // Offset is BaseName subtracted from shortName and cast to UInt16; a shortName below
            // BaseName wraps and falls to the base.
            var t = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

            switch (t.Value)
            {
                case 8:
                    return MONITORED_VALUE_ATTR_ID;
                case 16:
                    return THRESHOLD_ACTIVE_ATTR_ID;
                case 24:
                    return THRESHOLD_NORMAL_ATTR_ID;
                case 32:
                    return THRESHOLD_EMERGENCY_ATTR_ID;
                case 40:
                    return MIN_OVER_THRESHOLD_DURATION_ATTR_ID;
                case 48:
                    return MIN_UNDER_THRESHOLD_DURATION_ATTR_ID;
                case 56:
                    return EMERGENCY_PROFILE_ATTR_ID;
                case 64:
                    return EMERGENCY_PROFILE_GROUP_ID_LIST_ATTR_ID;
                case 72:
                    return EMERGENCY_PROFILE_ACTIVE_ATTR_ID;
                case 80:
                    return ACTÍONS_ATTR_ID;


                default:
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion //ATTRIBUTES: Interface

        #region RESOURCES

        /// <summary>
        /// Separate static resource manager over the same DlmsData resources.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

        /// <summary>
        /// Looks up "ValueNotRead" on each access.
        /// </summary>
        static private String rsValueNotRead
        { get { return rm.GetString("ValueNotRead"); } }

        #endregion //RESOURCES
    }

    /// <summary>
    ///     DLMS CLASS: MAC address setup
    /// </summary>
    public class DlmsMacAddressSetup : DlmsObject
    {
        #region CLASS: Short Names

        /// <summary>
        /// Interface class id that ClassId reports for MAC address setup.
        /// </summary>
        public const UInt16 CLASS_ID = 43;

        #endregion //CLASS: Short Names

        #region ATTRIBUTES: Short Names

        /// <summary>
        /// Declared as int, not sbyte; as constant 2 it converts implicitly where the SByte
        /// switches and GetAttributeName need it.
        /// </summary>
        public const int MAC_ATTR_ID = 2;

        #endregion //ATTRIBUTES: Short Names

        #region ATTRIBUTES: CACHE

        /// <summary>
        /// Raw MAC address bytes, or null when unset or when a DlmsTypeNull was stored.
        /// </summary>
        private DlmsTypeOctetString _MacAddress;

        #endregion //ATTRIBUTES: CACHE

        #region CLASS: CONSTRUCTOR

        public DlmsMacAddressSetup() : base()
        {
        }

        public DlmsMacAddressSetup(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        /// <summary>
        /// Supplies the base name needed for short-name addressing.
        /// </summary>
        public DlmsMacAddressSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        #endregion //CLASS: CONSTRUCTOR

        #region PROPERTIES

        /// <summary>
        /// Setter stores without checks; SetAttributeValue is where wrong types are rejected.
        /// </summary>
        public DlmsTypeOctetString MacAddress
        {
            get { return _MacAddress; }
            set { _MacAddress = value; }
        }

        #endregion //PROPERTIES

        #region CLASS: Interface

        public override UInt16 ClassId
        { get { return CLASS_ID; } }

        /// <summary>
        /// Formats the address as upper-case hex bytes joined by dashes. For example, bytes 0x00,
        /// 0x1A, 0xFF give "00-1A-FF"; an unset address gives null and an empty octet string gives
        /// an empty string.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                if (MacAddress == null) return null;
                ByteBuffer bb = MacAddress.ValueAsRawData;
                // Each byte takes two hex digits plus a dash, so Count * 3 is enough capacity.
                var s = new System.Text.StringBuilder(bb.Count * 3);
                for (int i = 0; i < bb.Count; i++)
                {
                    s.Append(bb[i].ToString("X2"));
                    s.Append('-');
                }
                // Drops the dash after the last byte; skipped when there were no bytes, so an
                // empty address does not go below length 0.
                if (s.Length > 0) s.Length--;
                return s.ToString();
            }
        }

        /// <summary>
        /// Only version 0 is accepted.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }

        #endregion //CLASS: Interface

        #region ATTRIBUTES: Interface

        /// <summary>
        /// The MAC address is the only attribute besides the ones the base handles.
        /// </summary>
        public override int LastAttributeId { get { return MAC_ATTR_ID; } }

        public override String GetAttributeName(SByte attributeId)
        {
            switch (attributeId)
            {
                case MAC_ATTR_ID:
                    return "mac_address";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        public override DlmsType GetAttributeValue(SByte id)
        {
            switch (id)
            {
                case MAC_ATTR_ID:
                    return MacAddress;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Null and DlmsTypeNull both clear the address; only DlmsTypeOctetString is stored, and
        /// any other type throws InvalidDataFormat with the attribute name taken from
        /// GetAttributeName.
        /// </summary>
        public override void SetAttributeValue(SByte id, DlmsType value)
        {
            switch (id)
            {
                case MAC_ATTR_ID:
                    if (value == null || value is DlmsTypeNull) MacAddress = null;
                    else
                    {
                        if (value is DlmsTypeOctetString o) MacAddress = o;
                        else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, GetAttributeName(MAC_ATTR_ID)));
                    }
                    break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// The MAC attribute sits at BaseName + 8; for example, BaseName 0x3000 gives 0x3008.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(SByte id)
        {
            // Throws if BaseName is unset; the message carries this class's type name.
            if (BaseName == null) throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case MAC_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 8));

                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Only offset 8 maps to the MAC attribute; any other offset goes to the base.
        /// </summary>
        public override SByte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // The difference is cast to UInt16, so a shortName below BaseName wraps and goes to
            // the base.
            var t = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

            switch (t.Value)
            {
                case 8:
                    return MAC_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion //ATTRIBUTES: Interface

        #region RESOURCES

        /// <summary>
        /// Static resource manager over the DlmsData resources, one per class in this file.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

        static private String rsValueNotRead
        { get { return rm.GetString("ValueNotRead"); } }

        #endregion //RESOURCES
    }
}
