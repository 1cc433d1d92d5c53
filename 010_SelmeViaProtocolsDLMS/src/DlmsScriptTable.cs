/*
 * Models a DLMS object of class 9 whose single attribute, id 2, is the scripts array. The id-based
 * methods read and write that property, wrapping a generic DlmsTypeArray into a
 * DlmsTypeScriptsArray on write. They also map it to the short name BaseName + 8 and back. Other
 * ids are passed to DlmsObject.
 */
using System.Resources;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsScriptTable : DlmsObject
    {
        public const ushort CLASS_ID = 9;

        public const sbyte SCRIPTS_ATTR_ID = 2;


        public DlmsScriptTable()
        { }

        public DlmsScriptTable(DlmsTypeOctetString logicalName) 
            : base(logicalName)
        { }

        public DlmsScriptTable(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) 
            : base(baseName, logicalName)
        { }

        /// <summary>
        /// Starts as null despite the non-nullable type, and SetAttributeValue can reset it to
        /// null, so users must check for null as DisplayDescription does.
        /// </summary>
        public DlmsTypeScriptsArray Scripts { get; set; } = null!;

        public override ushort ClassId { get { return CLASS_ID; } }

        /// <summary>
        /// A table of five scripts displays as "Scripts: 5"; with no table set the description is
        /// null.
        /// </summary>
        public override string? DisplayDescription {  get { return Scripts == null ? null : "Scripts: " + Scripts.Count; } }

        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }


        public override int LastAttributeId { get { return SCRIPTS_ATTR_ID; } }

        public override string? GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case (SCRIPTS_ATTR_ID): return "scripts";
            }
            return base.GetAttributeName(attributeId);
        }

        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case (SCRIPTS_ATTR_ID): return Scripts;
            }
            return base.GetAttributeValue(id);
        }

        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case (SCRIPTS_ATTR_ID):
                    // Null clears the table, a generic DlmsTypeArray is wrapped in a new
                    // DlmsTypeScriptsArray, and a DlmsTypeScriptsArray is accepted too; any other
                    // type throws a DlmsException of kind InvalidDataFormat.
                    if (value == null) Scripts = null;
                    else if (value is DlmsTypeArray) Scripts = new DlmsTypeScriptsArray(value as DlmsTypeArray);
                    else if (value is DlmsTypeScriptsArray) Scripts = (DlmsTypeScriptsArray)value;
                    else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Scripts.", GetType().Name, value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }
        /// <summary>
        /// Scripts sits 8 above BaseName, so BaseName 0x1000 gives 0x1008; other ids are left to
        /// DlmsObject.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));
            switch (id)
            {
                case (SCRIPTS_ATTR_ID): return new DlmsTypeLong((ushort)(BaseName.Value + 8));
            }
            return base.GetAttributeVariableName(id);
        }
        /// <summary>
        /// Only a distance of exactly 8 from BaseName is recognised as scripts, and every other
        /// distance goes to DlmsObject. Both mappings throw a DlmsException while BaseName is null.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
            DlmsTypeLong name = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            switch (name.Value)
            {
                case (8): return SCRIPTS_ATTR_ID;
            }
            return base.GetAttributeId(shortName);
        }

        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

        private static string rsValueNotRead { get { return rm.GetString("ValueNotRead")!; } }
    }
}
