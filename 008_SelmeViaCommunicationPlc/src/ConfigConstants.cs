namespace SelmeVia.Communication.Plc
{
	//===========================================/
	//   Configuration structure
	//===========================================/
	public struct ConfigConstants
	{
		/// <summary>
		/// Minutes; also used as the default export period.
		/// </summary>
		public const byte DEF_TPL_PERIOD = 60;      // Topology read check period in minutes
		public const string DEF_SOCK_ADR = "127.0.0.1"; //UDP connection address
		public const string DEF_PLC_PATH = "/usr/local/conc/app/pdc"; //Prime driver process path
		public const string DEF_PLC_BIN = "pdc";	// name of PLC module executive file
		/// <summary>
		/// Placeholder MAC; override it through setup for a real device.
		/// </summary>
		public const string DEF_PLC_MAC = "11:22:33:44:55:66";  // Prime driver MAC address (must follow device MAC eg. 00:1D:B1:01)
		public const string DEF_PLC_DEV = "/dev/ttyO4"; //Prime driver HW device name
		public const ushort DEF_MGM_PORT = 20000; //UDP MGM port, for opening
		public const ushort DEF_DAT_PORT = 50000;   //UDP DAT port 
		/// <summary>
		/// Seconds.
		/// </summary>
		public const byte TIM_SEC_WAIT_FOR_PLC_DRIVER = 10;     // time in seconds before dlp initiates PLC driver restart
	}
}
