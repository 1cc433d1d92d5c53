using System;
using System.Linq;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// Manager that connects to the PLC driver; Start must come before DataRequest, and Stop
    /// removes the callbacks.
    /// </summary>
    public interface IPlcManager : IDisposable
    {
        /// <summary>
        /// Connect to driver. Associate it with the callback functions.
        /// </summary>
        /// <param name="setup">Restart time and other params of the driver.</param> 
        /// <param name="plcInterface">Callback interface to events.</param>  
        void Start(PlcSetup setup, IPlcHeadEnd plcInterface);

        /// <summary>
        /// Disassociate callbacks, break up connection with the driver and clear manager. 
        /// </summary>
        void Stop();

        /// <summary>
        /// Low level function for sending data to meter.
        /// </summary>
        /// <param name="processID">Process identifier.</param>
        /// <param name="data">Outgoing data - without topology or 432 frame headers.</param>
        /// <param name="timeout">Driver result timeout in miliseconds for this command.</param>
        void DataRequest(byte processID, byte[] data, int timeout);

        /// <summary>
        /// Returns the meters that the manager currently knows about.
        /// </summary>
        MeterParams[] GetMeters();

        /// <summary>
        /// Returns null when no 432 address is known for the serial number.
        /// </summary>
        UInt16? Get432Address(string serialNo);

        /// <summary>
        /// Maps a 432 address back to the meter serial number.
        /// </summary>
        string GetSerialNo(ushort address432);

        /// <summary>
        /// Get number of requests without any response from the meters (whole system). 
        /// This value is incremented in DataRequest() for individual meter.
        /// Used ony for reseting the communication channel form terminal applications
        /// when communication is stuck, usually and old session has not been correctly closed.   
        /// </summary>
        /// <returns>The requests without response.</returns>
        int GetRequestsWithoutResponse();

        /// <summary>
        /// Get number of hours without any responses from the meters (whole system).
        /// This value is reseted for individual meter.
        /// Used ony for reseting the communication channel form terminal applications
        /// when communication is stuck, usually and old session has not been correctly closed.   
        /// </summary>
        /// <returns>The hours without response.</returns>
        long GetHoursWithoutDataIndication(); 

    }
}
