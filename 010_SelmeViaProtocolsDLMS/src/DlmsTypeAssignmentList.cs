/*
 * Converts a generic DLMS array into an array of Assignment structures and returns them through a
 * typed indexer.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AssignmentList (IC 1), DMTF2 - array of assignment.
	/// </summary>
	public class DlmsTypeAssignmentList : DlmsTypeArray
	{
		#region Constructors

		public DlmsTypeAssignmentList()
		{
		}

		public DlmsTypeAssignmentList(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignmentList: Source is null.");
			values = new DlmsType[source.Count];
			for (int i = 0; i < source.Count; i++)
			{
				// Elements are validated and converted in turn. The first element that is not a
				// structure, or that fails the Assignment checks, throws, and no list is produced.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssignmentList: Invalid type of item in Source.");
				values[i] = new DlmsTypeAssignment((DlmsTypeStructure)source[i]);
			}
		}

		#endregion

		#region Properties

		public DlmsTypeAssignment this[int index]
		{
			get
			{
				return (DlmsTypeAssignment)base.ValueAsArray[index];
			}
		}

		#endregion
	}
}
