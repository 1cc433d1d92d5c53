/*
 * Connects the listener framework to a PRIME power-line manager: openListener turns ListenerParams
 * into a PlcSetup and starts a PlcManagerPrimeTi, passing this object as the head end, and from
 * then on the manager drives the class by calling the IPlcHeadEnd methods. Data indications and
 * failed data confirms become source parameters (ProcessID, Address432, MeterID) and go to the
 * base class's dispatch or error, both with the token of cancelSource, which closeListener cancels
 * before it stops and disposes the manager. ManagerFailure sets managerFailed, which makes
 * isActive report false while the manager is still held, and isNotResponding compares the
 * manager's counters with two configurable limits.
 */
using System;
using System.Collections.Specialized;
using System.Resources;
using System.Threading;
using System.Xml.Serialization;

using ByteBuffer = SelmeVia.ByteBuffer;
using CompactResourceManager = SelmeVia.CompactResourceManager;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// The head end of the PRIME network. openListener starts a PlcManagerPrimeTi with a PlcSetup
    /// built from ListenerParams; the PlcCommunicators that use it take its Manager. Every data
    /// indication is dispatched to the registered PlcCommunicator with the same ProcessID and to
    /// AdditionalDispatch; a failed data confirm ends that communicator's wait.
    /// </summary>
    public class PlcListener : Listener, IPlcHeadEnd
    {
        /// <summary>
        /// ListenerParams names, one per PlcSetup field. The values are stored by position, so the
        /// order must stay.
        /// </summary>
        public static string[] PlcListenerParamNames = {
            "DriverIp",
            "DriverMgmPort",
            "DriverDatPort",
            "TopologyPeriod",              // minutes
            "DriverRestartReq",
            "DriverPath",
            "DriverBin",
            "DriverMAC",
            "DriverDevice",
            "MaxRequestsWithoutResponse",   // 0 = not checked
            "MaxHoursWithoutDataIndication" // 0 = not checked
        };

        /// <summary>
        /// Default values for PlcListenerParamNames, index for index.
        /// </summary>
        public static string[] DefaultParamValues = {
            ConfigConstants.DEF_SOCK_ADR,
            ConfigConstants.DEF_MGM_PORT.ToString(),
            ConfigConstants.DEF_DAT_PORT.ToString(),
            ConfigConstants.DEF_TPL_PERIOD.ToString(),
            "false",
            ConfigConstants.DEF_PLC_PATH,
            ConfigConstants.DEF_PLC_BIN,
            ConfigConstants.DEF_PLC_MAC,
            ConfigConstants.DEF_PLC_DEV,
            "0",
            "0"
        };

        /// <summary>
        /// Keys of the source parameters handed to dispatch, error and the connection callbacks.
        /// </summary>
        public const string ProcessIDParam = "ProcessID";
        public const string Address432Param = "Address432";
        public const string MeterIDParam = "MeterID";

        /// <summary>
        /// Set before manager.Start so that Manager and the callbacks already see it; callbacks
        /// copy it to a local first because closeListener may set it to null meanwhile.
        /// </summary>
        private IPlcManager _Manager = null;
        /// <summary>
        /// Set by ManagerFailure and cleared by each openListener; isActive reports false while it
        /// is set.
        /// </summary>
        private bool managerFailed = false;
        /// <summary>
        /// Has a token before the first open; openListener replaces it each time, since a cancelled
        /// source stays cancelled.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        public PlcListener()
        {
        }

        protected override void dispose(bool disposing)
        {
            // Tests _Manager rather than isActive, so a manager that has reported a failure is
            // still stopped and disposed.
            if (!disposed && disposing && (_Manager != null))
                closeListener();
            base.dispose(disposing);
        }

        /// <summary>
        /// The running manager (null while the listener is not started); assign it to the
        /// PlcCommunicators that use this listener.
        /// </summary>
        [XmlIgnore]
        public IPlcManager Manager
        {
            get { return _Manager; }
        }

        #region Listener implementation

        protected override void addListenerParamsWithDefaultValues()
        {
            // Load calls this again on a filled collection, so only missing names are added.
            for (int i = 0; i < PlcListenerParamNames.Length; i++)
                if (ListenerParams[PlcListenerParamNames[i]] == null)
                    ListenerParams.Add(PlcListenerParamNames[i], DefaultParamValues[i]);
        }

        protected override void openListener()
        {
            // Every numeric and boolean value is parsed here, so a malformed or missing entry
            // throws before the manager is created and _Manager stays as it was.
            PlcSetup setup = new PlcSetup();
            setup.DriverIp = ListenerParams["DriverIp"];
            setup.DriverMgmPort = int.Parse(ListenerParams["DriverMgmPort"]);
            setup.DriverDatPort = int.Parse(ListenerParams["DriverDatPort"]);
            // byte.Parse limits TopologyPeriod to 0-255 minutes; a larger value throws
            // OverflowException.
            setup.TopologyPeriod = byte.Parse(ListenerParams["TopologyPeriod"]);
            setup.DriverRestartReq = bool.Parse(ListenerParams["DriverRestartReq"]);
            setup.DriverPath = ListenerParams["DriverPath"];
            setup.DriverBin = ListenerParams["DriverBin"];
            setup.DriverMAC = ListenerParams["DriverMAC"];
            setup.DriverDevice = ListenerParams["DriverDevice"];
            setup.MaxRequestsWithoutResponse = int.Parse(ListenerParams["MaxRequestsWithoutResponse"]);
            setup.MaxHoursWithoutDataIndication = int.Parse(ListenerParams["MaxHoursWithoutDataIndication"]);

            cancelSource = new CancellationTokenSource();
            managerFailed = false;
            PlcManagerPrimeTi manager = new PlcManagerPrimeTi();
            _Manager = manager;
            manager.Start(setup, this);
            raise(OnStartup, String.Format(rsManagerStarted, getParamsInfo()));
        }

        protected override void closeListener()
        {
            // Cancelling first lets callbacks still inside dispatch or error see the request; the
            // OperationCanceledException they may get is swallowed in those callbacks.
            cancelSource.Cancel();
            _Manager.Stop();
            _Manager.Dispose();
            _Manager = null;
            raise(OnShutdown, String.Format(rsManagerStopped, getParamsInfo()));
        }

        protected override bool isActive()
        {
            return (_Manager != null) && !managerFailed;
        }

        /// <summary>
        /// The manager's health counters against MaxRequestsWithoutResponse and
        /// MaxHoursWithoutDataIndication (each checked only when above 0).
        /// </summary>
        protected override bool isNotResponding()
        {
            IPlcManager manager = _Manager;
            if (manager == null) return false;
            // The limits are read from ListenerParams on each call. Both comparisons are strict:
            // with a limit of 5, six unanswered requests report not responding and five do not.
            int maxRequests = int.Parse(ListenerParams["MaxRequestsWithoutResponse"]);
            int maxHours = int.Parse(ListenerParams["MaxHoursWithoutDataIndication"]);
            return ((maxRequests > 0) && (manager.GetRequestsWithoutResponse() > maxRequests))
                || ((maxHours > 0) && (manager.GetHoursWithoutDataIndication() > maxHours));
        }

        protected override string getSourceParamsInfo(NameValueCollection sourceParams)
        {
            // Sources from MeterConnected and MeterDisconnected carry no ProcessID, so that place
            // in the text is left empty.
            return String.Format(rsSourceInfo, sourceParams[Address432Param], sourceParams[ProcessIDParam]);
        }

        /// <summary>
        /// A PlcCommunicator waits for the source whose ProcessID is its own.
        /// </summary>
        protected override bool isCommunicatorForSource(Communicator communicator, NameValueCollection sourceParams)
        {
            byte comPid, sourcePid;
            // A value that is missing or not a number from 0 to 255 on either side gives no match,
            // so sources without a ProcessID match no communicator.
            return (communicator is PlcCommunicator)
                && byte.TryParse(communicator.ConnectionParams[PlcCommunicator.PlcParamNames[PlcCommunicator.PlcProcessID]], out comPid)
                && byte.TryParse(sourceParams[ProcessIDParam], out sourcePid)
                && (comPid == sourcePid);
        }

        protected override string getInterfaceName()
        {
            return rsInterfaceName;
        }

        protected override string getParamsInfo()
        {
            return String.Format(rsParamsInfo, ListenerParams["DriverIp"], ListenerParams["DriverMgmPort"], ListenerParams["DriverDatPort"]);
        }

        #endregion Listener implementation

        #region IPlcHeadEnd implementation

        public void DataIndication(byte processID, byte[] data)
        {
            // data is a 4-32 frame: DSAP, LSAP, destination, source address (bytes 4 and 5), ...
            ushort address = (data.Length >= 6) ? (ushort)((data[4] << 8) | data[5]) : (ushort)0;
            IPlcManager manager = _Manager;
            // The meter ID is looked up only while a manager is running; without it no MeterID
            // parameter is added.
            NameValueCollection sourceParams = createSourceParams(processID, address, (manager != null) ? manager.GetSerialNo(address) : null);
            try
            {
                // The MeterID, when known, describes the source; otherwise the Address432 and
                // ProcessID text does. The cast copies the array into a new ByteBuffer.
                dispatch(sourceParams[MeterIDParam] ?? getSourceParamsInfo(sourceParams), (ByteBuffer)data, sourceParams, cancelSource.Token);
            }
            catch (OperationCanceledException) { /* the listener is closing */ }
        }

        public void DataConfirm(byte processID, byte DSAP, byte LSAP, UInt16 DestinationAddress, TxResult state)
        {
            // Only DataSent and DataOk count as delivered and are just logged at debug level;
            // every other result is reported as an error for the source.
            if ((state == TxResult.DataSent) || (state == TxResult.DataOk))
            {
                addDebugLogLine(String.Format(rsDataConfirmed, processID, DestinationAddress, state));
                return;
            }
            try
            {
                // No meter ID is looked up here, so the source parameters hold only ProcessID and
                // the destination address.
                error(String.Format(rsDataRequestFailed, DestinationAddress, state), createSourceParams(processID, DestinationAddress, null), cancelSource.Token);
            }
            catch (OperationCanceledException) { /* the listener is closing */ }
        }

        public void LogError(Exception e, string description)
        {
            // The manager's errors, information and debug text go to the listener's log at the
            // matching level.
            addLogErrorLine(buildExceptionMessage(description, e));
        }

        public void LogInfo(string message)
        {
            addLogMessageLine(message);
        }

        public void LogDebug(string message)
        {
            addDebugLogLine(message);
        }

        public void MeterConnected(MeterParams mip)
        {
            addLogMessageLine(String.Format(rsMeterConnected, mip.Connection.MeterID, mip.Connection.Address432));
            // The meter ID also serves as the description; these sources carry no ProcessID.
            raise(OnConnected, mip.Connection.MeterID, createSourceParams(null, mip.Connection.Address432, mip.Connection.MeterID));
        }

        public void MeterDisconnected(MeterParams mip)
        {
            addLogMessageLine(String.Format(rsMeterDisconnected, mip.Connection.MeterID, mip.Connection.Address432));
            raise(OnDisconnected, mip.Connection.MeterID, createSourceParams(null, mip.Connection.Address432, mip.Connection.MeterID));
        }

        public void DriverReset()
        {
            addLogMessageLine(rsDriverReset);
        }

        public void ManagerFailure(Exception exception)
        {
            // Set before logging, so isActive already reports false while OnFailure handlers run.
            managerFailed = true;
            addLogErrorLine(buildExceptionMessage(rsManagerFailure, exception));
            // An exception from a handler is swallowed so that it does not return to the manager
            // that reported the failure.
            if (OnFailure != null)
                try { OnFailure(exception); } catch { }
        }

        #endregion IPlcHeadEnd implementation

        #region private methods

        /// <summary>
        /// Address432 is always added, as decimal text; ProcessID and MeterID only when given, so
        /// readers get null for a missing one.
        /// </summary>
        private static NameValueCollection createSourceParams(byte? processID, ushort address432, string meterID)
        {
            NameValueCollection sourceParams = new NameValueCollection();
            if (processID.HasValue) sourceParams.Add(ProcessIDParam, processID.Value.ToString());
            sourceParams.Add(Address432Param, address432.ToString());
            if (meterID != null) sourceParams.Add(MeterIDParam, meterID);
            return sourceParams;
        }

        #endregion private methods

        #region resources
        /// <summary>
        /// Declared before the rs properties, which read it on each access.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(PlcListener));
        private static string rsInterfaceName { get { return rm.GetString("InterfaceName"); } }
        private static string rsParamsInfo { get { return rm.GetString("ParamsInfo"); } }
        private static string rsSourceInfo { get { return rm.GetString("SourceInfo"); } }
        private static string rsManagerStarted { get { return rm.GetString("ManagerStarted"); } }
        private static string rsManagerStopped { get { return rm.GetString("ManagerStopped"); } }
        private static string rsManagerFailure { get { return rm.GetString("ManagerFailure"); } }
        private static string rsDriverReset { get { return rm.GetString("DriverReset"); } }
        private static string rsDataConfirmed { get { return rm.GetString("DataConfirmed"); } }
        private static string rsDataRequestFailed { get { return rm.GetString("DataRequestFailed"); } }
        private static string rsMeterConnected { get { return rm.GetString("MeterConnected"); } }
        private static string rsMeterDisconnected { get { return rm.GetString("MeterDisconnected"); } }
        #endregion resources
    }
}
