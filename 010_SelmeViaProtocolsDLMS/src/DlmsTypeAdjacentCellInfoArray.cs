/*
 * Converts a generic DLMS array into an array of AdjacentCellInfo structures, one per source
 * element, and exposes them through a typed indexer.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AdjacentCellInfoArray (IC 1), DMTF2 - array of adjacent_cell_info.
	/// </summary>
	public class DlmsTypeAdjacentCellInfoArray : DlmsTypeArray
	{
		#region Constructors

		public DlmsTypeAdjacentCellInfoArray()
		{
		}

		public DlmsTypeAdjacentCellInfoArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAdjacentCellInfoArray: Source is null.");
			values = new DlmsType[source.Count];
			for (int i = 0; i < source.Count; i++)
			{
				// A null element passes this check but then reaches the AdjacentCellInfo
				// constructor, which throws for a null source. An empty source gives an empty
				// array.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAdjacentCellInfoArray: Invalid type of item in Source.");
				values[i] = new DlmsTypeAdjacentCellInfo((DlmsTypeStructure)source[i]);
			}
		}

		#endregion

		#region Properties

		public DlmsTypeAdjacentCellInfo this[int index]
		{
			get
			{
				return (DlmsTypeAdjacentCellInfo)base.ValueAsArray[index];
			}
		}

		#endregion
	}
}
