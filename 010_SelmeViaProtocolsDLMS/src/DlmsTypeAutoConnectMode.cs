namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Represents a DLMS auto connect mode value, a subtype of DLMS enum.
	/// </summary>
	public class DlmsTypeAutoConnectMode : DlmsTypeEnum
	{
		/// <summary>
		/// The defined auto connect values.
		/// </summary>
		public enum Mode : byte
		{
			/// <summary>
			/// No automatic connection/disconnection.
			/// </summary>
			NoAutoConnect = 0,
			/// <summary>
			/// Automatic dialling anytime is allowed.
			/// </summary>
			AutoDiallingAllowedAnytime = 1,
			/// <summary>
			/// Automatic dialling allowed within calling windows.
			/// </summary>
			AutoDiallingAllowedWithinCallingWindow = 2,
			/// <summary>
			/// Regular automatic dialling allowed within calling windows.
			/// </summary>
			RegularAutoDiallingAllowedWithinCallingWindow = 3,
			/// <summary>
			/// SMS sending via GSM/UMTS - PLMN.
			/// </summary>
			SMSSendingViaPLMN = 4,
			/// <summary>
			/// SMS sending via PSTN.
			/// </summary>
			SMSSendingViaPSTN = 5,
			/// <summary>
			/// Sending email.
			/// </summary>
			EmailSending = 6,
			/// <summary>
			/// Reserved range 1 - first value.
			/// </summary>
			Reserved1First = 7,
			/// <summary>
			/// Reserved range 1 - last value.
			/// </summary>
			Reserved1Last = 99,
			/// <summary>
			/// Permanently connected; disconnection may be initiated by the server.
			/// </summary>
			PermanentlyConnected = 101,
			/// <summary>
			/// Permanently connected within calling windows; disconnection may be initiated by the server.
			/// </summary>
			PermanentlyConnectedWithinCallingWindow = 102,
			/// <summary>
			/// Permanently connected within calling windows or connected by connect method; out of window disconnection may be initiated by the server.
			/// </summary>
			PermanentlyConnectedWithinCallingWindowOrConnectMethod = 103,
			/// <summary>
			/// Usually disconnected until invoked by connect method.
			/// </summary>
			UsuallyDisconnectedUntilConnectMethod = 104,
			/// <summary>
			/// Reserved range 2.
			/// </summary>
			Reserved2 = 105,
			/// <summary>
			/// Manufacturer specific.
			/// </summary>
			ManufacturerSpecific = 200,
		};

		/// <summary>
		/// Describe the <see cref="Mode"/> in words.
		/// </summary>
		/// <param name="value"><see cref="Mode"/> to describe.</param>
		/// <returns><see cref="string"/> with the desciption.</returns>
		public static string GetModeDescription(Mode value)
		{
			// Named values are matched first; anything left falls through to the range checks
			// below, so a byte that maps to no named member still gets a readable description.
			switch (value)
			{
				case Mode.NoAutoConnect:
					return rsNoAutoConnect;
				case Mode.AutoDiallingAllowedAnytime:
					return rsAutoDiallingAllowedAnytime;
				case Mode.AutoDiallingAllowedWithinCallingWindow:
					return rsAutoDiallingAllowedWithinCallingWindow;
				case Mode.RegularAutoDiallingAllowedWithinCallingWindow:
					return rsRegularAutoDiallingAllowedWithinCallingWindow;
				case Mode.SMSSendingViaPLMN:
					return rsSMSSendingViaPLMN;
				case Mode.SMSSendingViaPSTN:
					return rsSMSSendingViaPSTN;
				case Mode.EmailSending:
					return rsEmailSending;
			}
			// Values 7 to 99 inclusive are reported as reserved with their number, for example 42
			// becomes "42 (" plus the reserved text plus ")".
			if (value >= Mode.Reserved1First && value <= Mode.Reserved1Last)
				return (((byte)value) + " (" + rsReserved + ")");
			// This second switch has to run after the first reserved range check, because 101 to
			// 104 lie above that range and would otherwise only reach the later checks.
			switch (value)
			{
				case Mode.PermanentlyConnected:
					return rsPermanentlyConnected;
				case Mode.PermanentlyConnectedWithinCallingWindow:
					return rsPermanentlyConnectedWithinCallingWindow;
				case Mode.PermanentlyConnectedWithinCallingWindowOrConnectMethod:
					return rsPermanentlyConnectedWithinCallingWindowOrConnectMethod;
				case Mode.UsuallyDisconnectedUntilConnectMethod:
					return rsUsuallyDisconnectedUntilConnectMethod;
			}
			// Covers 105 to 199 and also 100, which no earlier branch matches, so 100 never comes
			// out as a bare number.
			if (value >= Mode.Reserved2 && value < Mode.ManufacturerSpecific)
				return (((byte)value) + " (" + rsReserved + ")");
			// Any byte from 200 to 255 is reported as manufacturer specific.
			if (value >= Mode.ManufacturerSpecific)
				return (((byte)value) + " (" + rsManufacturerSpecific + ")");
			// Only reached for values that no earlier branch covers; given the ranges above, every
			// byte value is already handled.
			return value.ToString();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeAutoConnectMode()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		public DlmsTypeAutoConnectMode(byte value)
			: base(value)
		{
		}

		/// <inheritdoc/>
		public override string ValueAsString
		{
			get
			{
				// The stored byte is cast to Mode without a range check; values with no named
				// member are still described through the range branches.
				return GetModeDescription((Mode)value);
			}
		}

		/// <summary>
		/// The description strings are looked up on each access, so their text follows the resource
		/// set and culture of the ResourceManager.
		/// </summary>
		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAutoConnectMode));

		private static string rsNoAutoConnect
		{
			get
			{
				return rm.GetString("NoAutoConnect");
			}
		}
		private static string rsAutoDiallingAllowedAnytime
		{
			get
			{
				return rm.GetString("AutoDiallingAllowedAnytime");
			}
		}
		private static string rsAutoDiallingAllowedWithinCallingWindow
		{
			get
			{
				return rm.GetString("AutoDiallingAllowedWithinCallingWindow");
			}
		}
		private static string rsRegularAutoDiallingAllowedWithinCallingWindow
		{
			get
			{
				return rm.GetString("RegularAutoDiallingAllowedWithinCallingWindow");
			}
		}
		private static string rsSMSSendingViaPLMN
		{
			get
			{
				return rm.GetString("SMSSendingViaPLMN");
			}
		}
		private static string rsSMSSendingViaPSTN
		{
			get
			{
				return rm.GetString("SMSSendingViaPSTN");
			}
		}
		private static string rsEmailSending
		{
			get
			{
				return rm.GetString("EmailSending");
			}
		}
		private static string rsReserved
		{
			get
			{
				return rm.GetString("Reserved");
			}
		}
		private static string rsPermanentlyConnected
		{
			get
			{
				return rm.GetString("PermanentlyConnected");
			}
		}
		private static string rsPermanentlyConnectedWithinCallingWindow
		{
			get
			{
				return rm.GetString("PermanentlyConnectedWithinCallingWindow");
			}
		}
		private static string rsPermanentlyConnectedWithinCallingWindowOrConnectMethod
		{
			get
			{
				return rm.GetString("PermanentlyConnectedWithinCallingWindowOrConnectMethod");
			}
		}
		private static string rsUsuallyDisconnectedUntilConnectMethod
		{
			get
			{
				return rm.GetString("UsuallyDisconnectedUntilConnectMethod");
			}
		}
		private static string rsManufacturerSpecific
		{
			get
			{
				return rm.GetString("ManufacturerSpecific");
			}
		}
	}
}
