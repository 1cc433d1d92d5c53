using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Resources;

using ByteBuffer = SelmeVia.ByteBuffer;
using CompactResourceManager = SelmeVia.CompactResourceManager;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// PLC channel "MAC adress|ProcessID".
    /// </summary>
    public class PlcCommunicator : Communicator
    {
        /// <summary>
        /// PLC driver MAC address.
        /// </summary>
        public const int PlcDriverMAC = 0;   // Index to ConnectionParams

        /// <summary>
        /// PLC driver process ID.
        /// </summary>        
        public const int PlcProcessID = 1;   // Index to ConnectionParams

        /// <summary>
        /// PLC data manager.
        /// </summary>
        private IPlcManager _Manager;

        /// <summary>
        /// Create an instance of PLC channel.
        /// </summary>
        public PlcCommunicator()
        {
        }

        /// <summary>
        /// Dispose the instance.
        /// </summary>
        /// <param name="disposing">true - call DisposeManaged.</param>
        protected override void dispose(bool disposing)
        {
            // The manager reference is dropped only on the first dispose; the base class still
            // runs on every call.
            if (!disposed)
            {
                if (disposing)
                {
                }
                // Only the reference is cleared here; the manager itself is not disposed or
                // stopped by this channel.
                _Manager = null;
            }
            base.dispose(disposing);
        }

        /// <summary>
        /// Get or set the PLC data manager.
        /// </summary>
        public IPlcManager Manager
        {
            get
            {
                // Reading Manager while unassigned raises a communication exception instead of
                // returning null.
                if (_Manager == null)
                    base.RaiseComException("PLC Manager is not assigned.");
                return _Manager;
            }
            set
            {
                _Manager = value;
            }
        }

        /// <summary>
        /// Get the process identifier.
        /// </summary>
        public byte ProcessID
        {
            get
            {
                // The process ID must parse as a byte, so the text must hold a value from 0 to
                // 255; "256" or an empty string raises an exception.
                byte pid = 0;
                if (!byte.TryParse(ConnectionParams[PlcProcessID], out pid))
                    RaiseComException("Invalid ProcessID.");
                return pid;
            }
        }
        
        /// <summary>
        /// PLC channel parameter names.
        /// </summary>
        public static string[] PlcParamNames = { 
            "DriverMAC", // MAC address or serial number of the driver
            "ProcessID"  // ProcessID specified for the driver
        };

        /// <summary>
        /// Default values for PLC parameters.
        /// </summary>
        public static string[] DefaultParamValues = { 
            "",          // MAC address or serial number of the driver
            "0"          // ProcessID specified for the driver  
        };

        /// <summary>
        /// Captions and messages come from resources, so the wording here can differ by culture.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(PlcCommunicator));
        private static string rsPlcChannel
        { 
            get { return rm.GetString("PlcChannel"); }
        }

        private static string rsManagerNotAssigned
        {
            get { return rm.GetString("ManagerNotAssigned"); }
        }


        /// <summary>
        /// Fills in the parameter dictionary with default values.
        /// </summary>
        protected override void fillConnectionParamsWithDefaultValues()
        {
            // Names and default values are matched by index, so both arrays must keep the same
            // length and order.
            for (int i = 0; i < PlcParamNames.Length; i++)
                ConnectionParams.Add(PlcParamNames[i], DefaultParamValues[i]);
        }

        /// <summary>
        /// Open physical communication channel.
        /// </summary>
        /// <param name="cancelToken">The token used to cancel the communication.</param>
        protected override void openChannel(CancellationToken cancelToken)
        {
            // Opening does not connect anything; it only checks that a manager was assigned before
            // use.
            if(_Manager == null)
                RaiseComException(string.Format(rsManagerNotAssigned, ConnectionParams[PlcDriverMAC]));
        }
        
        /// <summary>
        /// Close communication channel.
        /// </summary>
        protected override void closeChannel()
        {
        } 

        /// <summary>
        /// Obtain PLC connection parameters set.
        /// </summary>
        /// <returns>
        /// Driver MAC address.
        /// </returns>
        protected override string getParamsInfo()
        {
            return string.Format("{0}", ConnectionParams[PlcDriverMAC]);
        }

        /// <summary>
        /// Obtain a caption for communication paramater.
        /// </summary>
        /// <param name="name">Name of the communication parameter.</param>
        /// <returns>Caption of the communication parameter.</returns>
        protected override string getParamCaption(string name)
        {
            return rm.GetString(name);
        }

        /// <summary>
        /// Send outgoing data asynchronously.
        /// </summary>
        /// <param name="data">Data to be sent.</param>
        /// <param name="cancelToken">The token used to cancel the communication.</param>
        protected override void sendData(ByteBuffer data, CancellationToken cancelToken)
        {
            // The driver gets the longer of the two receive timeouts, e.g. 5000 and 2000 ms give
            // 5000 ms.
            int timeout = Math.Max(StartReceiveTimeout, NextReceiveTimeout);
            Manager.DataRequest(ProcessID, (byte[])data, timeout);
        }

        /// <summary>
        /// Send outgoing data and wait for incomming response.
        /// </summary>
        /// <param name="data">Data to be sent.</param>
        /// <param name="cancelToken">The token used to cancel the communication.</param>
        protected override void sendDataAndWait(ByteBuffer data, CancellationToken cancelToken)
        {
            // Waiting begins before the send, so a response that arrives at once is not missed.
            beginWaiting();
            sendData(data, cancelToken);
            waitingLoop(cancelToken);
        }

        /// <summary>
        /// Get a name of the channel.
        /// </summary>
        /// <returns>Channel name "PLC".</returns>
        protected override string getName()
        {
            return rsPlcChannel; 
        }
    }
}
