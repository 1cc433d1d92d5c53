/*
 * Models DLMS interface class 30 as five attributes, ids 2 to 6, plus three methods, mapping each
 * id to a property, a wire name and a value. SetAttributeValue type-checks each incoming value and
 * stores a newly built object, rewrapping the three arrays as DlmsTypeObjectDefinitionShortArray.
 * For short-name addressing, GetAttributeVariableName and GetAttributeId convert between attribute
 * ids and offsets from BaseName in both directions, and both throw when BaseName is null. Ids and
 * short names not handled here fall through to the DlmsObject base.
 */
using System.Resources;

namespace SelmeVia.Protocols.DLMS
{
  public class DlmsCosemDataProtection :
    DlmsObject
  {
    public const ushort CLASS_ID = 30;

    public const sbyte PROTECTION_BUFFER_ATTR_ID = 2;
    public const sbyte PROTECTION_OBJECT_LIST_ATTR_ID = 3;
    public const sbyte PROTECTION_PARAMETERS_GET_ATTR_ID = 4;
    public const sbyte PROTECTION_PARAMETERS_SET_ATTR_ID = 5;
    public const sbyte REQUIRED_PROTECTION_ATTR_ID = 6;

    /// <summary>
    /// Public method ids; GetMethodIds returns all three in this order and GetMethodName maps each
    /// to its wire name.
    /// </summary>
    public const sbyte METHOD_GET_PROTECTED_ATTRIBUTES = 1;
    public const sbyte METHOD_SET_PROTECTED_ATTRIBUTES = 2;
    public const sbyte METHOD_INVOKE_PROTECTED_METHOD = 3;

    public DlmsCosemDataProtection() { }
    public DlmsCosemDataProtection(DlmsTypeOctetString logicalName) : base(logicalName) { }
    public DlmsCosemDataProtection(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName) { }

    /// <summary>
    /// Auto-properties with no validation of their own; only SetAttributeValue checks types, so a
    /// value assigned directly is stored as given.
    /// </summary>
    public DlmsTypeOctetString ProtectionBuffer { get; set; }

    /// <summary>
    /// Declared as DlmsTypeArray, but a value arriving through SetAttributeValue is stored as a
    /// DlmsTypeObjectDefinitionShortArray.
    /// </summary>
    public DlmsTypeArray ProtectionObjectList { get; set; }
    public DlmsTypeArray ProtectionParametersGet { get; set; }
    public DlmsTypeArray ProtectionParametersSet { get; set; }

    public DlmsTypeEnum RequiredProtection { get; set; }

    public override ushort ClassId { get { return CLASS_ID; } }
    public override string DisplayDescription
    {
      // Null while the object list is unset; otherwise reports its element count, so a list of
      // three entries gives "Protected values: 3".
      get { return (ProtectionObjectList == null) ? null : "Protected values: " + ProtectionObjectList.Count; }
    }

    /// <summary>
    /// Only class version 0 is accepted.
    /// </summary>
    public override bool ClassVersionSupported(byte version) { return version == 0; }

    /// <summary>
    /// 6 is REQUIRED_PROTECTION_ATTR_ID, the highest attribute id of this class.
    /// </summary>
    public override int LastAttributeId { get { return REQUIRED_PROTECTION_ATTR_ID; } }
    public override string GetAttributeName(sbyte attributeId)
    {
      switch (attributeId)
      {
        case PROTECTION_BUFFER_ATTR_ID: return "protection_buffer";
        case PROTECTION_OBJECT_LIST_ATTR_ID: return "protection_object_list";
        case PROTECTION_PARAMETERS_GET_ATTR_ID: return "protection_parameters_get";
        case PROTECTION_PARAMETERS_SET_ATTR_ID: return "protection_parameters_set";
        case REQUIRED_PROTECTION_ATTR_ID: return "required_protection";
        default: return base.GetAttributeName(attributeId);
      }
    }

    public override DlmsType GetAttributeValue(sbyte id)
    {
      switch (id)
      {
        case PROTECTION_BUFFER_ATTR_ID: return ProtectionBuffer;
        case PROTECTION_OBJECT_LIST_ATTR_ID: return ProtectionObjectList;
        case PROTECTION_PARAMETERS_GET_ATTR_ID: return ProtectionParametersGet;
        case PROTECTION_PARAMETERS_SET_ATTR_ID: return ProtectionParametersSet;
        case REQUIRED_PROTECTION_ATTR_ID: return RequiredProtection;
        default: return base.GetAttributeValue(id);
      }
    }

    /// <summary>
    /// Null clears the attribute, a matching type is copied into a new object, and anything else
    /// throws DlmsException of kind InvalidDataFormat; the pattern variables let each branch use
    /// the typed value without a second cast.
    /// </summary>
    public override void SetAttributeValue(sbyte id, DlmsType value)
    {
      switch (id)
      {
        case PROTECTION_BUFFER_ATTR_ID:
          if (value == null) ProtectionBuffer = null;
          else if (value is DlmsTypeOctetString buffer) ProtectionBuffer = new DlmsTypeOctetString(buffer.ValueAsRawData);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionBuffer)}.");
          break;
        case PROTECTION_OBJECT_LIST_ATTR_ID:
          if (value == null) ProtectionObjectList = null;
          else if (value is DlmsTypeArray objectList) ProtectionObjectList = new DlmsTypeObjectDefinitionShortArray(objectList);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionObjectList)}.");
          break;
        case PROTECTION_PARAMETERS_GET_ATTR_ID:
          if (value == null) ProtectionParametersGet = null;
          else if (value is DlmsTypeArray parametersGet) ProtectionParametersGet = new DlmsTypeObjectDefinitionShortArray(parametersGet);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionParametersGet)}.");
          break;
        case PROTECTION_PARAMETERS_SET_ATTR_ID:
          if (value == null) ProtectionParametersSet = null;
          else if (value is DlmsTypeArray parametersSet) ProtectionParametersSet = new DlmsTypeObjectDefinitionShortArray(parametersSet);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(ProtectionParametersSet)}.");
          break;
        case REQUIRED_PROTECTION_ATTR_ID:
          if (value == null) RequiredProtection = null;
          else if (value is DlmsTypeEnum protection) RequiredProtection = new DlmsTypeEnum(protection.Value);
          else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {nameof(RequiredProtection)}.");
          break;
        default:
          base.SetAttributeValue(id, value);
          break;
      }
    }

    /// <summary>
    /// Maps an attribute id to its short name as BaseName plus (id - 1) * 8, so attribute 2 sits at
    /// offset 8 and attribute 6 at offset 40; with BaseName 0x2000, attribute 4 gives 0x2018. The
    /// sum is cast to ushort, so only its low 16 bits are kept.
    /// </summary>
    public override DlmsTypeLong GetAttributeVariableName(sbyte id) 
    {
      // Without a BaseName there is nothing to offset from, so this throws instead of returning a
      // value.
      if (BaseName == null) throw new DlmsException($"{nameof(DlmsCosemDataProtection)}.GetAttributeVariableName: BaseName is null.");

      switch (id)
      {
        case PROTECTION_BUFFER_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 8));
        case PROTECTION_OBJECT_LIST_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 16));
        case PROTECTION_PARAMETERS_GET_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 24));
        case PROTECTION_PARAMETERS_SET_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 32));
        case REQUIRED_PROTECTION_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 40));
        default: return base.GetAttributeVariableName(id);
      }
    }

    /// <summary>
    /// Inverse of GetAttributeVariableName: subtracts BaseName from the short name and matches the
    /// 16-bit difference against the offsets 8 to 40. With BaseName 0x2000, short name 0x2018 gives
    /// 24 and so attribute 4. A short name below BaseName wraps to a large difference and, like any
    /// unmatched offset, is passed to the base class.
    /// </summary>
    public override sbyte GetAttributeId(ushort shortName) 
    { 
      if (BaseName == null) throw new DlmsException($"{nameof(DlmsCosemDataProtection)}.GetAttributeId: BaseName is null.");

      DlmsTypeLong key = new DlmsTypeLong((ushort)(shortName - BaseName.Value));      
      
      switch (key.Value)
      {
        case 8: return PROTECTION_BUFFER_ATTR_ID;
        case 16: return PROTECTION_OBJECT_LIST_ATTR_ID;
        case 24: return PROTECTION_PARAMETERS_GET_ATTR_ID;
        case 32: return PROTECTION_PARAMETERS_SET_ATTR_ID;
        case 40: return REQUIRED_PROTECTION_ATTR_ID;
      }
      return base.GetAttributeId(shortName);
    }

    public override sbyte[] GetMethodIds() { return new sbyte[] { METHOD_GET_PROTECTED_ATTRIBUTES, METHOD_SET_PROTECTED_ATTRIBUTES, METHOD_INVOKE_PROTECTED_METHOD }; }
    public override string GetMethodName(sbyte methodId)
    {
      switch (methodId)
      {
        case METHOD_GET_PROTECTED_ATTRIBUTES: return "get_protected_attributes";
        case METHOD_SET_PROTECTED_ATTRIBUTES: return "set_protected_attributes";
        case METHOD_INVOKE_PROTECTED_METHOD: return "invoke_protected_method";
        default: return base.GetMethodName(methodId);
      }
    }

    private static string rsValueNotRead
    {
      get { return rm.GetString("ValueNotRead"); }
    }

    private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));
  }

}
