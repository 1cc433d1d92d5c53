/*
 * Models the DLMS Association LN interface class, class 15, accepting versions 0 to 3. Ten
 * attributes, ids 2 to 11, are kept in typed properties and reached by number through
 * GetAttributeName, GetAttributeValue and SetAttributeValue; any other id is passed to the
 * DlmsObject base. SetAttributeValue is where decoded data enters: it takes either the specific
 * wrapper type or the generic array, structure or enum it is built from, and wraps the generic
 * form. Short-name addressing maps attribute ids to offsets from BaseName and back.
 * GetSecurityLevel and GetApplicationContextId read an id from whichever form the two context-name
 * attributes hold.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Reprezentuje trieda identifikacie 15, verzie 3 - Association LN.
    /// </summary>
    public class DlmsAssociationLN : DlmsObject
    {
        /// <summary>
        /// Attribute names returned by GetAttributeName; each one pairs with the *_ATTR_ID constant
        /// of the same stem below.
        /// </summary>
        public const string OBJECT_LIST_ATTR_NAME = "object_list";
        public const string ASSOCIATED_PARTNERS_ATTR_NAME = "associated_partners_id";
        public const string APPLICATION_CONTEXT_ATTR_NAME = "application_context_name";
        public const string XDLMS_CONTEXT_ATTR_NAME = "xDLMS_context_info";
        public const string AUTHENTICATION_MECHANISM_ATTR_NAME = "authentication_mechanism_name";
        public const string SECRET_ATTR_NAME = "secret";
        public const string ASSOCIATION_STATUS_ATTR_NAME = "association_status";
        public const string SECURITY_SETUP_REFERENCE_ATTR_NAME = "security_setup_reference";
        public const string USER_LIST_ATTR_NAME = "user_list";
        public const string CURRENT_USER_ATTR_NAME = "current_user";

        /// <summary>
        /// Attribute numbers 2 to 11 serve as switch labels in every attribute method.
        /// CURRENT_USER_ATTR_ID is also LastAttributeId, so a new attribute needs its own constant,
        /// a case in each switch and an updated LastAttributeId.
        /// </summary>
        public const sbyte OBJECT_LIST_ATTR_ID = 2;
        public const sbyte ASSOCIATED_PARTNERS_ATTR_ID = 3;
        public const sbyte APPLICATION_CONTEXT_ATTR_ID = 4;
        public const sbyte XDLMS_CONTEXT_ATTR_ID = 5;
        public const sbyte AUTHENTICATION_MECHANISM_ATTR_ID = 6;
        public const sbyte SECRET_ATTR_ID = 7;
        public const sbyte ASSOCIATION_STATUS_ATTR_ID = 8;
        public const sbyte SECURITY_SETUP_REFERENCE_ATTR_ID = 9;
        public const sbyte USER_LIST_ATTR_ID = 10;
        public const sbyte CURRENT_USER_ATTR_ID = 11;


        /// <summary>
        /// Identifikátor triedy
        /// </summary>
        public const ushort CLASS_ID = 15;


        /// <summary>
        /// Object list and associated partners are cleared explicitly, and the other attribute
        /// properties start at their default of null. Every attribute therefore stays unset until
        /// SetAttributeValue or a property setter fills it.
        /// </summary>
        public DlmsAssociationLN()
        {
            ObjectList = null;
            AssociatedPartnersId = null;
        }

        /// <summary>
        /// Same initial state as the parameterless constructor, with the logical name handed to the
        /// base.
        /// </summary>
        public DlmsAssociationLN(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            ObjectList = null;
            AssociatedPartnersId = null;
        }

        /// <summary>
        /// Also passes the short-name base address, which GetAttributeVariableName and
        /// GetAttributeId require to be non-null.
        /// </summary>
        public DlmsAssociationLN(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            ObjectList = null;
            AssociatedPartnersId = null;
        }

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Vráti len stručnú informáciu o tomto DLMS objekte (napr. pre ladiace účely).
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                // All three parts must be present, otherwise an empty string is returned instead
                // of a partial description. The status suffix is optional, so the result reads
                // "client -> server" or "client -> server: status".
                if (AssociatedPartnersId != null && AssociatedPartnersId.ClientSAP != null && AssociatedPartnersId.ServerSAP != null)
                {
                    string txt = AssociatedPartnersId.ClientSAP.ValueAsString + " -> " + AssociatedPartnersId.ServerSAP.ValueAsString;
                    if (AssociationStatus != null)
                        txt += ": " + AssociationStatus.ValueAsString;
                    return txt;
                }
                else
                    return "";
            }
        }

        // Atributy:
        public DlmsTypeObjectListLN ObjectList { get; set; }
        /// <summary>
        /// Read by DisplayDescription for the client and server SAPs.
        /// </summary>
        public DlmsTypeAssociatedPartners AssociatedPartnersId { get; set; }
        /// <summary>
        /// Typed as DlmsType because it can hold either an octet string or a context-name
        /// structure; GetApplicationContextId handles both forms.
        /// </summary>
        public DlmsType ApplicationContextName { get; set; }
        public DlmsTypexDlmsContextInfo XDlmsContextInfo { get; set; }
        /// <summary>
        /// Like ApplicationContextName, this can be an octet string or a context-name structure;
        /// GetSecurityLevel reads either form.
        /// </summary>
        public DlmsType AuthenticationMechanismName { get; set; }
        public DlmsTypeOctetString Secret { get; set; }
        public DlmsTypeOctetString SecuritySetupReference { get; set; }
        public DlmsTypeAssociationStatus AssociationStatus { get; set; }
        public DlmsTypeUserListEntryArray UserList { get; set; }
        public DlmsTypeUserListEntry CurrentUser { get; set; }

        /// <summary>
        /// Accepts class versions 0 through 3 and rejects every other version number.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            switch (version)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                case 2:
                    return true;
                case 3:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Highest attribute id of this class: 11, current_user.
        /// </summary>
        public override int LastAttributeId
        {
            get
            {
                return CURRENT_USER_ATTR_ID;
            }
        }

        /// <summary>
        /// Ids that match no case fall through to the base class, which resolves the attributes
        /// this class does not define.
        /// </summary>
        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case OBJECT_LIST_ATTR_ID:
                    return OBJECT_LIST_ATTR_NAME;
                case ASSOCIATED_PARTNERS_ATTR_ID:
                    return ASSOCIATED_PARTNERS_ATTR_NAME;
                case APPLICATION_CONTEXT_ATTR_ID:
                    return APPLICATION_CONTEXT_ATTR_NAME;
                case XDLMS_CONTEXT_ATTR_ID:
                    return XDLMS_CONTEXT_ATTR_NAME;
                case AUTHENTICATION_MECHANISM_ATTR_ID:
                    return AUTHENTICATION_MECHANISM_ATTR_NAME;
                case SECRET_ATTR_ID:
                    return SECRET_ATTR_NAME;
                case ASSOCIATION_STATUS_ATTR_ID:
                    return ASSOCIATION_STATUS_ATTR_NAME;
                case SECURITY_SETUP_REFERENCE_ATTR_ID:
                    return SECURITY_SETUP_REFERENCE_ATTR_NAME;
                case USER_LIST_ATTR_ID:
                    return USER_LIST_ATTR_NAME;
                case CURRENT_USER_ATTR_ID:
                    return CURRENT_USER_ATTR_NAME;
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the stored object, which is null for any attribute that was never set. Ids
        /// outside 2 to 11 are delegated to the base.
        /// </summary>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    return ObjectList;
                case ASSOCIATED_PARTNERS_ATTR_ID:
                    return AssociatedPartnersId;
                case APPLICATION_CONTEXT_ATTR_ID:
                    return ApplicationContextName;
                case XDLMS_CONTEXT_ATTR_ID:
                    return XDlmsContextInfo;
                case AUTHENTICATION_MECHANISM_ATTR_ID:
                    return AuthenticationMechanismName;
                case SECRET_ATTR_ID:
                    return Secret;
                case ASSOCIATION_STATUS_ATTR_ID:
                    return AssociationStatus;
                case SECURITY_SETUP_REFERENCE_ATTR_ID:
                    return SecuritySetupReference;
                case USER_LIST_ATTR_ID:
                    return UserList;
                case CURRENT_USER_ATTR_ID:
                    return CurrentUser;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Stores a decoded value into the matching property. For most attributes, null clears it,
        /// an instance of the specific wrapper type is stored as is, and a generic array, structure
        /// or enum is wrapped in that type. Any other type raises a DlmsException of kind
        /// InvalidDataFormat that names the received type. For example, a plain DlmsTypeArray for
        /// id 2 becomes a new DlmsTypeObjectListLN.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    if (value == null)
                        ObjectList = null;
                    else if (value is DlmsTypeObjectListLN)
                        ObjectList = (DlmsTypeObjectListLN)value;
                    else if (value is DlmsTypeArray)
                        ObjectList = new DlmsTypeObjectListLN((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "ObjectList"));
                    break;
                case ASSOCIATED_PARTNERS_ATTR_ID:
                    if (value == null)
                        AssociatedPartnersId = null;
                    else if (value is DlmsTypeAssociatedPartners)
                        AssociatedPartnersId = (DlmsTypeAssociatedPartners)value;
                    else if (value is DlmsTypeStructure)
                        AssociatedPartnersId = new DlmsTypeAssociatedPartners((DlmsTypeStructure)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "AssociatedPartnersId"));
                    break;
                case APPLICATION_CONTEXT_ATTR_ID:
                    // Two forms are accepted here. An octet string is kept untouched, while a
                    // structure ends up as a DlmsTypeContextNameStructure.
                    if (value == null)
                        ApplicationContextName = null;
                    else if (value is DlmsTypeOctetString)
                        ApplicationContextName = value;
                    else if (value is DlmsTypeContextNameStructure)
                        ApplicationContextName = (DlmsTypeContextNameStructure)value;
                    else if (value is DlmsTypeStructure)
                        ApplicationContextName = new DlmsTypeContextNameStructure((DlmsTypeStructure)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "ApplicationContextName"));
                    break;
                case XDLMS_CONTEXT_ATTR_ID:
                    if (value == null)
                        XDlmsContextInfo = null;
                    else if (value is DlmsTypexDlmsContextInfo)
                        XDlmsContextInfo = (DlmsTypexDlmsContextInfo)value;
                    else if (value is DlmsTypeStructure)
                        XDlmsContextInfo = new DlmsTypexDlmsContextInfo((DlmsTypeStructure)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "XDlmsContextInfo"));
                    break;
                case AUTHENTICATION_MECHANISM_ATTR_ID:
                    // This case has no type check. Only a structure that is not yet a context-name
                    // structure is wrapped; anything else, null included, is stored as given.
                    if (value == null)
                        AuthenticationMechanismName = null;
                    if (value is DlmsTypeStructure && !(value is DlmsTypeContextNameStructure))
                        AuthenticationMechanismName = new DlmsTypeContextNameStructure((DlmsTypeStructure)value);
                    else
                        AuthenticationMechanismName = value;
                    break;
                // Secret and security setup reference accept only octet strings, since there is no
                // generic form to wrap.
                case SECRET_ATTR_ID:
                    if (value == null)
                        Secret = null;
                    else if (value is DlmsTypeOctetString)
                        Secret = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "Secret"));
                    break;
                case SECURITY_SETUP_REFERENCE_ATTR_ID:
                    if (value == null)
                        SecuritySetupReference = null;
                    else if (value is DlmsTypeOctetString)
                        SecuritySetupReference = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "SecuritySetupReference"));
                    break;
                case ASSOCIATION_STATUS_ATTR_ID:
                    if (value == null)
                        AssociationStatus = null;
                    else if (value is DlmsTypeAssociationStatus)
                        AssociationStatus = (DlmsTypeAssociationStatus)value;
                    else if (value is DlmsTypeEnum)
                        AssociationStatus = new DlmsTypeAssociationStatus((DlmsTypeEnum)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "AssociationStatus"));
                    break;
                case USER_LIST_ATTR_ID:
                    if (value == null)
                        UserList = null;
                    else if (value is DlmsTypeUserListEntryArray)
                        UserList = (DlmsTypeUserListEntryArray)value;
                    else if (value is DlmsTypeArray)
                        UserList = new DlmsTypeUserListEntryArray((DlmsTypeArray)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "UserList"));
                    break;
                case CURRENT_USER_ATTR_ID:
                    if (value == null)
                        CurrentUser = null;
                    else if (value is DlmsTypeUserListEntry)
                        CurrentUser = (DlmsTypeUserListEntry)value;
                    else if (value is DlmsTypeStructure)
                        CurrentUser = new DlmsTypeUserListEntry((DlmsTypeStructure)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsAssociationLN.SetAttributeValue: Invalid value type ({0}) for {1}.", value.GetType().Name, "CurrentUser"));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Computes an attribute's short name as BaseName plus 8 times the attribute id, cast to
        /// UInt16. For example, BaseName 0xFA00 with association_status (8) gives 0xFA00 + 64 =
        /// 0xFA40. BaseName must be set, otherwise a DlmsException is thrown; unknown ids go to the
        /// base.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));
            switch (id)
            {
                case OBJECT_LIST_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * OBJECT_LIST_ATTR_ID)));
                case ASSOCIATED_PARTNERS_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * ASSOCIATED_PARTNERS_ATTR_ID)));
                case APPLICATION_CONTEXT_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * APPLICATION_CONTEXT_ATTR_ID)));
                case XDLMS_CONTEXT_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * XDLMS_CONTEXT_ATTR_ID)));
                case AUTHENTICATION_MECHANISM_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * AUTHENTICATION_MECHANISM_ATTR_ID)));
                case SECRET_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * SECRET_ATTR_ID)));
                case ASSOCIATION_STATUS_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * ASSOCIATION_STATUS_ATTR_ID)));
                case SECURITY_SETUP_REFERENCE_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * SECURITY_SETUP_REFERENCE_ATTR_ID)));
                case USER_LIST_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * USER_LIST_ATTR_ID)));
                case CURRENT_USER_ATTR_ID:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + (8 * CURRENT_USER_ATTR_ID)));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Inverse of GetAttributeVariableName: it subtracts BaseName from the short name and
        /// matches the offset against 8 times each attribute id. For example, short name 0xFA18
        /// with BaseName 0xFA00 gives offset 24, which is 8 × 3, so associated_partners_id (3) is
        /// returned. Offsets that match no attribute are passed to the base.
        /// </summary>
        public override sbyte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
            DlmsTypeLong ln = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));

            switch (ln.Value)
            {
                case 8 * OBJECT_LIST_ATTR_ID:
                    return OBJECT_LIST_ATTR_ID;
                case 8 * ASSOCIATED_PARTNERS_ATTR_ID:
                    return ASSOCIATED_PARTNERS_ATTR_ID;
                case 8 * APPLICATION_CONTEXT_ATTR_ID:
                    return APPLICATION_CONTEXT_ATTR_ID;
                case 8 * XDLMS_CONTEXT_ATTR_ID:
                    return XDLMS_CONTEXT_ATTR_ID;
                case 8 * AUTHENTICATION_MECHANISM_ATTR_ID:
                    return AUTHENTICATION_MECHANISM_ATTR_ID;
                case 8 * SECRET_ATTR_ID:
                    return SECRET_ATTR_ID;
                case 8 * ASSOCIATION_STATUS_ATTR_ID:
                    return ASSOCIATION_STATUS_ATTR_ID;
                case 8 * SECURITY_SETUP_REFERENCE_ATTR_ID:
                    return SECURITY_SETUP_REFERENCE_ATTR_ID;
                case 8 * USER_LIST_ATTR_ID:
                    return USER_LIST_ATTR_ID;
                case 8 * CURRENT_USER_ATTR_ID:
                    return CURRENT_USER_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        /// <summary>
        /// Builds selective-access parameters for reading object_list filtered by class. Each class
        /// id becomes a long-unsigned element of a single array. An empty input gives an empty
        /// array, and a null input throws a NullReferenceException when Length is read.
        /// </summary>
        public DlmsSelectiveAccessParams CreateObjectListClassSelector(UInt16[] classIds)
        {
            DlmsTypeLongUnsigned[] classIdField = new DlmsTypeLongUnsigned[classIds.Length];
            for (int i = 0; i < classIds.Length; i++)
                classIdField[i] = new DlmsTypeLongUnsigned(classIds[i]);

            DlmsTypeArray captureObjects = new DlmsTypeArray(classIdField);

            // Selector 1 is class_list: only objects of the listed classes are returned.
            return new DlmsSelectiveAccessParams(1, captureObjects);
        }

        /// <summary>
        /// Method numbers of this class. GetMethodIds lists them in this order, and GetMethodName
        /// maps each one to its name.
        /// </summary>
        public const sbyte METHOD_REPLY_TO_HLS_AUTHENTICATION = 1;
        public const sbyte METHOD_CHANGE_HLS_SECRET = 2;
        public const sbyte METHOD_ADD_OBJECT = 3;
        public const sbyte METHOD_REMOVE_OBJECT = 4;

        /// <summary>
        /// A new array is built on every call, so a caller that changes it does not affect later
        /// calls.
        /// </summary>
        public override sbyte[] GetMethodIds()
        {
            return new sbyte[] { METHOD_REPLY_TO_HLS_AUTHENTICATION, METHOD_CHANGE_HLS_SECRET, METHOD_ADD_OBJECT, METHOD_REMOVE_OBJECT };
        }

        public override string GetMethodName(sbyte methodId)
        {
            switch (methodId)
            {
                case METHOD_REPLY_TO_HLS_AUTHENTICATION:
                    return "reply_to_HLS_authentication";
                case METHOD_CHANGE_HLS_SECRET:
                    return "change_HLS_secret";
                case METHOD_ADD_OBJECT:
                    return "add_object";
                case METHOD_REMOVE_OBJECT:
                    return "remove_object";
                default:
                    return base.GetMethodName(methodId);
            }
        }

        /// <summary>
        /// Derives the authentication mechanism id from AuthenticationMechanismName and casts it to
        /// DlmsSecurityType. An octet string contributes its last byte. A structure is first
        /// normalised through SetAttributeValue and then supplies its ContextId. A null value, or
        /// any other type, raises a DlmsException.
        /// </summary>
        public DlmsSecurityType GetSecurityLevel()
        {
            if (AuthenticationMechanismName is DlmsTypeOctetString)
            {
                // The octet string must hold at least one byte, because the last one is read.
                ByteBuffer data = ((DlmsTypeOctetString)AuthenticationMechanismName).ValueAsRawData;
                return (DlmsSecurityType)data[data.Count - 1];
            }
            else if (AuthenticationMechanismName is DlmsTypeStructure)
            {
                // Writing the attribute back to itself normalises it in place. A plain structure
                // is replaced by a DlmsTypeContextNameStructure and an already wrapped one is
                // kept, so the as-cast below succeeds in both cases.
                SetAttributeValue(AUTHENTICATION_MECHANISM_ATTR_ID, AuthenticationMechanismName);
                DlmsTypeContextNameStructure authMech = AuthenticationMechanismName as DlmsTypeContextNameStructure;
                return (DlmsSecurityType)authMech.ContextId.Value;
            }
            else
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "Invalid type of AuthenticationMechanismName");
        }

        /// <summary>
        /// Uses the same approach as GetSecurityLevel for ApplicationContextName, but returns the
        /// raw byte instead of a DlmsSecurityType.
        /// </summary>
        public byte GetApplicationContextId()
        {
            if (ApplicationContextName is DlmsTypeOctetString)
            {
                ByteBuffer data = ((DlmsTypeOctetString)ApplicationContextName).ValueAsRawData;
                return data[data.Count - 1];
            }
            else if (ApplicationContextName is DlmsTypeStructure)
            {
                // Here too, the round trip through SetAttributeValue turns a plain structure into
                // a DlmsTypeContextNameStructure before ContextId is read.
                SetAttributeValue(APPLICATION_CONTEXT_ATTR_ID, ApplicationContextName);
                DlmsTypeContextNameStructure applicationContext = ApplicationContextName as DlmsTypeContextNameStructure;
                return applicationContext.ContextId.Value;
            }
            else
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "Invalid type of ApplicationContextName");
        }
    }
}
