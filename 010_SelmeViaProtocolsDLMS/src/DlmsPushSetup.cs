/*
 * Models the DLMS/COSEM push setup object of class 40. It holds the list of objects to push, where
 * and how to send them, the allowed communication windows, a randomised start interval, a retry
 * count and a repetition delay. Each attribute lives in a private field behind a plain property.
 * The id-based methods map attribute ids 2 to 7 onto those properties, so generic code can name,
 * read and write them by number. Writes by id are type-checked: generic arrays and structures are
 * wrapped into their typed classes, and any other type raises a DlmsException.
 */
namespace SelmeVia.Protocols.DLMS
{
    public class DlmsPushSetup : DlmsObject
    {
        /// <summary>
        /// These attribute ids are the cases of the name, get and set switches below, and
        /// REPETITION_DELAY_ATTR_ID is also reported as LastAttributeId, so a new attribute must be
        /// added in all of these places.
        /// </summary>
        public const sbyte PUSH_OBJECT_LIST_ATTR_ID = 2;
        public const sbyte SEND_DESTINATION_AND_METHOD_ATTR_ID = 3;
        public const sbyte COMMUNICATION_WINDOW_ATTR_ID = 4;
        public const sbyte RANDOMISATION_START_INTERVAL_ATTR_ID = 5;
        public const sbyte NUMBER_OF_RETRIES_ATTR_ID = 6;
        public const sbyte REPETITION_DELAY_ATTR_ID = 7;
        public const ushort CLASS_ID = 40;

        private DlmsTypeObjectDefinitionList _PushObjects;
        private DlmsTypeSendDestinationandMethod _SendDestinationAndMethod;
        private DlmsTypeWindowElementList _CommunicationWindows;
        private DlmsTypeLongUnsigned _RandomisationStartInterval;
        private DlmsTypeUnsigned _NumberOfRetries;
        /// <summary>
        /// Only this field is declared nullable, yet SetAttributeValue stores null in any of these
        /// fields when given null, so readers of every property here should expect null.
        /// </summary>
        private DlmsTypeLongUnsigned? _RepetitionDelay;

        /// <summary>
        /// Id of the single method this class reports through GetMethodIds and names in
        /// GetMethodName.
        /// </summary>
        public const sbyte METHOD_PUSH = 1;

        public DlmsPushSetup()
        { }

        public DlmsPushSetup(DlmsTypeOctetString logicalName) 
            : base(logicalName)
        {}

        public DlmsPushSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) 
            : base(baseName, logicalName)
        {}

        public DlmsTypeObjectDefinitionList PushObjects
        {
            get{ return _PushObjects; }
            set{ _PushObjects = value; }
        }

        public DlmsTypeSendDestinationandMethod SendDestinationAndMethod
        {
            get { return _SendDestinationAndMethod; }
            set { _SendDestinationAndMethod = value; }
        }

        public DlmsTypeWindowElementList CommunicationWindows
        {
            get { return _CommunicationWindows; }
            set { _CommunicationWindows = value; }
        }
        public DlmsTypeLongUnsigned RandomisationStartInterval
        {
            get { return _RandomisationStartInterval; }
            set { _RandomisationStartInterval = value; }
        }

        public DlmsTypeUnsigned NumberOfRetries
        {
            get { return _NumberOfRetries; }
            set { _NumberOfRetries = value; }
        }

        public DlmsTypeLongUnsigned? RepetitionDelay
        {
            get { return _RepetitionDelay; }
            set { _RepetitionDelay = value; }
        }

        public override ushort ClassId { get { return CLASS_ID; } }

        /// <summary>
        /// Yields null while no push object list is set, otherwise the element count, for example
        /// "Push objects: 3" for a three-entry list.
        /// </summary>
        public override string? DisplayDescription 
        {
            get { return PushObjects == null ? null : "Push objects: " + PushObjects.Count; } 
        }

        /// <summary>
        /// Only class version 0 is accepted; every other version returns false.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }


        /// <summary>
        /// Highest attribute id defined here (7).
        /// </summary>
        public override int LastAttributeId { get { return REPETITION_DELAY_ATTR_ID; } }


