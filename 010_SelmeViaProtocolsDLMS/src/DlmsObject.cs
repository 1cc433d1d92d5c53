/*
 * Defines the abstract base for the DLMS/COSEM interface objects: it maps numeric class ids to
 * concrete types and display names, and keeps the logical name, base name, access lists and
 * proprietary attributes common to every object. Attribute access is id-driven: GetAttributeName,
 * GetAttributeValue and SetAttributeValue each check attribute 1 (logical name) first, then the
 * ProprietaryAttributes list, and otherwise fall back or throw. LastAttributeId bounds the
 * standard ids used by GetAttributeIds, DisplayDescription and the name fallback. Create turns a
 * class id into a fresh instance through GetClassType and reflection. Localized class names come
 * from one static resource manager shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    // Each XmlInclude tells XmlSerializer which subtypes may appear where a DlmsObject is
    // declared, so a serialized object keeps its concrete type on a round trip; a subtype missing
    // here cannot be serialized through a DlmsObject-typed member.
    [XmlInclude(typeof(DlmsData))]
    [XmlInclude(typeof(DlmsRegister))]
    [XmlInclude(typeof(DlmsExtendedRegister))]
    [XmlInclude(typeof(DlmsAssociationLN))]
    [XmlInclude(typeof(DlmsAssociationSN))]
    [XmlInclude(typeof(DlmsClock))]
    [XmlInclude(typeof(DlmsDisconnectControl))]
    [XmlInclude(typeof(DlmsProfileGeneric))]
    [XmlInclude(typeof(DlmsMacAddressSetup))]
    [XmlInclude(typeof(DlmsRegisterMonitor))]
    [XmlInclude(typeof(DlmsSingleActionSchedule))]
    [XmlInclude(typeof(DlmsLimiter))]
    [XmlInclude(typeof(DlmsSapAssignment))]
    [XmlInclude(typeof(DlmsUnimplementedObject))]
    [XmlInclude(typeof(DlmsImageTransfer))]
    [XmlInclude(typeof(DlmsGprsModemSetup))]
    [XmlInclude(typeof(DlmsActivityCalendar))]
    [XmlInclude(typeof(DlmsRegisterActivation))]
    [XmlInclude(typeof(DlmsSpecialDaysTable))]
    [XmlInclude(typeof(DlmsPrimePlcAppIdent))]
    [XmlInclude(typeof(DlmsDemandRegister))]
    [XmlInclude(typeof(DlmsIecHdlcSetup))]
    [XmlInclude(typeof(DlmsGsmDiagnostic))]
    [XmlInclude(typeof(DlmsSecuritySetup))]
    [XmlInclude(typeof(DlmsPrimeNbOfdmPlcPhLayerParams))]
    [XmlInclude(typeof(DlmsMBusPortSetup))]
    [XmlInclude(typeof(DlmsScriptTable))]
    [XmlInclude(typeof(DlmsAccount))]
    [XmlInclude(typeof(DlmsCredit))]
    [XmlInclude(typeof(DlmsIecLocalPortSetup))]
    [XmlInclude(typeof(DlmsIPv4Setup))]
    [XmlInclude(typeof(DlmsTcpUdpSetup))]
    [XmlInclude(typeof(DlmsPppSetup))]
    [XmlInclude(typeof(DlmsPushSetup))]
    [XmlInclude(typeof(DlmsModemConfiguration))]
    [XmlInclude(typeof(DlmsLteMonitoring))]
    [XmlInclude(typeof(DlmsAutoConnect))]
    [XmlInclude(typeof(DlmsAutoAnswer))]
    [XmlInclude(typeof(DlmsComPortProtection))]
    [XmlInclude(typeof(DlmsCosemDataProtection))]
    public abstract class DlmsObject
    {
        // Numeric COSEM interface class id that each concrete subclass reports; GetClassType maps
        // the same number back to the type.
        public abstract ushort ClassId { get; }

        #region Public API: Class methods
        // Lists the class ids that Create can instantiate; each id in this array has a matching
        // case in GetClassType, so the two must be changed together.
        public static ushort[] GetClassIds()
        {
            return new ushort[] { 1, 3, 4, 15, 12, 8, 70, 7, 43, 21, 22, 71, 17, 18, 45, 20, 6, 11, 86, 5, 23, 47, 64, 81, 76, 9, 111, 112, 19, 42, 41, 44, 40, 27, 151, 29, 124, 28, 30 };
        }

        // Maps a class id to its implementing type; DlmsUnimplementedObject is registered for
        // serialization above but has no id here, so Create never produces it.
        public static Type? GetClassType(ushort classId)
        {
            switch (classId)
            {
                case 1: return typeof(DlmsData);
                case 3: return typeof(DlmsRegister);
                case 4: return typeof(DlmsExtendedRegister);
                case 15: return typeof(DlmsAssociationLN);
                case 12: return typeof(DlmsAssociationSN);
                case 8: return typeof(DlmsClock);
                case 70: return typeof(DlmsDisconnectControl);
                case 7: return typeof(DlmsProfileGeneric);
                case 43: return typeof(DlmsMacAddressSetup);
                case 21: return typeof(DlmsRegisterMonitor);
                case 22: return typeof(DlmsSingleActionSchedule);
                case 71: return typeof(DlmsLimiter);
                case 17: return typeof(DlmsSapAssignment);
                case 18: return typeof(DlmsImageTransfer);
                case 45: return typeof(DlmsGprsModemSetup);
                case 20: return typeof(DlmsActivityCalendar);
                case 6: return typeof(DlmsRegisterActivation);
                case 11: return typeof(DlmsSpecialDaysTable);
                case 86: return typeof(DlmsPrimePlcAppIdent);
                case 5: return typeof(DlmsDemandRegister);
                case 23: return typeof(DlmsIecHdlcSetup);
                case 30: return typeof(DlmsCosemDataProtection);
                case 47: return typeof(DlmsGsmDiagnostic);
                case 64: return typeof(DlmsSecuritySetup);
                case 81: return typeof(DlmsPrimeNbOfdmPlcPhLayerParams);
                case 76: return typeof(DlmsMBusPortSetup);
                case 9: return typeof(DlmsScriptTable);
                case 111: return typeof(DlmsAccount);
                case 112: return typeof(DlmsCredit);
                case 19: return typeof(DlmsIecLocalPortSetup);
                case 42: return typeof(DlmsIPv4Setup);
                case 41: return typeof(DlmsTcpUdpSetup);
                case 44: return typeof(DlmsPppSetup);
                case 40: return typeof(DlmsPushSetup);
                case 27: return typeof(DlmsModemConfiguration);
                case 151: return typeof(DlmsLteMonitoring);
                case 29: return typeof(DlmsAutoConnect);
                case 28: return typeof(DlmsAutoAnswer);
                case 124: return typeof(DlmsComPortProtection);
            }
            // Any id without a case yields null, which Create turns into a DlmsException.
            return null;
        }

        // Covers more ids than GetClassType, because it names classes that have no implementing
        // type here; most names come from localized resources, a few are fixed English text.
        public static string GetClassName(ushort classId)
        {
            switch (classId)
            {
                case 1: return rsClassData;
                case 3: return rsClassRegister;
                case 4: return rsClassExtendedRegister;
                case 5: return rsClassDemandDegister;
                case 6: return rsClassRegisterActivation;
                case 7: return rsClassProfileGeneric;
                case 8: return rsClassClock;
                case 9: return rsClassScriptTable;
                case 10: return rsClassSchedule;
                case 11: return rsClassSpecialDaysTable;
                case 15: return rsClassDlmsAssociationLN;
                case 12: return rsClassDlmsAssociationSN;
                case 17: return rsClassSapAssignment;
                case 18: return rsClassImageTransfer;
                case 19: return rsClassIecLocalPortSetup;
                case 20: return rsClassActivityCalendar;
                case 21: return rsClassRegisterMonitor;
                case 22: return rsClassSingleActionSchedule;
                case 23: return rsClassIecHdlcSetup;
                case 24: return rsClassIecTwistedPair1Setup;
                case 25: return rsClassMBusSlaveSetup;
                case 26: return rsClassUtilityTables;
                case 27: return rsClassModemConfiguration;
                case 28: return rsClassAutoAnswer;
                case 29: return rsClassAutoConnect;
                case 30: return "COSEM Data Protection";
                case 40: return rsDlmsPushSetup;
                case 41: return rsClassTcpUdpSetup;
                case 42: return rsClassIPv4Setup;
                case 43: return rsClassMacAddressSetup;
                case 44: return rsClassPppSetup;
                case 45: return rsClassGprsModemSetup;
                case 46: return rsClassSpmtSetup;
                case 47: return rsClassGsmDiagnostic;
                case 50: return rsClassSfskPhyMacSetup;
                case 51: return rsClassSfskActiveIndicator;
                case 52: return rsClassSfskMacSyncTimeouts;
                case 53: return rsClassSfskMacCounters;
                case 55: return rsClass52IEC61334432LLCsetup;
                case 56: return rsClass55SFSKReportingSystemList;
                case 57: return rsClass56IEC88022LLCType1Setup;
                case 58: return rsClass57IEC88022LLCType2Setup;
                case 59: return rsClass58IEC88022LLCType3Setup;
                case 61: return rsClassRegisterTable;
                case 63: return rsClassStatusMapping;
                case 64: return rsClassSecuritySetup;
                case 67: return rsClassSensorManager;
                case 70: return rsClassDisconnectControl;
                case 71: return rsClassLimiter;
                case 72: return rsClassMBusClient;
                case 73: return rsClassWirelessModeQChannelSetup;
                case 74: return rsClass72MBusMasterPortSetup;
                case 76: return "M-Bus Port Setup";
                case 86: return rsClassPrimePlcAppIdent;
                case 81: return "PRIME NB OFDM PLC Physical layer counters";
                case 111: return "Account";
                case 112: return "Credit";
                case 151: return "LTE Monitoring";
                case 124: return "Communication port protection";
            }
            // Ids with no case, for example 13 or 200, get the localized "Unknown" text instead of
            // an exception.
            return rsUnknown;
        }
        #endregion // Public API: Class methods

        #region Private and Protected Fields and Properites

        // Attribute 1 of every class is the logical name; GetAttributeName, GetAttributeValue,
        // SetAttributeValue and GetAttributeVariableName all switch on this constant.
        public const sbyte LOGICAL_NAME_ATTR_ID = 1;


        // Backing fields; either name may be null, depending on which constructor or setter was
        // used, and ToString and the short-name methods check for that.
        DlmsTypeOctetString? _LogicalName;
        DlmsTypeLong? _BaseName;
        DlmsTypeAttributeAccessList? _AttributeAccess;
        DlmsTypeMethodAccessList? _MethodAccess;
        
        // Extra attributes beyond the class definition; every id-based lookup scans this list
        // after the standard ids, in insertion order, so the first entry with a given id wins.
        public List<DlmsProprietaryAttribute> ProprietaryAttributes = new List<DlmsProprietaryAttribute>();

        #endregion // Private Fields

        #region Public API: Construction

        // The parameterless constructor is the one Create invokes by reflection, and it is also
        // needed by XmlSerializer.
        public DlmsObject()
        {
            _LogicalName = null;
        }
        // Logical-name addressing; BaseName stays null, so GetAttributeVariableName and
        // GetAttributeId throw on such an object.
        public DlmsObject(DlmsTypeOctetString logicalName)
        {
            _LogicalName = logicalName;
        }
        // Short-name addressing; LogicalName stays null, so ToString falls back to the hex base
        // name.
        public DlmsObject(DlmsTypeLong baseName)
        {
            _BaseName = baseName;
        }
        public DlmsObject(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
        {
            _BaseName = baseName;
            _LogicalName = logicalName;
        }

        #endregion // Public API: Construction

        #region Public API: Attributes

        public DlmsTypeOctetString? LogicalName
        {
            get { return _LogicalName; }
            set { _LogicalName = value; }
        }
        public DlmsTypeLong? BaseName
        {
            get { return _BaseName; }
            set { _BaseName = value; }
        }
        public DlmsTypeAttributeAccessList? AttributeAccess
        {
            get { return _AttributeAccess; }
            set { _AttributeAccess = value; }
        }
        public DlmsTypeMethodAccessList? MethodAccess
        {
            get { return _MethodAccess; }
            set { _MethodAccess = value; }
        }
        // Builds a one-line summary of attributes 2 through LastAttributeId, skipping the logical
        // name; with the base LastAttributeId of 1 the id list is empty and the result is null.
        public virtual string? DisplayDescription
        {
            get
            {
                List<sbyte> attributeIndexes = new List<sbyte>();
                // Example: with LastAttributeId 3 this collects ids 2 and 3.
                for (sbyte i = 2; i <= LastAttributeId; i++) attributeIndexes.Add(i);
                return getAttributeDescriptions(attributeIndexes.ToArray());
            }
        }

        // Joins "name: value" pairs for the given ids, separated by ", ", and omits ids whose
        // value is null.
        protected string? getAttributeDescriptions(params sbyte[] indexes)
        {
            bool allDataAreEmpty = true;
            StringBuilder b = new StringBuilder();
            foreach (sbyte id in indexes)
            {
                // GetAttributeValue throws for an id that is neither standard nor proprietary, so
                // callers must pass only known ids.
                DlmsType? data = GetAttributeValue(id);
                if (data != null)
                {
                    allDataAreEmpty = false;
                    b.AppendFormat("{0}: {1}", GetAttributeName(id), data);
                    b.Append(", ");
                }
            }
            // Null, not an empty string, signals that nothing had a value, including when no ids
            // were passed.
            if (allDataAreEmpty)
                return null;
            // Example: values at ids 2 and 3 build "a: x, b: y, " and trimming the last two
            // characters leaves "a: x, b: y".
            if (b.Length > 0) // get rid of the trailing ", 
                b.Length -= 2;
            return b.ToString();
        }
        #endregion // Public API: Attributes

        #region Public API: methods

        // Base answer is false for any version.
        public virtual bool ClassVersionSupported(byte version)
        {
            return false;
        }

        // Prefers the OBIS text of the logical name, then the hex form of the base name, then the
        // default object text, which is the type name.
        public override string ToString()
        {
            if (LogicalName != null)
                return LogicalName.ValueObis;
            else if (BaseName != null)
                return BaseName.ValueAsHexString;
            else
                return base.ToString()!;
        }
        /// <summary>
        /// Return the name of attribute as defined in the COSEM DLMS blue book.
        /// </summary>
        /// <param name="attributeId">The attribute ID</param>
        /// <returns></returns>
        public virtual string GetAttributeName(sbyte attributeId)
        {
            // Lookup order matters: the standard name of attribute 1 wins over a proprietary
            // attribute with the same id.
            switch (attributeId)
            {
                case LOGICAL_NAME_ATTR_ID: return "logical name";
            }
            // search in the proprietary attributes
            foreach (DlmsProprietaryAttribute a in ProprietaryAttributes)
            {
                if (a.AttributeId == attributeId)
                    return a.AttributeName;
            }
            // Ids above the standard range must be registered as proprietary attributes, otherwise
            // this throws.
            if (attributeId > LastAttributeId)
                throw new DlmsException(string.Format("{0}.GetAttributeName: Unknown attribute id '{1}'", GetType().Name, attributeId));
            // An id inside the range without a specific name, or zero or negative, yields a
            // bracketed placeholder; for example id 5 gives "[5]".
            return "[" + attributeId + "]";
        }
        /// <summary>
        /// Return a array with all the attribute ids supported by a class.
        /// </summary>
        /// <returns></returns>
        public virtual sbyte[] GetAttributeIds()
        {
            // Standard ids run from 1 to LastAttributeId inclusive; with the base value of 1 this
            // yields just {1}.
            List<sbyte> ids = new List<sbyte>();
            for (sbyte i = 1; i <= LastAttributeId; i++)
                ids.Add(i);
            // Proprietary ids are appended in list order, after the standard ids, without
            // comparing them to the standard range.
            foreach (DlmsProprietaryAttribute p in ProprietaryAttributes)
                ids.Add(p.AttributeId);
            return ids.ToArray();
        }
        // Highest standard attribute id of the class; it bounds GetAttributeIds,
        // DisplayDescription and the range check in GetAttributeName.
        public virtual int LastAttributeId
        {
            get { return 1; }
        }

        // Returns null both for an unset logical name and for a proprietary attribute that has no
        // value yet; only an id found nowhere raises an exception.
        public virtual DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case LOGICAL_NAME_ATTR_ID: return LogicalName;
            }
            // search proprietary attributes
            foreach (DlmsProprietaryAttribute a in ProprietaryAttributes)
            {
                if (a.AttributeId == id)
                    return a.Value;
            }
            // Unlike GetAttributeName, there is no placeholder here; any id that is not attribute
            // 1 and not proprietary throws.
            throw new DlmsException(string.Format("{0}.GetAttributeValue: Unknown attribute id '{1}'", GetType().Name, id));
        }
        public virtual void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                // The cast accepts null but throws InvalidCastException if the value is some other
                // DlmsType than an octet string.
                case LOGICAL_NAME_ATTR_ID: { LogicalName = (DlmsTypeOctetString?)value; return; }
            }

            // search proprietary attributes
            foreach (DlmsProprietaryAttribute a in ProprietaryAttributes)
            {
                if (a.AttributeId == id)
                {
                    a.Value = value;
                    return;
                }
            }
            throw new DlmsException(string.Format("{0}.SetAttributeValue: Unknown attribute id '{1}'.", GetType().Name, id));
        }
        public virtual DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short-name addressing needs a base name, so calling this on a logical-name-only
            // object throws.
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsObject.GetAttributeVariableName: BaseName is null.", GetType().Name));
            switch (id)
            {
                // Attribute 1 sits at offset 0 from the base name, so its short name is a new
                // DlmsTypeLong built from the base name's value.
                case LOGICAL_NAME_ATTR_ID: return new DlmsTypeLong(BaseName.Value);
            }
            throw new DlmsException(string.Format("{0}.GetAttributeVariableName: Unknown attribute id '{1}'.", GetType().Name, id));
        }
        public virtual sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsObject.GetAttributeId: BaseName is null.", GetType().Name));
            // Inverse of GetAttributeVariableName: the offset from the base name is computed and
            // cast to ushort; example: base 0x1000 and short name 0x1000 give offset 0, which is
            // attribute 1, while any other offset throws.
            DlmsTypeLong diff = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            switch (diff.Value)
            {
                case 0: return LOGICAL_NAME_ATTR_ID;
            }
            throw new DlmsException(string.Format("{0}.GetAttributeId: Unknown Short Name '{1}'.", GetType().Name, shortName));
        }
        /// <summary>
        /// Return the attribute access as defined in the COSEM DLMS blue book.
        /// </summary>
        /// <param name="id">The attribute ID</param>
        /// <returns>Access as defined in the Green books or 'null' if this attribute is not defined in the given class or there is no rules specified.</returns>
        public DlmsTypeAttributeAccessMode? GetAttributeAccess(sbyte id)
        {
            // No access list, or no entry for the id, both give null, so callers cannot tell those
            // cases apart.
            if (AttributeAccess != null)
            {
                for (int i = 0; i < AttributeAccess.Count; i++)
                {
                    // Entries without an attribute id are skipped; the first entry whose id
                    // matches decides the access mode.
                    if (AttributeAccess[i].AttributeId != null)
                    {
                        if (AttributeAccess[i].AttributeId!.Value == id)
                            return AttributeAccess[i].AccessMode;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Add a proprietary attribute to the this class.
        /// </summary>
        /// <param name="attributeId">The attribute id.</param>
        /// <param name="attributeName">The attribute name.</param>
        public void AddProprietaryAttribute(sbyte attributeId, string? attributeName)
        {
            // check if this attribute already exist and skip it if so
            foreach (DlmsProprietaryAttribute p in ProprietaryAttributes)
                if (p.AttributeId == attributeId)
                    return;
            // A new attribute starts with a null value and must be filled through
            // SetAttributeValue; adding an id that is already present leaves the existing name and
            // value untouched.
            ProprietaryAttributes.Add(new DlmsProprietaryAttribute(attributeId, attributeName, null));
        }
        /// <summary>
        /// Get the method name associated with a given method id
        /// </summary>
        /// <param name="methodId"></param>
        /// <returns></returns>
        public virtual string GetMethodName(sbyte methodId)
        {
            // Base class declares no methods, so every method id is unknown here.
            throw new DlmsException(string.Format("{0}.GetMethodName: Unknown method ID '{1}'", GetType().Name, methodId));
        }

        /// <summary>
        /// Get a list of method ids.
        /// </summary>
        /// <returns></returns>
        public virtual sbyte[] GetMethodIds()
        {
            // Empty array, matching GetMethodName, which accepts no id at this level.
            return new sbyte[0];
        }
        #endregion // Public API: methods

        #region Static Methods / Properties

        // Creates an empty instance for a class id, for example 8 gives a DlmsClock; attributes
        // are then filled through SetAttributeValue or the properties.
        public static DlmsObject Create(ushort classId)
        {
            Type? t = GetClassType(classId);
            if (t == null)
                throw new DlmsException(string.Format("RegisterElement.CreateRegisterObject: Objectclass = {0} is unknown.", classId));
            // Only a public parameterless constructor is found, because GetConstructor with
            // Type.EmptyTypes searches public instance constructors.
            ConstructorInfo? c = t.GetConstructor(Type.EmptyTypes);
            if (c == null)
                throw new DlmsException(string.Format("RegisterElement.CreateRegisterObject: Type {0} has no parameterless construcor.", t.Name));
            // Invoke with null passes no arguments; the cast holds because every type in
            // GetClassType derives from DlmsObject.
            return (DlmsObject)c.Invoke(null);
        }
        #endregion // Static Methods / Properties

        #region Static Fields / Properties

        // One resource manager shared by all instances, keyed on this type; the rs properties
        // below read from it.
        static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsObject));
        // Each rs property looks its key up again on every read, so the current UI culture at call
        // time picks the language; the null-forgiving operator only silences the compiler and does
        // not guard against a missing key.
        public static String rsClassData { get { return rm.GetString("Data")!; } }
        public static String rsClassRegister { get { return rm.GetString("Register")!; } }
        public static String rsClassExtendedRegister { get { return rm.GetString("ExtendedRegister")!; } }
        public static String rsClassDlmsAssociationLN { get { return rm.GetString("DlmsAssociationLN")!; } }
        public static String rsClassDlmsAssociationSN { get { return rm.GetString("DlmsAssociationSN")!; } }
        public static String rsClassSapAssignment { get { return rm.GetString("SapAssignment")!; } }
        public static String rsClassProfileGeneric { get { return rm.GetString("ProfileGeneric")!; } }
        public static String rsClassClock { get { return rm.GetString("Clock")!; } }
        public static String rsClassMacAddressSetup { get { return rm.GetString("MacAddressSetup")!; } }
        public static String rsClassSingleActionSchedule { get { return rm.GetString("SingleActionSchedule")!; } }
        public static String rsClassDisconnectControl { get { return rm.GetString("DisconnectControl")!; } }
        public static String rsClassLimiter { get { return rm.GetString("Limiter")!; } }
        public static String rsClassDemandDegister { get { return rm.GetString("DemandDegister")!; } }
        public static String rsClassIecHdlcSetup { get { return rm.GetString("IecHdlcSetup")!; } }
        public static String rsClassIecLocalPortSetup { get { return rm.GetString("IecLocalPortSetup")!; } }
        public static String rsClassRegisterMonitor { get { return rm.GetString("RegisterMonitor")!; } }
        public static String rsClassActivityCalendar { get { return rm.GetString("ActivityCalendar")!; } }
        public static String rsClassSpecialDaysTable { get { return rm.GetString("SpecialDaysTable")!; } }
        public static String rsClassRegisterActivation { get { return rm.GetString("RegisterActivation")!; } }
        public static String rsClassScriptTable { get { return rm.GetString("ScriptTable")!; } }
        public static String rsClassSchedule { get { return rm.GetString("Schedule")!; } }
        public static String rsClassImageTransfer { get { return rm.GetString("ImageTransfer")!; } }
        public static String rsClassIecTwistedPair1Setup { get { return rm.GetString("IecTwistedPair1Setup")!; } }
        public static String rsClassMBusSlaveSetup { get { return rm.GetString("MBusSlaveSetup")!; } }
        public static String rsClassUtilityTables { get { return rm.GetString("UtilityTables")!; } }
        public static String rsClassModemConfiguration { get { return rm.GetString("ModemConfiguration")!; } }
        public static String rsClassAutoAnswer { get { return rm.GetString("AutoAnswer")!; } }
        public static String rsClassAutoConnect { get { return rm.GetString("AutoConnect")!; } }
        public static String rsClassTcpUdpSetup { get { return rm.GetString("TcpUdpSetup")!; } }
        public static String rsClassIPv4Setup { get { return rm.GetString("IPv4Setup")!; } }
        public static String rsClassPppSetup { get { return rm.GetString("PppSetup")!; } }
        public static String rsClassGprsModemSetup { get { return rm.GetString("GprsModemSetup")!; } }
        public static String rsClassSpmtSetup { get { return rm.GetString("SpmtSetup")!; } }
        public static string rsClassSfskPhyMacSetup { get { return rm.GetString("SfskPhyMacSetup")!; } }
        public static string rsClassSfskActiveIndicator { get { return rm.GetString("SfskActiveIndicator")!; } }
        public static string rsClassSfskMacSyncTimeouts { get { return rm.GetString("SfskMacSyncTimeouts")!; } }
        public static string rsClassSfskMacCounters { get { return rm.GetString("SfskMacCounters")!; } }
        public static string rsClass52IEC61334432LLCsetup { get { return rm.GetString("52IEC61334432LLCsetup")!; } }
        public static string rsClass55SFSKReportingSystemList { get { return rm.GetString("55SFSKReportingSystemList")!; } }
        public static string rsClass56IEC88022LLCType1Setup { get { return rm.GetString("56IEC88022LLCType1Setup")!; } }
        public static string rsClass57IEC88022LLCType2Setup { get { return rm.GetString("57IEC88022LLCType2Setup")!; } }
        public static string rsClass58IEC88022LLCType3Setup { get { return rm.GetString("58IEC88022LLCType3Setup")!; } }
        public static String rsClassRegisterTable { get { return rm.GetString("RegisterTable")!; } }
        public static String rsClassStatusMapping { get { return rm.GetString("StatusMapping")!; } }
        public static String rsClassSecuritySetup { get { return rm.GetString("SecuritySetup")!; } }
        public static String rsClassSensorManager { get { return rm.GetString("SensorManager")!; } }
        public static String rsClassMBusClient { get { return rm.GetString("MBusClient")!; } }
        public static String rsClassWirelessModeQChannelSetup { get { return rm.GetString("WirelessModeQChannelSetup")!; } }
        public static String rsClass72MBusMasterPortSetup { get { return rm.GetString("72MBusMasterPortSetup")!; } }
        public static String rsClassPrimePlcAppIdent { get { return rm.GetString("ClassPrimePlcAppIdent")!; } }
        public static String rsClassGsmDiagnostic { get { return rm.GetString("ClassGsmDiagnostic")!; } }
        public static String rsDlmsPushSetup { get { return rm.GetString("ClassDlmsPushSetup")!; } }
        // Fallback text that GetClassName returns for any class id it has no case for.
        public static String rsUnknown { get { return rm.GetString("Unknown")!; } }
        #endregion
    }
}
