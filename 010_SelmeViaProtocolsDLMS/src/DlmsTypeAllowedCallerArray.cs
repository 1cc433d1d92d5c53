/*
 * Converts a generic DLMS array, element by element, into AutoAnswerAllowedCaller structures and
 * returns them through a typed indexer that casts the stored element.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AllowedCallerArray (IC 27), DSMR2.2 - array of auto_answer_allowed_caller.
	/// </summary>
	public class DlmsTypeAllowedCallerArray : DlmsTypeArray
	{
		#region Constructors

		public DlmsTypeAllowedCallerArray()
		{
		}

		public DlmsTypeAllowedCallerArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAllowedCallerArray: Source is null.");
			// The result has exactly as many slots as the source. Any element that is neither a
			// structure nor null aborts construction with an exception.
			values = new DlmsType[source.Count];
			for (int i = 0; i < source.Count; i++)
			{
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAllowedCallerArray: Invalid type of item in Source.");
				values[i] = new DlmsTypeAutoAnswerAllowedCaller((DlmsTypeStructure)source[i]);
			}
		}

		#endregion

		#region Properties

		public DlmsTypeAutoAnswerAllowedCaller this[int index]
		{
			get
			{
				return (DlmsTypeAutoAnswerAllowedCaller)base.ValueAsArray[index];
			}
		}

		#endregion
	}
}
