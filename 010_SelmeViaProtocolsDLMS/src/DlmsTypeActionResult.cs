/*
 * Maps a one-byte DLMS action result code to localized text. ValueAsString passes the stored enum
 * byte to the static lookup. The lookup picks a resource key for each known code and formats an
 * unknown-result message for every other value.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type ActionResult (IC 9), DLMS Green book 9.4.1.2.3.
	/// </summary>
	public class DlmsTypeActionResult : DlmsTypeEnum
	{
		#region Constructors

		public DlmsTypeActionResult()
		{
		}

		public DlmsTypeActionResult(byte value)
			: base(value)
		{
		}

		#endregion

		#region Properties

		public override string ValueAsString
		{
			get { return GetActionResultDescription(value); }
		}

		#endregion

		#region Methods
		
		public static string GetActionResultDescription(byte actionResult)
		{
			switch (actionResult)
			{
				case 0: return rsSuccess;
				case 1: return rsHardwareFault;
				case 2: return rsTemporaryFailure;
				case 3: return rsReadWriteDenied;
				case 4: return rsObjectUndefined;
				case 9: return rsObjectClassInconsistente;
				case 11: return rsObjectUnavailable;
				case 12: return rsTypeUnmatched;
				case 13: return rsScopeOfAccessViolated;
				case 14: return rsDataBlockUnavailable;
				case 15: return rsLongActionAborted;
				case 16: return rsNoLongActionInProgress;
				// 250 is the only code above 16 with its own text. Codes 17 to 249 and 251 to 255
				// fall to the default branch.
				case 250: return rsOtherReason;

				// Codes 5 to 8 and 10 are listed only to show that they take the default path. For
				// example, 7 yields the UnknownResult resource formatted with 7 as its argument.
				case 5:
				case 6:
				case 7:
				case 8:
				case 10:
				default: return String.Format(rsUnknownResult, actionResult);
			}
		}

		/// <summary>
		/// Created once when the type is initialised and shared by every lookup below. Each rs
		/// property queries it by key on every read, so no text is cached in this class.
		/// </summary>
		static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeActionResult));

		static string rsDataBlockUnavailable
		{
			get { return rm.GetString("DataBlockUnavailable"); }
		}
		static string rsHardwareFault
		{
			get { return rm.GetString("HardwareFault"); }
		}
		static string rsLongActionAborted
		{
			get { return rm.GetString("LongActionAborted"); }
		}
		static string rsNoLongActionInProgress
		{
			get { return rm.GetString("NoLongActionInProgress"); }
		}
		static string rsObjectClassInconsistente
		{
			get { return rm.GetString("ObjectClassInconsistent"); }
		}
		static string rsObjectUnavailable
		{
			get { return rm.GetString("ObjectUnavailable"); }
		}
		static string rsObjectUndefined
		{
			get { return rm.GetString("ObjectUndefined"); }
		}
		static string rsOtherReason
		{
			get { return rm.GetString("OtherReason"); }
		}
		static string rsReadWriteDenied
		{
			get { return rm.GetString("ReadWriteDenied"); }
		}
		static string rsScopeOfAccessViolated
		{
			get { return rm.GetString("ScopeOfAccessViolated"); }
		}
		static string rsSuccess
		{
			get { return rm.GetString("Success"); }
		}
		static string rsTemporaryFailure
		{
			get { return rm.GetString("TemporaryFailure"); }
		}
		static string rsTypeUnmatched
		{
			get { return rm.GetString("TypeUnmatched"); }
		}
		static string rsUnknownResult
		{
			get { return rm.GetString("UnknownResult"); }
		}

		#endregion
	}
}
