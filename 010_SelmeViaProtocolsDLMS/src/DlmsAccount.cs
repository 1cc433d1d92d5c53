/*
 * Holds the attributes of an account-type DLMS object, class ID 111, as one typed property per
 * attribute ID from 2 to 17. GetAttributeName, GetAttributeValue and SetAttributeValue each switch
 * on the same ID constants and pass any other ID to DlmsObject, so IDs handled by the base class
 * keep working. SetAttributeValue stores a value of the exact wrapper type directly. For some
 * attributes it also converts a generic structure, array or octet string into that type. Any other
 * type is rejected with a DlmsException of kind InvalidDataFormat.
 */
namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// The base class supplies identity and the handling of attribute IDs not listed here, and this
	/// class fills in the account-specific attributes.
	/// </summary>
	public class DlmsAccount : DlmsObject
	{
		/// <summary>
		/// The IDs are contiguous from 2 to 17, and LastAttributeId is bound to the last one.
		/// Adding an attribute therefore means updating a constant, a property, LastAttributeId and
		/// all three switches together.
		/// </summary>
		public const sbyte ACCOUNT_MODE_AND_STATUS_ATTRIBUTE_ID = 2;
		public const sbyte CURRENT_CREDIT_IN_USE_ATTRIBUTE_ID = 3;
		public const sbyte CURRENT_CREDIT_STATUS_ATTRIBUTE_ID = 4;
		public const sbyte AVAILABLE_CREDIT_ATTRIBUTE_ID = 5;
		public const sbyte AMOUNT_TO_CLEAR_ATTRIBUTE_ID = 6;
		public const sbyte CLEARANCE_THRESHOLD_ATTRIBUTE_ID = 7;
		public const sbyte AGGREGATED_DEBT_ATTRIBUTE_ID = 8;
		public const sbyte CREDIT_REFERENCE_LIST_ATTRIBUTE_ID = 9;
		public const sbyte CHARGE_REFERENCE_LIST_ATTRIBUTE_ID = 10;
		public const sbyte CREDIT_CHARGE_CONFIGURATION_ATTRIBUTE_ID = 11;
		public const sbyte TOKEN_GATEWAY_CONFIGURATION_ATTRIBUTE_ID = 12;
		public const sbyte ACCOUNT_ACTIVATION_TIME_ATTRIBUTE_ID = 13;
		public const sbyte ACCOUNT_CLOSURE_TIME_ATTRIBUTE_ID = 14;
		public const sbyte CURRENCY_ATTRIBUTE_ID = 15;
		public const sbyte LOW_CREDIT_THRESHOLD_ATTRIBUTE_ID = 16;
		public const sbyte NEXT_CREDIT_AVAILABLE_THRESHOLD_ATTRIBUTE_ID = 17;

		/// <summary>
		/// Returned through ClassId, so every instance reports 111 whatever constructor built it.
		/// </summary>
		public const ushort CLASS_ID = 111;

		public override ushort ClassId => CLASS_ID;

		/// <summary>
		/// Every property starts as null and stays null until SetAttributeValue or a caller assigns
		/// it. GetAttributeValue returns it unchanged, so readers must expect null for any
		/// attribute not yet read or set.
		/// </summary>
		public DlmsTypeAccountModeAndStatus AccountModeAndStatus { get; set; }
		public DlmsTypeUnsigned CurrentCreditInUse { get; set; }
		public DlmsTypeBitString CurrentCreditStatus { get; set; }
		public DlmsTypeDoubleLong AvailableCredit { get; set; }
		public DlmsTypeDoubleLong AmountToClear { get; set; }
		public DlmsTypeDoubleLong ClearanceThreshold { get; set; }
		public DlmsTypeDoubleLong AggregatedDebt { get; set; }
		public DlmsTypeOctetStringArray CreditReferenceList { get; set; }
		public DlmsTypeOctetStringArray ChargeReferenceList { get; set; }
		public DlmsTypeCreditChargeConfigurationElementArray CreditChargeConfiguration { get; set; }
		public DlmsTypeGatewayConfigurationElementArray TokenGatewayConfiguration { get; set; }
		public DlmsTypeDateTime AccountActivationTime { get; set; }
		public DlmsTypeDateTime AccountClosureTime { get; set; }
		public DlmsTypeCurrency Currency { get; set; }
		public DlmsTypeDoubleLong LowCreditThreshold { get; set; }
		public DlmsTypeDoubleLong NextCreditAvailableThreshold { get; set; }

		/// <summary>
		/// The constructors pass the logical name and optional base name unchanged to DlmsObject,
		/// and the parameterless one sets neither.
		/// </summary>
		public DlmsAccount()
		{ }
		public DlmsAccount(DlmsTypeOctetString logicalName) : base(logicalName)
		{ }
		public DlmsAccount(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
		{ }

		/// <summary>
		/// The summary lists only available credit (attribute 5), formatted by the base class's
		/// getAttributeDescriptions, so other attributes never appear in it.
		/// </summary>
		public override string DisplayDescription => getAttributeDescriptions(new sbyte[] {
			AVAILABLE_CREDIT_ATTRIBUTE_ID
		});

		/// <summary>
		/// Only version 0 is accepted, and any other byte returns false.
		/// </summary>
		public override bool ClassVersionSupported(byte version)
		{
			return (version == 0x00);
		}

		/// <summary>
		/// Tied to the highest ID handled by the switches below, 17.
		/// </summary>
		public override int LastAttributeId => NEXT_CREDIT_AVAILABLE_THRESHOLD_ATTRIBUTE_ID;

		/// <summary>
		/// Returns the snake_case name used for each attribute, and any ID not listed here is
		/// resolved by DlmsObject.
		/// </summary>
		public override string GetAttributeName(sbyte attributeId)
		{
			switch (attributeId)
			{
				case ACCOUNT_MODE_AND_STATUS_ATTRIBUTE_ID:
					return "account_mode_and_status";
				case CURRENT_CREDIT_IN_USE_ATTRIBUTE_ID:
					return "current_credit_in_use";
				case CURRENT_CREDIT_STATUS_ATTRIBUTE_ID:
					return "current_credit_status";
				case AVAILABLE_CREDIT_ATTRIBUTE_ID:
					return "available_credit";
				case AMOUNT_TO_CLEAR_ATTRIBUTE_ID:
					return "amount_to_clear";
				case CLEARANCE_THRESHOLD_ATTRIBUTE_ID:
					return "clearance_threshold";
				case AGGREGATED_DEBT_ATTRIBUTE_ID:
					return "aggregated_debt";
				case CREDIT_REFERENCE_LIST_ATTRIBUTE_ID:
					return "credit_reference_list";
				case CHARGE_REFERENCE_LIST_ATTRIBUTE_ID:
					return "charge_reference_list";
				case CREDIT_CHARGE_CONFIGURATION_ATTRIBUTE_ID:
					return "credit_charge_configuration";
				case TOKEN_GATEWAY_CONFIGURATION_ATTRIBUTE_ID:
					return "token_gateway_configuration";
				case ACCOUNT_ACTIVATION_TIME_ATTRIBUTE_ID:
					return "account_activation_time";
				case ACCOUNT_CLOSURE_TIME_ATTRIBUTE_ID:
					return "account_closure_time";
				case CURRENCY_ATTRIBUTE_ID:
					return "currency";
				case LOW_CREDIT_THRESHOLD_ATTRIBUTE_ID:
					return "low_credit_threshold";
				case NEXT_CREDIT_AVAILABLE_THRESHOLD_ATTRIBUTE_ID:
					return "next_credit_available_threshold";
				default:
					return base.GetAttributeName(attributeId);
			}
		}

		/// <summary>
		/// Returns the stored property, which may be null, for IDs 2 to 17. Any other ID is
		/// answered by DlmsObject, so an unknown ID does not fail here.
		/// </summary>
		public override DlmsType GetAttributeValue(sbyte id)
		{
			switch (id)
			{
				case ACCOUNT_MODE_AND_STATUS_ATTRIBUTE_ID:
					return AccountModeAndStatus;
				case CURRENT_CREDIT_IN_USE_ATTRIBUTE_ID:
					return CurrentCreditInUse;
				case CURRENT_CREDIT_STATUS_ATTRIBUTE_ID:
					return CurrentCreditStatus;
				case AVAILABLE_CREDIT_ATTRIBUTE_ID:
					return AvailableCredit;
				case AMOUNT_TO_CLEAR_ATTRIBUTE_ID:
					return AmountToClear;
				case CLEARANCE_THRESHOLD_ATTRIBUTE_ID:
					return ClearanceThreshold;
				case AGGREGATED_DEBT_ATTRIBUTE_ID:
					return AggregatedDebt;
				case CREDIT_REFERENCE_LIST_ATTRIBUTE_ID:
					return CreditReferenceList;
				case CHARGE_REFERENCE_LIST_ATTRIBUTE_ID:
					return ChargeReferenceList;
				case CREDIT_CHARGE_CONFIGURATION_ATTRIBUTE_ID:
					return CreditChargeConfiguration;
				case TOKEN_GATEWAY_CONFIGURATION_ATTRIBUTE_ID:
					return TokenGatewayConfiguration;
				case ACCOUNT_ACTIVATION_TIME_ATTRIBUTE_ID:
					return AccountActivationTime;
				case ACCOUNT_CLOSURE_TIME_ATTRIBUTE_ID:
					return AccountClosureTime;
				case CURRENCY_ATTRIBUTE_ID:
					return Currency;
				case LOW_CREDIT_THRESHOLD_ATTRIBUTE_ID:
					return LowCreditThreshold;
				case NEXT_CREDIT_AVAILABLE_THRESHOLD_ATTRIBUTE_ID:
					return NextCreditAvailableThreshold;
			}
			return base.GetAttributeValue(id);
		}

		/// <summary>
		/// Each case follows the same order: a C# null clears the property, then the exact wrapper
		/// type is stored as it is, then some cases convert a generic type, and anything else
		/// throws. The message includes the runtime type name and the property name. For example,
		/// passing a DlmsTypeLong for ID 5 throws with the text "DlmsAccount.SetAttributeValue:
		/// Invalid value type (DlmsTypeLong) for AvailableCredit.". Only a C# null clears a
		/// property here, and a DlmsTypeNull value goes through the type checks like any other
		/// value.
		/// </summary>
		public override void SetAttributeValue(sbyte id, DlmsType value)
		{
			switch (id)
			{
				case ACCOUNT_MODE_AND_STATUS_ATTRIBUTE_ID:
					// The exact-type check comes first, so a value that is already a
					// DlmsTypeAccountModeAndStatus is kept without conversion. A bare
					// DlmsTypeStructure is wrapped by the converting constructor instead.
					if (value == null)
						AccountModeAndStatus = null;
					else if (value is DlmsTypeAccountModeAndStatus)
						AccountModeAndStatus = (DlmsTypeAccountModeAndStatus) value;
					else if (value is DlmsTypeStructure)
						AccountModeAndStatus = new DlmsTypeAccountModeAndStatus((DlmsTypeStructure) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AccountModeAndStatus.");
					break;
				case CURRENT_CREDIT_IN_USE_ATTRIBUTE_ID:
					// Only DlmsTypeUnsigned is accepted, with no widening or narrowing from other
					// integer wrappers, so a DlmsTypeLongUnsigned for this ID throws.
					if (value == null)
						CurrentCreditInUse = null;
					else if (value is DlmsTypeUnsigned)
						CurrentCreditInUse = (DlmsTypeUnsigned) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for CurrentCreditInUse.");
					break;
				case CURRENT_CREDIT_STATUS_ATTRIBUTE_ID:
					// Needs a DlmsTypeBitString, and no conversion from an octet string or integer
					// is tried.
					if (value == null)
						CurrentCreditStatus = null;
					else if (value is DlmsTypeBitString)
						CurrentCreditStatus = (DlmsTypeBitString) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for CurrentCreditStatus.");
					break;
				case AVAILABLE_CREDIT_ATTRIBUTE_ID:
					// Available credit, amount to clear, clearance threshold, aggregated debt and
					// both credit thresholds all demand DlmsTypeDoubleLong, with no conversion.
					if (value == null)
						AvailableCredit = null;
					else if (value is DlmsTypeDoubleLong)
						AvailableCredit = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AvailableCredit.");
					break;
				case AMOUNT_TO_CLEAR_ATTRIBUTE_ID:
					if (value == null)
						AmountToClear = null;
					else if (value is DlmsTypeDoubleLong)
						AmountToClear = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AmountToClear.");
					break;
				case CLEARANCE_THRESHOLD_ATTRIBUTE_ID:
					if (value == null)
						ClearanceThreshold = null;
					else if (value is DlmsTypeDoubleLong)
						ClearanceThreshold = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for ClearanceThreshold.");
					break;
				case AGGREGATED_DEBT_ATTRIBUTE_ID:
					if (value == null)
						AggregatedDebt = null;
					else if (value is DlmsTypeDoubleLong)
						AggregatedDebt = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AggregatedDebt.");
					break;
				case CREDIT_REFERENCE_LIST_ATTRIBUTE_ID:
					// A generic DlmsTypeArray, as it arrives from decoding, is wrapped into
					// DlmsTypeOctetStringArray. An array that is already typed is stored as it is,
					// and the charge reference list below does the same.
					if (value == null)
						CreditReferenceList = null;
					else if (value is DlmsTypeOctetStringArray)
						CreditReferenceList = (DlmsTypeOctetStringArray) value;
					else if (value is DlmsTypeArray)
						CreditReferenceList = new DlmsTypeOctetStringArray((DlmsTypeArray) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for CreditReferenceList.");
					break;
				case CHARGE_REFERENCE_LIST_ATTRIBUTE_ID:
					if (value == null)
						ChargeReferenceList = null;
					else if (value is DlmsTypeOctetStringArray)
						ChargeReferenceList = (DlmsTypeOctetStringArray) value;
					else if (value is DlmsTypeArray)
						ChargeReferenceList = new DlmsTypeOctetStringArray((DlmsTypeArray) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for ChargeReferenceList.");
					break;
				case CREDIT_CHARGE_CONFIGURATION_ATTRIBUTE_ID:
					// The two configuration lists also accept a generic DlmsTypeArray and turn it
					// into their element-array types through the converting constructor.
					if (value == null)
						CreditChargeConfiguration = null;
					else if (value is DlmsTypeCreditChargeConfigurationElementArray)
						CreditChargeConfiguration = (DlmsTypeCreditChargeConfigurationElementArray) value;
					else if (value is DlmsTypeArray)
						CreditChargeConfiguration = new DlmsTypeCreditChargeConfigurationElementArray((DlmsTypeArray) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for CreditChargeConfiguration.");
					break;
				case TOKEN_GATEWAY_CONFIGURATION_ATTRIBUTE_ID:
					if (value == null)
						TokenGatewayConfiguration = null;
					else if (value is DlmsTypeGatewayConfigurationElementArray)
						TokenGatewayConfiguration = (DlmsTypeGatewayConfigurationElementArray) value;
					else if (value is DlmsTypeArray)
						TokenGatewayConfiguration = new DlmsTypeGatewayConfigurationElementArray((DlmsTypeArray) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for TokenGatewayConfiguration.");
					break;
				case ACCOUNT_ACTIVATION_TIME_ATTRIBUTE_ID:
					// Activation and closure times accept a raw DlmsTypeOctetString and build a
					// DlmsTypeDateTime from it, besides an already-typed date-time.
					if (value == null)
						AccountActivationTime = null;
					else if (value is DlmsTypeDateTime)
						AccountActivationTime = (DlmsTypeDateTime) value;
					else if (value is DlmsTypeOctetString)
						AccountActivationTime = new DlmsTypeDateTime((DlmsTypeOctetString) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AccountActivationTime.");
					break;
				case ACCOUNT_CLOSURE_TIME_ATTRIBUTE_ID:
					if (value == null)
						AccountClosureTime = null;
					else if (value is DlmsTypeDateTime)
						AccountClosureTime = (DlmsTypeDateTime) value;
					else if (value is DlmsTypeOctetString)
						AccountClosureTime = new DlmsTypeDateTime((DlmsTypeOctetString) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for AccountClosureTime.");
					break;
				case CURRENCY_ATTRIBUTE_ID:
					// A generic DlmsTypeStructure is converted into DlmsTypeCurrency, and a
					// DlmsTypeCurrency is kept as is.
					if (value == null)
						Currency = null;
					else if (value is DlmsTypeCurrency)
						Currency = (DlmsTypeCurrency) value;
					else if (value is DlmsTypeStructure)
						Currency = new DlmsTypeCurrency((DlmsTypeStructure) value);
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for Currency.");
					break;
				case LOW_CREDIT_THRESHOLD_ATTRIBUTE_ID:
					if (value == null)
						LowCreditThreshold = null;
					else if (value is DlmsTypeDoubleLong)
						LowCreditThreshold = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for LowCreditThreshold.");
					break;
				case NEXT_CREDIT_AVAILABLE_THRESHOLD_ATTRIBUTE_ID:
					if (value == null)
						NextCreditAvailableThreshold = null;
					else if (value is DlmsTypeDoubleLong)
						NextCreditAvailableThreshold = (DlmsTypeDoubleLong) value;
					else
						throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ".SetAttributeValue: Invalid value type (" + value.GetType().Name + ") for NextCreditAvailableThreshold.");
					break;
				// IDs outside 2 to 17 are resolved by DlmsObject, so the result for an unknown ID,
				// whether stored, ignored or thrown, is the base class's choice.
				default:
					base.SetAttributeValue(id, value);
					return;
			}
		}
	}
}
