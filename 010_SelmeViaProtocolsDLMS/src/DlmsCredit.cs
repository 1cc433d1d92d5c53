/*
 * Holds attributes 2 to 10 of DLMS interface class 112 as typed properties covering amounts,
 * thresholds, type, status, priority and a configuration bit string. GetAttributeName,
 * GetAttributeValue and SetAttributeValue switch on the same private id constants, and any other
 * id goes to the DlmsObject base. Unlike the two protection classes above, SetAttributeValue
 * stores the passed instance itself after a type check instead of building a new one. Two nested
 * byte enums and their description helpers turn raw type and status codes into display text, while
 * the properties themselves stay DlmsTypeEnum.
 */
namespace SelmeVia.Protocols.DLMS
{
	public class DlmsCredit : 
		DlmsObject
	{
		/// <summary>
		/// Attribute ids are private here, so outside code reaches attributes only through the
		/// id-based overrides and the typed properties.
		/// </summary>
		private const sbyte CURRENT_CREDIT_Amount_ATTR_ID = 2;
		private const sbyte CREDIT_TYPE_ATTR_ID = 3;
		private const sbyte PRIORITY_ATTR_ID =  4;
		private const sbyte WARNING_THRESHOLD_ATTR_ID =  5;
		private const sbyte LIMIT_ATTR_ID = 6;
		private const sbyte CREDIT_CONFIGURATION_ATTR_ID = 7;
		private const sbyte CREDIT_STATUS_ATTR_ID = 8;
		private const sbyte PRESET_CREDIT_AMOUNT_ATTR_ID = 9;
		private const sbyte CREDIT_AVAILABLE_THRESHOLD_ATTR_ID = 10;

		/// <summary>
		/// Method ids are public; GetMethodIds returns them in the order 1, 2, 3 and GetMethodName
		/// gives each its wire name.
		/// </summary>
		public const sbyte METHOD_UPDATE_AMOUNT = 1;
		public const sbyte METHOD_SET_AMOUNT_TO_VALUE = 2;
		public const sbyte METHOD_INVOKE_CREDIT = 3;

		public const ushort CLASS_ID = 112;

		public override sbyte[] GetMethodIds() { return new sbyte[] { METHOD_UPDATE_AMOUNT, METHOD_SET_AMOUNT_TO_VALUE, METHOD_INVOKE_CREDIT }; }
		public override string GetMethodName(sbyte methodId)
		{
			switch (methodId)
			{
				case METHOD_UPDATE_AMOUNT: return "update_amount";
				case METHOD_SET_AMOUNT_TO_VALUE: return "set_amount_to_value";
				case METHOD_INVOKE_CREDIT: return "invoke_credit";
				default: return base.GetMethodName(methodId);
			}
		}

		/// <summary>
		/// Byte codes 0 to 4 read by GetCreditStatusDescription; the CreditStatus property holds a
		/// DlmsTypeEnum, so its value has to be cast to this enum before calling the helper.
		/// </summary>
		public enum CreditStatuses : byte
		{
			Enabled = 0,
			Selectable = 1,
			SelectableInvoked = 2,
			InUse = 3,
			Exhausted = 4
		}

		/// <summary>
		/// Byte codes 0 to 4 read by GetCreditTypeDescription; as with status, the CreditType
		/// property holds a DlmsTypeEnum rather than this enum.
		/// </summary>
		public enum CreditTypes : byte
		{
			TokenCredit = 0,
			ReservedCredit = 1,
			EmergencyCredit = 2,
			TimeBasedCredit = 3,
			ConsumptionBasedCredit = 4
		}		

		public override ushort ClassId => CLASS_ID;

		/// <summary>
		/// Auto-properties with no checks of their own; type validation happens only in
		/// SetAttributeValue.
		/// </summary>
		public DlmsTypeDoubleLong CurrentCreditAmount { get; set; }
		public DlmsTypeEnum CreditType { get; set; }
		public DlmsTypeUnsigned Priority { get; set; }
		public DlmsTypeDoubleLong WarningThreshold { get; set; }
		public DlmsTypeDoubleLong Limit { get; set; }
		public DlmsTypeBitString CreditConfiguration { get; set; }
		public DlmsTypeEnum CreditStatus { get; set; }
		public DlmsTypeDoubleLong PresetCreditAmount { get; set; }
		public DlmsTypeDoubleLong CreditAvailableThreshold { get; set; }

		public DlmsCredit() { }
		public DlmsCredit(DlmsTypeOctetString logicalName) : base(logicalName) { }
		/// <summary>
		/// Allows construction from a base name alone, without a logical name.
		/// </summary>
		public DlmsCredit(DlmsTypeLong baseName) : base(baseName) { }
		public DlmsCredit(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName) { }

        public override string DisplayDescription
        {
            // Only the current credit amount, attribute 2, goes into the summary text.
            get { return getAttributeDescriptions(new sbyte[] { CURRENT_CREDIT_Amount_ATTR_ID }); }
        }

        /// <summary>
        /// Only class version 0 is accepted.
        /// </summary>
        public override bool ClassVersionSupported(byte version) { return version == 0; }

		/// <summary>
		/// 10, the credit available threshold id, is the highest attribute id of this class.
		/// </summary>
		public override int LastAttributeId { get { return CREDIT_AVAILABLE_THRESHOLD_ATTR_ID; } }
		public override string GetAttributeName(sbyte attributeId)
		{
			switch (attributeId)
			{
				case CURRENT_CREDIT_Amount_ATTR_ID: return "current_credit_amount";
				case CREDIT_TYPE_ATTR_ID: return "credit_type";
				case PRIORITY_ATTR_ID: return "priority_attr";
				case WARNING_THRESHOLD_ATTR_ID: return "warning_threshold";
				case LIMIT_ATTR_ID: return "limit";
				case CREDIT_CONFIGURATION_ATTR_ID: return "credit_configuration";
				case CREDIT_STATUS_ATTR_ID: return "credit_status";
				case PRESET_CREDIT_AMOUNT_ATTR_ID: return "preset_credit_amount";
				case CREDIT_AVAILABLE_THRESHOLD_ATTR_ID: return "credit_available_threshold";
			
				default: return base.GetAttributeName(attributeId);
			}
		}

		public override DlmsType GetAttributeValue(sbyte id)
		{
			switch (id)
			{
				case CURRENT_CREDIT_Amount_ATTR_ID: return CurrentCreditAmount;
				case CREDIT_TYPE_ATTR_ID: return CreditType;
				case PRIORITY_ATTR_ID: return Priority;
				case WARNING_THRESHOLD_ATTR_ID: return WarningThreshold;
				case LIMIT_ATTR_ID: return Limit;
				case CREDIT_CONFIGURATION_ATTR_ID: return CreditConfiguration;
				case CREDIT_STATUS_ATTR_ID: return CreditStatus;
				case PRESET_CREDIT_AMOUNT_ATTR_ID: return PresetCreditAmount;
				case CREDIT_AVAILABLE_THRESHOLD_ATTR_ID: return CreditAvailableThreshold;				
				default: return base.GetAttributeValue(id);
			}
		}


		/// <summary>
		/// Each case stores the caller's object itself after a type check, without constructing a
		/// copy, so the property and the caller share one instance. Null clears the attribute and
		/// any other type throws DlmsException of kind InvalidDataFormat.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
		{
			switch (id)
			{
				case CURRENT_CREDIT_Amount_ATTR_ID:
					if (value == null) CurrentCreditAmount = null;
					else if (value is DlmsTypeDoubleLong) CurrentCreditAmount = (DlmsTypeDoubleLong)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CurrentCreditAmount)}.");
					break;
				case CREDIT_TYPE_ATTR_ID:
					// Any DlmsTypeEnum is accepted; its code is not checked against CreditTypes,
					// so values outside 0 to 4 are stored as received.
					if (value == null) CreditType = null;
					else if (value is DlmsTypeEnum) CreditType = (DlmsTypeEnum)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CreditType)}.");
					break;
				case PRIORITY_ATTR_ID:
					if (value == null) Priority = null;
					else if (value is DlmsTypeUnsigned) Priority = (DlmsTypeUnsigned)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(Priority)}.");
					break;
				case WARNING_THRESHOLD_ATTR_ID:
					if (value == null) WarningThreshold = null;
					else if (value is DlmsTypeDoubleLong) WarningThreshold = (DlmsTypeDoubleLong)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(WarningThreshold)}.");
					break;
				case LIMIT_ATTR_ID:
					if (value == null) Limit = null;
					else if (value is DlmsTypeDoubleLong) Limit = (DlmsTypeDoubleLong)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(Limit)}.");
					break;
				case CREDIT_CONFIGURATION_ATTR_ID:
					// The bit string is stored as received; this class does not interpret its
					// bits.
					if (value == null) CreditConfiguration = null;
					else if (value is DlmsTypeBitString) CreditConfiguration = (DlmsTypeBitString)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CreditConfiguration)}.");
					break;
				case CREDIT_STATUS_ATTR_ID:
					if (value == null) CreditStatus = null;
					else if (value is DlmsTypeEnum) CreditStatus = (DlmsTypeEnum)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CreditStatus)}.");
					break;
				case PRESET_CREDIT_AMOUNT_ATTR_ID:
					if (value == null) PresetCreditAmount = null;
					else if (value is DlmsTypeDoubleLong) PresetCreditAmount = (DlmsTypeDoubleLong)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(PresetCreditAmount)}.");
					break;
				case CREDIT_AVAILABLE_THRESHOLD_ATTR_ID:
					if (value == null) CreditAvailableThreshold = null;
					else if (value is DlmsTypeDoubleLong) CreditAvailableThreshold = (DlmsTypeDoubleLong)value;
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CreditAvailableThreshold)}.");
					break;			
				default:
					base.SetAttributeValue(id, value);
					break;
			}
		}


		/// <summary>
		/// Maps a credit type to display text; an undefined byte value falls to mode.ToString(), so
		/// (CreditTypes)9 yields "9".
		/// </summary>
		public static string GetCreditTypeDescription(CreditTypes mode)
		{
			switch (mode)
			{
				case CreditTypes.TokenCredit: return "Token Credit";
				case CreditTypes.ReservedCredit: return "Reserved Credit";
				case CreditTypes.EmergencyCredit: return "Emergency Credit";
				case CreditTypes.TimeBasedCredit: return "Time Based Credit";
				case CreditTypes.ConsumptionBasedCredit: return "Consumption Based Credit";
				default: return mode.ToString();
			}
		}
		/// <summary>
		/// Same pattern for status: SelectableInvoked, code 2, is shown as "Selectable/Invoked",
		/// and undefined codes print as their number.
		/// </summary>
		public static string GetCreditStatusDescription(CreditStatuses mode)
		{
			switch (mode)
			{
				case CreditStatuses.Enabled: return "Enabled";
				case CreditStatuses.Selectable: return "Selectable";
				case CreditStatuses.SelectableInvoked: return "Selectable/Invoked";
				case CreditStatuses.InUse: return "InUse";
				case CreditStatuses.Exhausted: return "Exhausted";
				default: return mode.ToString();
			}
		}

	}
}
