/*
 * Names the call-type byte of an allowed-caller entry. ValueAsString casts the stored byte to
 * CallType, and the static lookup returns a localized resource string for each of the two defined
 * values.
 */
using System;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type AllowedCallerCallType (IC 27), DSMR2.2 - auto_answer_allowed_caller.
	/// </summary>
	public class DlmsTypeAllowedCallerCallType : DlmsTypeEnum
	{
		#region enums

		public enum CallType : byte
		{
			NormalCSDCall = 0,
			WakeUpRequest = 1
		}

		#endregion

		#region Static Methods
		
		public static string GetModeDescription(CallType value)
		{
			switch (value)
			{
				case CallType.NormalCSDCall: return rsNormalCSDCall;
				case CallType.WakeUpRequest: return rsWakeUpRequest;
				// Bytes outside the enum still cast without error. For example, 5 reaches this
				// branch, and Enum.ToString returns the text 5.
				default: return value.ToString();
			}
		}

		static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAllowedCallerCallType));

		static string rsNormalCSDCall
		{
			get { return rm.GetString("NormalCSDCall"); }
		}
		static string rsWakeUpRequest
		{
			get { return rm.GetString("WakeUpRequest"); }
		}

		#endregion

		#region Constructors

		public DlmsTypeAllowedCallerCallType()
		{
		}

		public DlmsTypeAllowedCallerCallType(byte value)
			: base(value)
		{
		}

		#endregion

		#region Properties

		public override string ValueAsString
		{
			get { return GetModeDescription((CallType)this.value); }
		}

		#endregion
	}
}
