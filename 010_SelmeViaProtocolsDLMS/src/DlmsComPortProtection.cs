/*
 * Holds attributes 2 to 10 of DLMS interface class 124 as typed fields and maps numeric attribute
 * ids onto them, so generic code can read and write the object by id. GetAttributeName,
 * GetAttributeValue and SetAttributeValue switch on the same id constants, and any id not listed
 * here is passed to the DlmsObject base. SetAttributeValue checks the incoming DLMS type for each
 * attribute, clears the field on null and throws DlmsException on a mismatch, so a value reaches a
 * field through it only after that check. One method, reset, is published through GetMethodIds and
 * GetMethodName.
 */
namespace SelmeVia.Protocols.DLMS
{
  /// <summary>
  /// Every attribute stays null until it is set through its property or through SetAttributeValue,
  /// because the constructors assign no defaults.
  /// </summary>
  public class DlmsComPortProtection :
    DlmsObject
  {
    /// <summary>
    /// Attribute ids are declared as int although every id-based override takes sbyte; this
    /// compiles only because each constant fits in sbyte, so an id above 127 would break the switch
    /// cases and the sbyte array in DisplayDescription.
    /// </summary>
    public const int PROTECTION_MODE_ATTR_ID = 2;
    public const int ALLOWED_FAILED_ATTEMPTS_ATTR_ID = 3;
    public const int INITIAL_LOCKOUT_TIME_ATTR_ID = 4;
    public const int STEPNESS_FACTOR_ATTR_ID = 5;
    public const int MAX_LOCKOUT_TIME_ATTR_ID = 6;
    public const int PORT_REFERENCE_ATTR_ID = 7;
    public const int PROTECTION_STATUS_ATTR_ID = 8;
    public const int FAILED_ATTEMPTS_ATTR_ID = 9;
    public const int CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID = 10;

    /// <summary>
    /// Kept private, unlike the attribute ids, so outside code reaches the reset method only
    /// through GetMethodIds and GetMethodName.
    /// </summary>
    private const sbyte RESET_METHOD_ID = 1;

    /// <summary>
    /// Returned by ClassId so generic code can tell this object type apart from other DlmsObject
    /// subclasses.
    /// </summary>
    public const ushort CLASS_ID = 124;

    /// <summary>
    /// Backing fields for the attributes; the properties below pass values straight through with no
    /// checks, so a value assigned directly is stored as given, including null.
    /// </summary>
    private DlmsTypeProtectionMode _ProtectionMode;
    private DlmsTypeLongUnsigned _AllowedFailedAttempts;
    private DlmsTypeDoubleLongUnsigned _InitialLockoutTime;
    private DlmsTypeUnsigned _StepnessFactor;
    private DlmsTypeDoubleLongUnsigned _MaxLockoutTime;
    private DlmsTypeOctetString _PortReference;
    private DlmsTypeProtectionStatus _ProtectionStatus;
    private DlmsTypeDoubleLongUnsigned _FailedAttempts;
    private DlmsTypeDoubleLongUnsigned _CummulativeFailedAttempts;

    public DlmsComPortProtection() {}
    public DlmsComPortProtection(DlmsTypeOctetString logicalName) : base(logicalName) {}
    public DlmsComPortProtection(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName) {}

    public DlmsTypeProtectionMode ProtectionMode
    {
      get { return _ProtectionMode; }
      set { _ProtectionMode = value; }
    }

    public DlmsTypeLongUnsigned AllowedFailedAttempts
    {
      get { return _AllowedFailedAttempts; }
      set { _AllowedFailedAttempts = value; }
    }
    
    public DlmsTypeDoubleLongUnsigned InitialLockoutTime
    {
      get { return _InitialLockoutTime; }
      set { _InitialLockoutTime = value; }
    }
    
    public DlmsTypeUnsigned StepnessFactor
    {
      get { return _StepnessFactor; }
      set { _StepnessFactor = value; }
    }

    public DlmsTypeDoubleLongUnsigned MaxLockoutTime
    {
      get { return _MaxLockoutTime; }
      set { _MaxLockoutTime = value; }
    }

    public DlmsTypeOctetString PortReference
    {
      get { return _PortReference; }
      set { _PortReference = value; }
    }

    public DlmsTypeProtectionStatus ProtectionStatus
    {
      get { return _ProtectionStatus; }
      set { _ProtectionStatus = value; }
    }

    public DlmsTypeDoubleLongUnsigned FailedAttempts
    {
      get { return _FailedAttempts; }
      set { _FailedAttempts = value; }
    }

    public DlmsTypeDoubleLongUnsigned CummulativeFailedAttempts
    {
      get { return _CummulativeFailedAttempts; }
      set { _CummulativeFailedAttempts = value; }
    }

    public override ushort ClassId { get { return CLASS_ID; } }

    public override string DisplayDescription
    {
      // Picks four attributes for the summary, in this order: protection status, protection mode,
      // failed attempts and cumulative failed attempts; the configuration attributes 3 to 7 are
      // left out.
      get { return getAttributeDescriptions(new sbyte[] { PROTECTION_STATUS_ATTR_ID, PROTECTION_MODE_ATTR_ID, FAILED_ATTEMPTS_ATTR_ID, CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID }); }
    }

    /// <summary>
    /// Only class version 0 is accepted; any other version byte returns false.
    /// </summary>
    public override bool ClassVersionSupported(byte version) { return version == 0; }

    /// <summary>
    /// Reports 10, the cumulative failed attempts id, as the highest attribute id of this class.
    /// </summary>
    public override int LastAttributeId { get { return CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID; } }

    /// <summary>
    /// Returns the lower-case wire name for ids 2 to 10 and defers any other id, such as 1, to the
    /// base class.
    /// </summary>
    public override string GetAttributeName(sbyte attributeId)
    {
      switch (attributeId)
      {
        case PROTECTION_MODE_ATTR_ID: return "protection_mode";
        case ALLOWED_FAILED_ATTEMPTS_ATTR_ID: return "allowed_failed_attempts";
        case INITIAL_LOCKOUT_TIME_ATTR_ID: return "initial_lockout_time";
        case STEPNESS_FACTOR_ATTR_ID: return "stepness_factor";
        case MAX_LOCKOUT_TIME_ATTR_ID: return "max_lockout_time";
        case PORT_REFERENCE_ATTR_ID: return "port_reference";
        case PROTECTION_STATUS_ATTR_ID: return "protection_status";
        case FAILED_ATTEMPTS_ATTR_ID: return "failed_attempts";
        case CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID: return "cummulative_failed_attempts";
        default: return base.GetAttributeName(attributeId);
      }
    }

    /// <summary>
    /// Returns the stored field for ids 2 to 10, which is null if the attribute was never set or
    /// was cleared; other ids are resolved by the base class.
    /// </summary>
    public override DlmsType GetAttributeValue(sbyte id)
    {
      switch (id)
      {
        case PROTECTION_MODE_ATTR_ID: return ProtectionMode;
        case ALLOWED_FAILED_ATTEMPTS_ATTR_ID: return AllowedFailedAttempts;
        case INITIAL_LOCKOUT_TIME_ATTR_ID: return InitialLockoutTime;
        case STEPNESS_FACTOR_ATTR_ID: return StepnessFactor;
        case MAX_LOCKOUT_TIME_ATTR_ID: return MaxLockoutTime;
        case PORT_REFERENCE_ATTR_ID: return PortReference;
        case PROTECTION_STATUS_ATTR_ID: return ProtectionStatus;
        case FAILED_ATTEMPTS_ATTR_ID: return FailedAttempts;
        case CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID: return CummulativeFailedAttempts;
        default: return base.GetAttributeValue(id);
      }
    }

    /// <summary>
    /// Stores a received value in the matching field: null clears it, an accepted type is rebuilt
    /// into a new instance of the field's type, and any other type raises DlmsException of kind
    /// InvalidDataFormat naming both the received type and the property. Because a new object is
    /// constructed, the stored field is not the instance the caller passed in.
    /// </summary>
    public override void SetAttributeValue(sbyte id, DlmsType value)
    {
      switch (id)
      {
        case PROTECTION_MODE_ATTR_ID:
          // Any DlmsTypeEnum is accepted and its Value is converted into the specialised
          // DlmsTypeProtectionMode, so a generic enum becomes the type the property exposes.
          if (value == null) ProtectionMode = null;
          else if (value is DlmsTypeEnum) ProtectionMode = new DlmsTypeProtectionMode((value as DlmsTypeEnum).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionMode)}.");
          break;
        case ALLOWED_FAILED_ATTEMPTS_ATTR_ID:
          if (value == null) AllowedFailedAttempts = null;
          else if (value is DlmsTypeLongUnsigned) AllowedFailedAttempts = new DlmsTypeLongUnsigned((value as DlmsTypeLongUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(AllowedFailedAttempts)}.");
          break;
        case INITIAL_LOCKOUT_TIME_ATTR_ID:
          if (value == null) InitialLockoutTime = null;
          else if (value is DlmsTypeDoubleLongUnsigned) InitialLockoutTime = new DlmsTypeDoubleLongUnsigned((value as DlmsTypeDoubleLongUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(InitialLockoutTime)}.");
          break;
        case STEPNESS_FACTOR_ATTR_ID:
          if (value == null) StepnessFactor = null;
          else if (value is DlmsTypeUnsigned) StepnessFactor = new DlmsTypeUnsigned((value as DlmsTypeUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(StepnessFactor)}.");
          break;
        case MAX_LOCKOUT_TIME_ATTR_ID:
          if (value == null) MaxLockoutTime = null;
          else if (value is DlmsTypeDoubleLongUnsigned) MaxLockoutTime = new DlmsTypeDoubleLongUnsigned((value as DlmsTypeDoubleLongUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(MaxLockoutTime)}.");
          break;
        case PORT_REFERENCE_ATTR_ID:
          // The port reference is rebuilt from the raw bytes of the incoming octet string, read
          // through ValueAsRawData.
          if (value == null) PortReference = null;
          else if (value is DlmsTypeOctetString) PortReference = new DlmsTypeOctetString((value as DlmsTypeOctetString).ValueAsRawData);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(PortReference)}.");
          break;
        case PROTECTION_STATUS_ATTR_ID:
          // Same enum conversion as for protection mode, here into DlmsTypeProtectionStatus.
          if (value == null) ProtectionStatus = null;
          else if (value is DlmsTypeEnum) ProtectionStatus = new DlmsTypeProtectionStatus((value as DlmsTypeEnum).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionStatus)}.");
          break;
        case FAILED_ATTEMPTS_ATTR_ID:
          if (value == null) FailedAttempts = null;
          else if (value is DlmsTypeDoubleLongUnsigned) FailedAttempts = new DlmsTypeDoubleLongUnsigned((value as DlmsTypeDoubleLongUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(FailedAttempts)}.");
          break;
        case CUMMULATIVE_FAILED_ATTEMPTS_ATTR_ID:
          if (value == null) CummulativeFailedAttempts = null;
          else if (value is DlmsTypeDoubleLongUnsigned) CummulativeFailedAttempts = new DlmsTypeDoubleLongUnsigned((value as DlmsTypeDoubleLongUnsigned).Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(CummulativeFailedAttempts)}.");
          break;
        // Ids outside 2 to 10 go to the base class, which decides how they are handled.
        default:
          base.SetAttributeValue(id, value);
          break;
      }
    }

    /// <summary>
    /// Reset is the only method id this class lists.
    /// </summary>
    public override sbyte[] GetMethodIds() { return new sbyte[] { RESET_METHOD_ID }; }
    public override string GetMethodName(sbyte methodId)
    {
      switch (methodId)
      {
        case RESET_METHOD_ID: return "reset";
        default: return base.GetMethodName(methodId);
      }
    }
  }

}
