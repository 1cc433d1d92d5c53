/*
 * Wraps outgoing DLMS data in wrapper frames addressed by a client and a server wrapper port,
 * sends them through an inner communicator, and unwraps the reply. sendDataAndWait passes
 * wrapperWaitingTerminate to InnerCommunicator.WaitFor so that it can stop waiting. That method
 * skips event notification requests and hands the DLMS content of the first other frame to
 * terminateWaiting. Failed exchanges are retried up to MaxNumberOfRepeats times, and a server port
 * of 127 switches to a broadcast that waits a fixed time without reading a reply. Settings are
 * kept as strings in ConnectionParams, and each property parses its value on every read.
 */
using SelmeVia.Protocols.DLMS;
using System;
using System.Threading;
namespace SelmeVia.Communication.Dlms
{
    public class DlmsWrapperCommunicator : SecondLayerCommunicator
    {
        #region Overrides
        protected override string getName()
        {
            return String.Format(rsDlmsWrapperLayer, InnerCommunicator.Name);
        }

        protected override string getParamsInfo()
        {
            return rsDlmsWrapperInfo;
        }

        protected override string getParamsDetailedInfo()
        {
            // Starts with the inner communicator's details and appends "caption: value" pairs,
            // with ", " before each pair whenever the text is not empty.
            string result = InnerCommunicator.GetParamsDetailedInfo();
            foreach (string name in ConnectionParams.AllKeys)
            {
                if (result.Length > 0)
                    result += ", ";
                result += getParamCaption(name) + ": " + ConnectionParams[name];
            }
            return result;
        }

        protected override string getParamCaption(string name)
        {
            return rm.GetString(name);
        }


        protected override void sendData(ByteBuffer data, CancellationToken cancelToken)
        {
            ByteBuffer transportData = new ByteBuffer();
            // Empty data is passed on as an empty buffer, not as a frame with no payload.
            if (data.Count > 0)
                transportData = DlmsFrameWrapper.Wrap01(ClientWPort, ServerWPort, data);
            InnerCommunicator.Send(transportData, cancelToken);
        }

