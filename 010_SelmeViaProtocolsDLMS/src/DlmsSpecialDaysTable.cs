/*
 * Models a DLMS special days table object (class id 11) on top of DlmsObject. It has one
 * attribute, the entries array (id 2), and declares two method ids, insert (1) and delete (2). The
 * entries attribute maps to the short name BaseName + 8, and GetAttributeId maps that short name
 * back. Any attribute id, short name or method id not matched here goes to the base class.
 */
using System.Data.Common;
using System.Text;
using System.Xml.Serialization;
using System.Resources;
using SelmeVia;

namespace SelmeVia.Protocols.DLMS {
	/// <summary>
	/// Special days table DLMS class (class id = 11) by DLMS, IS 2191-1, 2nd edition, 2001-04.
	/// </summary>
	public class DlmsSpecialDaysTable : DlmsObject {
		/// <summary>
		/// Holds attribute 2; it is null until the attribute is set.
		/// </summary>
		private DlmsTypeSpecialDayEntryArray _Entries;
		public DlmsSpecialDaysTable() : base()	{}
		public DlmsSpecialDaysTable(DlmsTypeOctetString logicalName) : 
			base(logicalName) {}
		public DlmsSpecialDaysTable(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : 
			base(baseName, logicalName) {}

		public DlmsTypeSpecialDayEntryArray Entries {
			get	{ return _Entries;	}
			set	{ _Entries	= value;	}
		}
		public const sbyte  ENTRIES_ATTR_ID = 2;
		public const sbyte  METHOD_INSERT = 1;
		public const sbyte  METHOD_DELETE = 2;

		public const ushort CLASS_ID = 11;
		public override ushort ClassId {
			get	{	return CLASS_ID;	}
		}
		/// <summary>
		/// The summary is the number of entries, or an empty string when the entries have not been
		/// set.
		/// </summary>
		public override string DisplayDescription {
			get {
				if (Entries == null) return "";
				else return "Entries: " + Entries.Count.ToString();
			}
		}
		public override bool ClassVersionSupported(byte version)	{
			if (version == 0) return true;
			else return false;
		}

		public override int LastAttributeId {
			get { return ENTRIES_ATTR_ID; }
		}
		public override string GetAttributeName(sbyte attributeId) {
			switch(attributeId) {
				case ENTRIES_ATTR_ID: return "entries";
				default: return base.GetAttributeName(attributeId);
			}
		}
		public override DlmsType GetAttributeValue(sbyte id) {
			switch(id) {
				case ENTRIES_ATTR_ID: return Entries;
				default: return base.GetAttributeValue(id);
			}
		}
		public override void SetAttributeValue(sbyte id, DlmsType value) {
			switch(id) {
				case ENTRIES_ATTR_ID: 
					// Null clears the entries and a typed array is kept as it is. A plain
					// DlmsTypeArray is wrapped in a new DlmsTypeSpecialDayEntryArray. Any other
					// type throws InvalidDataFormat.
					if (value == null) Entries = null;
					else if (value is DlmsTypeSpecialDayEntryArray) Entries = (DlmsTypeSpecialDayEntryArray)value;
					else if (value is DlmsTypeArray) Entries = new DlmsTypeSpecialDayEntryArray((DlmsTypeArray)value);
					else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, 
											 string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Entries.", GetType().Name, value.GetType().Name));
				break;
				default: base.SetAttributeValue(id, value); break;
			}
		}
		public override DlmsTypeLong GetAttributeVariableName(sbyte id) {
			// BaseName is required because the short name is derived from it.
			if (BaseName == null) throw new DlmsException(string.Format("DlmsSpecialDaysTable.GetAttributeVariableName: BaseName is null.", GetType().Name));
			switch(id) {
				// For example, a BaseName of 0x0A00 gives the entries attribute the short name
				// 0x0A08.
				case ENTRIES_ATTR_ID:	return new DlmsTypeLong((ushort)(BaseName.Value + 8));
				default: return base.GetAttributeVariableName(id);
			}
		}
		public override sbyte GetAttributeId(ushort shortName) {
			if (BaseName == null) throw new DlmsException(string.Format("DlmsSpecialDaysTable.GetAttributeId: BaseName is null.", GetType().Name));
			// The difference is cast to ushort, so a short name below BaseName wraps to a large
			// offset and falls to the base class.
			DlmsTypeLong l = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
			switch(l.Value) {
				case 8: return ENTRIES_ATTR_ID;
				default: return base.GetAttributeId(shortName);
			}
		}
		/// <summary>
		/// Lists the ids in the order insert, then delete.
		/// </summary>
		public override sbyte[] GetMethodIds() {
			return new sbyte[] { METHOD_INSERT, METHOD_DELETE };
		}
		public override string GetMethodName(sbyte methodId) {
			switch(methodId) {
				// The literals 1 and 2 equal METHOD_INSERT and METHOD_DELETE, so these names stay
				// in step with GetMethodIds.
				case 1: return "insert";
				case 2: return "delete";
				default: return base.GetMethodName(methodId);
			}
		}
		private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }
		private static ResourceManager rm = new CompactResourceManager(typeof(DlmsData));
	}
}
