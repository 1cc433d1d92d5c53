using System;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// Numeric values match the driver codes, so existing members must not be renumbered;
    /// DriverError is kept only for older driver releases.
    /// </summary>
    public enum TxResult
    {
        InvlaidSize = 0x00,
        InvalidAdr = 0x01,
        DriverError = 0x02, // deprecated in release 1.6.8.2. Use only DriverDefaultError
        NodeMissing = 0x03,
        DataSent = 0x04,
        DataOk = 0x05,
        DeviceQueueFull = 0x06,
        QueBusy = 0x07,
        MutexBusy = 0x08,
        DataFail = 0x09,
        DriverDefaultError = 0x0A
    }

	/// <summary>
    /// PLC interface methods and events. To accept PLC data events.
    /// </summary>
    public interface IPlcHeadEnd
    {
        /// <summary>
        /// Pass the incoming unsolicited data to the application.
        /// </summary>
        /// <param name="processID">Process identifier.</param>
        /// <param name="data">Incoming data.</param>
        void DataIndication(byte processID, byte[] data);

        /// <summary>
        /// Pass the driver result to the application.
        /// </summary>
        /// <param name="processID">Process identifier.</param>
        /// <param name="DSAP">DSAP on the driver.</param>	   
        /// <param name="LSAP">LSAP on the driver.</param>
        /// <param name="DestinationAddress">Destination device 432 addres.</param>    
        /// <param name="state">State of the transmitted data.</param>
        void DataConfirm(byte processID, byte DSAP, byte LSAP, UInt16 DestinationAddress, TxResult state);

        /// <summary>
        /// Log an error to the application.
        /// </summary>
        /// <param name="e">The exception to be logged.</param>
        /// <param name="description">The description of exception's context.</param>
        void LogError(Exception e, string description);

        /// <summary>
        /// Log an information message to the application.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        void LogInfo(string message);

        /// <summary>
        /// Log debug message to the application.
        /// </summary>
        /// <param name="message">Information message to be logged.</param>
        void LogDebug(string message);

        /// <summary>
        /// The event for new connected station.
        /// </summary>
        /// <param name="mip">Meter parameters.</param>
        void MeterConnected(MeterParams mip);

        /// <summary>
        /// The event for lost connection to station.
        /// </summary>
        /// <param name="mip">Meter parameters.</param>
        void MeterDisconnected(MeterParams mip);

        /// <summary>
        /// Called by the manager to report that the driver was reset.
        /// </summary>
        void DriverReset();

        /// <summary>
        /// Passes information about a failure of the PLC driver and the manager to the application.
        /// </summary>
        /// <param name="exception">Detected exception.</param>
        void ManagerFailure(Exception exception);
    }
}