        protected override void sendDataAndWait(ByteBuffer data, CancellationToken cancelToken)
        {
            ByteBuffer received = new ByteBuffer();
            // The received ports stay 0 and received stays empty if no non-event frame is ever
            // unwrapped, so Dispatch then gets a count of 0.
            ushort sps = 0;
            ushort dps = 0;
            beginWaiting();
            // Cleared before sending so that WpduWaitingProc reports false until
            // wrapperWaitingTerminate accepts a frame from this exchange.
            _communicationDone = false;

            ByteBuffer transportData = new ByteBuffer();
            if (data.Count > 0)
            {
                transportData = DlmsFrameWrapper.Wrap01(ClientWPort, ServerWPort, data);
                ShowProgress(String.Format(rsSending, ClientWPort, ServerWPort));
            }

            if (IsBroadcast) // Broadcast
            {
                // No reply is expected here, so the result is neither parsed nor dispatched.
                InnerCommunicator.WaitForTime(transportData, BroadcastTimeout, cancelToken);
                _communicationDone = true;
            }
            else
            {
                // try to receive
                uint repeats = 0;
                // Allows 1 + MaxNumberOfRepeats attempts. With the default of 1, repeats takes the
                // values 0 and 1, and the catch blocks let the error out when repeats is 1.
                while (repeats < (1 + MaxNumberOfRepeats))
                {
                    cancelToken.ThrowIfCancellationRequested();
                    try
                    {
                        // Reconnects only on a retry, since the first attempt relies on the
                        // connection already being open.
                        if ((repeats > 0) && (!InnerCommunicator.Connected))
                            InnerCommunicator.Connect(cancelToken);

                        // A fresh copy for each attempt keeps transportData unchanged for retries.
                        // After WaitFor returns, the same buffer is parsed as the received bytes.
                        ByteBuffer buffer = new ByteBuffer(transportData);
                        InnerCommunicator.WaitFor(buffer,
                            new WaitingTerminateProc(wrapperWaitingTerminate), cancelToken);
                        int currentPosition = 0;
                        ByteBuffer wpdu;
                        // Frames are scanned from the start. Only the first frame that is not an
                        // event notification is unwrapped, and the outer break then ends the retry
                        // loop.
                        while ((wpdu = DlmsFrameWrapper.ExtractNextWpdu01(buffer, ref currentPosition)).Count > 0)
                        {
                            cancelToken.ThrowIfCancellationRequested();
                            // ignore EventNotificationRequests
                            if (DlmsFrameWrapper.IsEventNotificationRequest(wpdu))
                                continue;
                            received = DlmsFrameWrapper.UnWrap01(wpdu, out dps, out sps);
                            break;
                        }
                        break;
                    }
                    // errors allowing repeat
                    catch (DlmsException e)
                    {
                        // A DLMS parse error is retried until the last attempt, where it becomes a
                        // ComException of kind WrongReceivedData.
                        if (repeats == MaxNumberOfRepeats)
                            RaiseComException(e.Message, ComException.ComExceptionKind.WrongReceivedData, e);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (ComException e)
                    {
                        // Timeouts, an inaccessible channel and zero received bytes are retried
                        // unless this is the last attempt. They are also not retried on the first
                        // request when RepeatFirstRequest is false. Any other ComException is
                        // rethrown at once.
                        if ((e.TimedOut ||
                            (e.Kind == ComException.ComExceptionKind.ChannelIsNotAccesible)) ||
                            (e.Kind == ComException.ComExceptionKind.ReceivedZeroBytes))
                        {
                            if ((repeats == MaxNumberOfRepeats) ||
                                ((_FirstRequest) && (!RepeatFirstRequest)))
                                throw;
                        }
                        else
                            throw;
                    }
                    repeats++;
                }
                ShowProgress(String.Format(rsReceived, sps, dps));
                Dispatch(received, received.Count, cancelToken);
                DisplayReceivedBytes(cancelToken);
            }
            // Only reached when no exception escaped, so a failed first exchange leaves the flag
            // set.
            _FirstRequest = false;
        }

        protected override void openChannel(CancellationToken cancelToken)
        {
            base.openChannel(cancelToken);
        }

        protected override void closeChannel()
        {
            base.closeChannel();
        }

        protected override void fillConnectionParamsWithDefaultValues()
        {
            // The two arrays are read in parallel, and the index constants below assume this
            // order. Reordering either array changes which value each property parses.
            for (int i = 0; i < DlmsWrapperParamNames.Length; i++)
                ConnectionParams.Add(DlmsWrapperParamNames[i], DefaultParamValues[i]);
        }
        #endregion

        /// <summary>
        /// Returns false until a complete non-event frame is present. It then marks the exchange
        /// done and lets terminateWaiting decide on the extracted DLMS content.
        /// </summary>
        private bool wrapperWaitingTerminate(ByteBuffer data)
        {
            ByteBuffer transportData;
            int currentPosition = 0;
            while ((transportData = DlmsFrameWrapper.ExtractNextWpdu01(data, ref currentPosition)).Count > 0)
            {
                // ignore EventNotificationRequests
                if (DlmsFrameWrapper.IsEventNotificationRequest(transportData))
                    continue;
                _communicationDone = true;
                return terminateWaiting(DlmsFrameWrapper.ExtractDlms01(transportData));
            }
            return false;
        }

        public const int DlmsWrapperClientPort = 0;
        public const int DlmsWrapperServerPort = 1;
        public const int DlmsWrapperMaxNumberOfRepeats = 2;
        public const int DlmsWrapperRepeatFirstRequest = 3;
        public const int DlmsWrapperBroadcastTimeout = 4;

        public static string[] DlmsWrapperParamNames = { "ClientPort", "ServerPort",
            "MaxNumberOfRepeats", "RepeatFirstRequest", "BroadcastTimeout" };

        /// <summary>
        /// The default server port of 127 makes IsBroadcast true unless it is overridden.
        /// </summary>
        public static string[] DefaultParamValues = { "16", "127", "1", "false", "2000" };

        #region Communication parameters

        public bool FirstRequest
        {
            get { return _FirstRequest; }
            set { _FirstRequest = value; }
        }

        public ushort ServerWPort
        {
            // A value that is not numeric or does not fit a ushort throws when read, not when
            // stored.
            get { return UInt16.Parse(ConnectionParams[DlmsWrapperServerPort]); }
        }

        public ushort ClientWPort
        {
            get { return UInt16.Parse(ConnectionParams[DlmsWrapperClientPort]); }
        }

        public byte MaxNumberOfRepeats
        {
            get { return byte.Parse(ConnectionParams[DlmsWrapperMaxNumberOfRepeats]); }
        }

        public bool RepeatFirstRequest
        {
            get { return Boolean.Parse(ConnectionParams[DlmsWrapperRepeatFirstRequest]); }
        }

        public int BroadcastTimeout
        {
            get { return int.Parse(ConnectionParams[DlmsWrapperBroadcastTimeout]); }
        }

        public bool IsBroadcast
        {
            get
            {
                // Server wrapper port 127 alone selects the broadcast path in sendDataAndWait.
                return ServerWPort == 127;
            }
        }
        #endregion

        #region Fields
        private bool _FirstRequest;
        private bool _communicationDone;
        #endregion

        #region Constructor
        public DlmsWrapperCommunicator()
        {
            DeviceName = rsDlms;
            _FirstRequest = true;
        }
        #endregion Constructor

        /// <summary>
        /// Waits on this layer until _communicationDone is set by wrapperWaitingTerminate or by a
        /// broadcast send.
        /// </summary>
        public void WaitForWpdu(ByteBuffer data, CancellationToken cancelToken)
        {
            WaitFor(data, new WaitingTerminateProc(WpduWaitingProc), cancelToken);
        }
        public bool WpduWaitingProc(ByteBuffer data)
        {
            return _communicationDone;
        }

        #region Resource strings
        /// <summary>
        /// Parameter captions use the parameter name itself as the resource key.
        /// </summary>
        static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsWrapperCommunicator));

        static string rsDlmsWrapperLayer { get { return rm.GetString("DlmsWrapperLayer"); } }
        static string rsDlms { get { return rm.GetString("Dlms"); } }
        static string rsDlmsWrapperInfo { get { return rm.GetString("DlmsWrapperInfo"); } }

        static string rsSending { get { return rm.GetString("Sending"); } }
        static string rsReceived { get { return rm.GetString("Received"); } }

        #endregion
    }
}