        /// <summary>
        /// Names ids 2 to 7; any other id, including 1, is resolved by DlmsObject.
        /// </summary>
        public override string? GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case (PUSH_OBJECT_LIST_ATTR_ID): return "push_object_list";
                case (SEND_DESTINATION_AND_METHOD_ATTR_ID): return "send_destination_and_method";
                case (COMMUNICATION_WINDOW_ATTR_ID): return "communication_window";
                case (RANDOMISATION_START_INTERVAL_ATTR_ID): return "randomisation_start_interval";
                case (NUMBER_OF_RETRIES_ATTR_ID): return "number_of_retries";
                case (REPETITION_DELAY_ATTR_ID): return "repetition_delay";
            }
            return base.GetAttributeName(attributeId);
        }


        /// <summary>
        /// Returns the current property for ids 2 to 7, which is null while it has not been set;
        /// other ids go to DlmsObject.
        /// </summary>
        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case (PUSH_OBJECT_LIST_ATTR_ID): return PushObjects;
                case (SEND_DESTINATION_AND_METHOD_ATTR_ID): return SendDestinationAndMethod;
                case (COMMUNICATION_WINDOW_ATTR_ID): return CommunicationWindows;
                case (RANDOMISATION_START_INTERVAL_ATTR_ID): return RandomisationStartInterval;
                case (NUMBER_OF_RETRIES_ATTR_ID): return NumberOfRetries;
                case (REPETITION_DELAY_ATTR_ID): return RepetitionDelay;
            }
            return base.GetAttributeValue(id);
        }


        /// <summary>
        /// Null clears an attribute and a value of the expected type is stored. The list and
        /// structure attributes also accept a generic DlmsTypeArray or DlmsTypeStructure and wrap
        /// it in their typed class. Any other type throws a DlmsException of kind InvalidDataFormat
        /// naming this class, the value's type and the property.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case (PUSH_OBJECT_LIST_ATTR_ID):
                    // Example: a DlmsTypeArray written to id 2 becomes a new
                    // DlmsTypeObjectDefinitionList built from it, while a
                    // DlmsTypeObjectDefinitionList is stored without conversion.
                    if (value == null) PushObjects = null;
                    else if (value is DlmsTypeObjectDefinitionList) PushObjects = (DlmsTypeObjectDefinitionList)value;
                    else if (value is DlmsTypeArray) PushObjects = new DlmsTypeObjectDefinitionList((DlmsTypeArray)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(PushObjects)));
                    break;
                case (SEND_DESTINATION_AND_METHOD_ATTR_ID):
                    if (value == null) SendDestinationAndMethod = null;
                    else if (value is DlmsTypeSendDestinationandMethod) SendDestinationAndMethod = (DlmsTypeSendDestinationandMethod)value;
                    else if (value is DlmsTypeStructure) SendDestinationAndMethod = new DlmsTypeSendDestinationandMethod((DlmsTypeStructure)value);                    
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(SendDestinationAndMethod)));
                    break;
                case (COMMUNICATION_WINDOW_ATTR_ID):
                    if (value == null) CommunicationWindows = null;
                    else if (value is DlmsTypeWindowElementList) CommunicationWindows = (DlmsTypeWindowElementList)value;
                    else if (value is DlmsTypeArray) CommunicationWindows = new DlmsTypeWindowElementList((DlmsTypeArray)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(CommunicationWindows)));
                    break;
                // The interval, retry count and delay attributes accept only their own typed
                // values; no conversion from a generic type is tried.
                case (RANDOMISATION_START_INTERVAL_ATTR_ID):
                    if (value == null) RandomisationStartInterval = null;
                    else if (value is DlmsTypeLongUnsigned) RandomisationStartInterval = (DlmsTypeLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(RandomisationStartInterval)));
                    break;
                case (NUMBER_OF_RETRIES_ATTR_ID):
                    if (value == null) NumberOfRetries = null;
                    else if (value is DlmsTypeUnsigned) NumberOfRetries = (DlmsTypeUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(NumberOfRetries)));
                    break;
                case (REPETITION_DELAY_ATTR_ID):
                    if (value == null) RepetitionDelay = null;
                    else if (value is DlmsTypeLongUnsigned) RepetitionDelay = (DlmsTypeLongUnsigned)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, nameof(RepetitionDelay)));
                    break;
                // Ids outside 2 to 7 are handed to DlmsObject.
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// A new array is built on each call, so a caller may change the result without affecting
        /// later calls.
        /// </summary>
        public override sbyte[]? GetMethodIds()
        {
            return new sbyte[] { METHOD_PUSH };
        }


        /// <summary>
        /// Only METHOD_PUSH is named here; other method ids go to DlmsObject.
        /// </summary>
        public override string? GetMethodName(sbyte methodId)
        {
            switch (methodId)
            {
                case METHOD_PUSH: return "push";
            }
            return base.GetMethodName(methodId);
        }
    }
}
