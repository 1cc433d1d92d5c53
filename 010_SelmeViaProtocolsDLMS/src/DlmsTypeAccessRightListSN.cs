/*
 * Turns a generic DLMS array into an array of AccessRightSN structures by converting each element
 * at construction, so the indexer's cast matches what was stored.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AccessRightListSN (IC 7), DMTF2 - access_right_list_sn.
	/// </summary>
	public class DlmsTypeAccessRightListSN : DlmsTypeArray
	{
		#region Constructors

		public DlmsTypeAccessRightListSN()
		{
		}

		public DlmsTypeAccessRightListSN(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmstypeAccessRightListSN: Source is null.");
			values = new DlmsType[source.Count];
			for (int i = 0; i < source.Count; i++)
			{
				// A null element passes this check, but the AccessRightSN constructor then throws
				// for a null source. The first bad element aborts the whole conversion.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmstypeAccessRightListSN: Invalid type of item in Source.");
				values[i] = new DlmsTypeAccessRightSN((DlmsTypeStructure)source[i]);
			}
		}

		#endregion

		#region Properties

		public DlmsTypeAccessRightSN this[int index]
		{
			get { return (DlmsTypeAccessRightSN)base.ValueAsArray[index]; }
		}

		#endregion
	}
}
