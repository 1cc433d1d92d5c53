namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// PLC driver setup parameters.
    /// </summary>
    public class PlcSetup
    {
        /// <summary>
        /// Settings handed to IPlcManager.Start for the driver connection and its restart.
        /// </summary>
        public byte TopologyPeriod;
        public bool DriverRestartReq;
        public string DriverIp;
        /// <summary>
        /// Data and management traffic use separate ports on the driver.
        /// </summary>
        public int DriverDatPort;
        public int DriverMgmPort;
        public string DriverPath;
        public string DriverBin;
        public string DriverMAC;
        public string DriverDevice;

		// MaxRequestsWithouResponse - each connected meter has own counter.
		public int MaxRequestsWithoutResponse;
		// MaxHoursWithoutDataIndication - each connected meter has own counter.
		public int MaxHoursWithoutDataIndication;
    }
}
