/*
 * Models a DLMS object of class 21 that keeps a thresholds array, a definition of the monitored
 * value and an optional actions array. Attribute ids 2 to 4 are mapped onto these properties for
 * reading and writing by id, and unexpected value types are rejected with a DlmsException. For
 * short-name addressing, the attributes sit at fixed offsets of 8, 16 and 24 from BaseName.
 * GetAttributeVariableName and GetAttributeId convert in both directions and need BaseName to be
 * set.
 */
using System.Resources;


namespace SelmeVia.Protocols.DLMS
{
    public class DlmsRegisterMonitor : DlmsObject
    {
        public const ushort CLASS_ID = 21;

        /// <summary>
        /// Ids used by the switches below; ACTIONS_ATTR_ID is also reported as LastAttributeId.
        /// </summary>
        public const sbyte THRESHOLDS_ATTR_ID = 2;
        public const sbyte MONITORED_VALUE_ATTR_ID = 3;
        public const sbyte ACTIONS_ATTR_ID = 4;


        private DlmsTypeArray _Thresholds;
        private DlmsTypeValueDefinition _MonitoredValue;
        /// <summary>
        /// Null both when never set and after a DlmsTypeNull is written, so null alone does not
        /// tell these cases apart.
        /// </summary>
        private DlmsTypeArray? _Actions;


        public DlmsRegisterMonitor()
        { }

        public DlmsRegisterMonitor(DlmsTypeOctetString logicalName)
            : base(logicalName)
        { }

        public DlmsRegisterMonitor(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) 
            : base(baseName, logicalName)
        { }


        public DlmsTypeArray Thresholds
        {
            get { return _Thresholds; }
            set { _Thresholds = value; }
        }

        public DlmsTypeValueDefinition MonitoredValue
        {
            get { return _MonitoredValue; }
            set { _MonitoredValue = value; }
        }

        public DlmsTypeArray? Actions
        {
            get { return _Actions; }
            set { _Actions = value; }
        }

        public override ushort ClassId { get { return CLASS_ID; } }

        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }

        public override int LastAttributeId { get { return ACTIONS_ATTR_ID; } }

        public override string? GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case (THRESHOLDS_ATTR_ID): return "thresholds";
                case (MONITORED_VALUE_ATTR_ID): return "monitored_value";
                case (ACTIONS_ATTR_ID): return "actions";
            }
            return base.GetAttributeName(attributeId);
        }


        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case (THRESHOLDS_ATTR_ID): return Thresholds;
                case (MONITORED_VALUE_ATTR_ID): return MonitoredValue;
                case (ACTIONS_ATTR_ID): return Actions;
            }
            return base.GetAttributeValue(id);
        }


        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case (THRESHOLDS_ATTR_ID):
                    // Any DlmsTypeArray is accepted; the types of its elements are not checked
                    // here.
                    if (value == null) Thresholds = null;
                    else if (value is DlmsTypeArray) Thresholds = (DlmsTypeArray)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Thresholds.", GetType().Name, value.GetType().Name));
                    break;
                case (MONITORED_VALUE_ATTR_ID):
                    // A generic DlmsTypeStructure is wrapped in a new DlmsTypeValueDefinition,
                    // while a DlmsTypeValueDefinition is kept as given.
                    if (value == null) MonitoredValue = null;
                    else if (value is DlmsTypeValueDefinition) MonitoredValue = (DlmsTypeValueDefinition)value;
                    else if (value is DlmsTypeStructure) MonitoredValue = new DlmsTypeValueDefinition((DlmsTypeStructure)value);
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for MonitoredValue.", GetType().Name, value.GetType().Name));
                    break;
                case (ACTIONS_ATTR_ID):
                    // Only this attribute treats a DlmsTypeNull value the same as null, clearing
                    // the actions.
                    if (value == null || value is DlmsTypeNull) Actions = null;
                    else if (value is DlmsTypeArray) Actions = (DlmsTypeArray)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Actions.", GetType().Name, value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }
        /// <summary>
        /// Adds a fixed offset per attribute to BaseName; for example, with BaseName 0x2000,
        /// monitored_value (id 3) gives 0x2010. The cast keeps the low 16 bits of the sum, and ids
        /// other than 2 to 4 fall back to DlmsObject.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names are derived from BaseName, so the call fails with a DlmsException when
            // it is absent.
            if (BaseName == null) throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));
            switch (id)
            {
                case (THRESHOLDS_ATTR_ID): return new DlmsTypeLong((ushort)(BaseName.Value + 8));
                case (MONITORED_VALUE_ATTR_ID): return new DlmsTypeLong((ushort)(BaseName.Value + 16));
                case (ACTIONS_ATTR_ID): return new DlmsTypeLong((ushort)(BaseName.Value + 24));
            }
            return base.GetAttributeVariableName(id);
        }
        /// <summary>
        /// Reverses GetAttributeVariableName through the distance from BaseName, cut to 16 bits.
        /// With BaseName 0x2000, short name 0x2018 gives 24 and hence actions (id 4). Any distance
        /// other than 8, 16 or 24 is resolved by DlmsObject.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
            DlmsTypeLong name = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            switch (name.Value)
            {
                case (8): return THRESHOLDS_ATTR_ID;
                case (16): return MONITORED_VALUE_ATTR_ID;
                case (24): return ACTIONS_ATTR_ID;
            }
            return base.GetAttributeId(shortName);
        }

        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

    }
}
