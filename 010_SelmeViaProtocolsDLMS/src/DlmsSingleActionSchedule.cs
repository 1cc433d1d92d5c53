/*
 * Models a DLMS single action schedule object (class id 22) on top of DlmsObject, with three
 * attributes: the script to run, the execution time type, and an array of execution times.
 * Attributes are reached by attribute id (2 to 4) through GetAttributeValue and SetAttributeValue.
 * They are also reached by short name, which is an offset of 8, 16 or 24 from BaseName, through
 * GetAttributeVariableName and GetAttributeId; these two map in opposite directions. Ids and short
 * names not matched here go to the base class. SetAttributeValue also takes a plain decoded
 * structure, enum or array and wraps it in the matching typed attribute class.
 */
using System;
using System.Data.Common;
using System.Text;
using System.Xml.Serialization;
using System.Resources;

namespace SelmeVia.Protocols.DLMS {
	/// <summary>
	/// Single action schedule DLMS class (class id = 22).
	/// </summary>
	public class DlmsSingleActionSchedule : DlmsObject {
		public DlmsSingleActionSchedule() {
		}
		public DlmsSingleActionSchedule(DlmsTypeOctetString logicalName)
			: base(logicalName) {
		}
		public DlmsSingleActionSchedule(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
			: base(baseName, logicalName) {
		}
		/// <summary>
		/// Backing field for attribute 2; stays null until set, and is cleared again when null is
		/// passed to SetAttributeValue.
		/// </summary>
		private DlmsTypeScript _ExecutedScript;
		public DlmsTypeScript ExecutedScript {
			get { return _ExecutedScript; }
			set { _ExecutedScript = value; }
		}

		private DlmsTypeExecutionTimeType _Type;
		public DlmsTypeExecutionTimeType Type {
			get { return _Type; }
			set { _Type = value; }
		}

		private DlmsTypeExecutionTimeDateArray _ExecutionTime;
		public DlmsTypeExecutionTimeDateArray ExecutionTime {
			get { return _ExecutionTime; }
			set { _ExecutionTime = value; }
		}

		public const ushort CLASS_ID = 22;
		public override ushort ClassId {
			get {
				return CLASS_ID;
			}
		}
		/// <summary>
		/// Only attribute 2's id is passed, so the display summary covers the executed script alone
		/// and not the type or execution times.
		/// </summary>
		public override string DisplayDescription {
			get {
				return getAttributeDescriptions(new sbyte[] {
												 EXECUTED_SCRIPT_ATTR_ID,
												});
			}
		}
		/// <summary>
		/// Only class version 0 is accepted; any other version number returns false.
		/// </summary>
		public override bool ClassVersionSupported(byte version) {
			if (version == 0) return true;
			else return false;
		}
		/// <summary>
		/// Reports 4, the highest attribute id this class handles.
		/// </summary>
		public override int LastAttributeId {
			get {
				return EXECUTION_TIME_ATTR_ID;
			}
		}
		public override string GetAttributeName(sbyte attributeId) {
			switch(attributeId) {
				case EXECUTED_SCRIPT_ATTR_ID: return "executed_script";
				case TYPE_ATTR_ID: return "type";
				case EXECUTION_TIME_ATTR_ID: return "execution_time";
				default: return base.GetAttributeName(attributeId);
			}
		}
		public override DlmsType GetAttributeValue(sbyte id) {
			switch(id) {
				case EXECUTED_SCRIPT_ATTR_ID: return ExecutedScript;
				case TYPE_ATTR_ID: return Type;
				case EXECUTION_TIME_ATTR_ID: return ExecutionTime;
				default: return base.GetAttributeValue(id);
			}
		}
		public override void SetAttributeValue(sbyte id, DlmsType value) {
			switch(id) {
				case EXECUTED_SCRIPT_ATTR_ID:
					// A null value clears the attribute and a typed value is kept as it is. A
					// plain DlmsTypeStructure is wrapped in a new DlmsTypeScript. Any other type
					// throws InvalidDataFormat, and the message names the type that was received.
					if (value == null) ExecutedScript = null;
					else if (value is DlmsTypeScript) ExecutedScript = (DlmsTypeScript)value;
					else if (value is DlmsTypeStructure) ExecutedScript = new DlmsTypeScript((DlmsTypeStructure)value);
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
											string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ExecutedScript.", GetType().Name, value.GetType().Name));
				break;
				case TYPE_ATTR_ID:
					if (value == null) Type = null;
					else if (value is DlmsTypeExecutionTimeType) Type = (DlmsTypeExecutionTimeType)value;
					else if (value is DlmsTypeEnum) Type = new DlmsTypeExecutionTimeType(((DlmsTypeEnum)value).Value);
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
											string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Type.", GetType().Name, value.GetType().Name));
				break;
				case EXECUTION_TIME_ATTR_ID:
					if (value == null) ExecutionTime = null;
					else if (value is DlmsTypeExecutionTimeDateArray) ExecutionTime = (DlmsTypeExecutionTimeDateArray)value;
					else if (value is DlmsTypeArray) ExecutionTime = new DlmsTypeExecutionTimeDateArray((DlmsTypeArray)value);
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
											string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ExecutionTime.", GetType().Name, value.GetType().Name));
				break;
				default: base.SetAttributeValue(id, value); break;
			}
		}
		public override DlmsTypeLong GetAttributeVariableName(sbyte id) {
			// Short names are BaseName plus a fixed offset, so BaseName must be set first;
			// otherwise this throws before any id is checked.
			if (BaseName == null) throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));
			switch(id) {
				// For example, a BaseName of 0x0100 gives attribute 2 the short name 0x0108. The
				// ushort cast wraps the sum if it passes 65535.
				case EXECUTED_SCRIPT_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 8));
				case TYPE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 16));
				case EXECUTION_TIME_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 24));
				default: return base.GetAttributeVariableName(id);
			}
		}
		public override sbyte GetAttributeId(ushort shortName) {
			if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
			// The offset is cast to ushort, so a short name below BaseName wraps to a large value
			// that matches no case and goes to the base class. For example, a BaseName of 0x0100
			// and a short name of 0x0110 give offset 16, which is TYPE_ATTR_ID.
			DlmsTypeLong l = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
			switch(l.Value) {
				case 8: return EXECUTED_SCRIPT_ATTR_ID;
				case 16: return TYPE_ATTR_ID;
				case 24: return EXECUTION_TIME_ATTR_ID;
				default: return base.GetAttributeId(shortName);
			}
		}
		/// <summary>
		/// These ids are the values used by every switch above; ids outside 2 to 4 go to the base
		/// class.
		/// </summary>
		public const sbyte EXECUTED_SCRIPT_ATTR_ID = 2;
		public const sbyte TYPE_ATTR_ID = 3;
		public const sbyte EXECUTION_TIME_ATTR_ID = 4;

		private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }

		private static ResourceManager rm = new SelmeVia.CompactResourceManager(typeof(DlmsData));

	}
}
