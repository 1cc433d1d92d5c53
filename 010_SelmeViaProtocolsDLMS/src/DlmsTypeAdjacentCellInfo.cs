/*
 * Represents a cell identifier (long-unsigned) and a signal quality (unsigned) in slots 0 and 1 of
 * a two-element structure. The converting constructor type-checks each element of a generic
 * structure and assigns it through the typed properties. ValueAsString prints both values only
 * when both are present.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AdjacentCellInfo (IC 1), DMTF2 - adjacent_cell_info.
	/// </summary>
	public class DlmsTypeAdjacentCellInfo : DlmsTypeStructure
	{
		#region Constructors

		public DlmsTypeAdjacentCellInfo()
		{
			// The slot array's element type is DlmsTypeSimple, so only simple values can be stored
			// in these slots.
			this.values = new DlmsTypeSimple[2];
		}

		public DlmsTypeAdjacentCellInfo(DlmsTypeStructure source)
			: this()
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAdjacentCellInfo: Source is null.");
			if (source.Count != 2)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAdjacentCellInfo: Invalid count in items in Source, expecting 2.");
			if (source[0] != null && !(source[0] is DlmsTypeLongUnsigned))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeCellInfo: Invalid type of cell_ID in Source.");
			// The as cast yields null only when the element itself is null, because the check
			// above has already rejected every other type. A null slot makes ValueAsString fall
			// back to the base text.
			this.CellId = source[0] as DlmsTypeLongUnsigned;
			if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeCellInfo: Invalid type of signal_quality in Source.");
			this.SignalQuality = source[1] as DlmsTypeUnsigned;
		}
	
		#endregion

		#region Properties

		public override string ValueAsString
		{
			get
			{
				if (CellId == null || SignalQuality == null)
					return base.ValueAsString;
				return "Cell ID: " + CellId.ToString() + ", Signal Quality: " + SignalQuality.ToString();
			}
		}
		
		[XmlIgnore]
		public DlmsTypeLongUnsigned CellId
		{
			get { return (DlmsTypeLongUnsigned)this.values[0]; }
			set { this.values[0] = value; }
		}
	
		[XmlIgnore]
		public DlmsTypeUnsigned SignalQuality
		{
			get { return (DlmsTypeUnsigned)this.values[1]; }
			set { this.values[1] = value; }
		}

		#endregion
	}

}
