/*
 * Maintains the TCP data channel to the PLC driver. It connects, binds service access points 1, 2,
 * 3 and 16, then repeatedly polls the socket and turns incoming data indications and data confirms
 * into calls on the head-end interface and the manager. Outgoing messages are built in TxBuf as
 * TLV fields after a 4-byte header that MsgManager.BuildHdr fills in last, and replies are read
 * into RxBuf and parsed with MsgManager.GetTlv from offset 4. ThreadRun drives a small state
 * machine: TH_INIT connects and binds through Start, Init and BindAttempt, TH_RUN calls Loop until
 * stopped, and leaving it closes the socket. When polling or sending finds the socket unusable,
 * InitThread replaces the socket and puts the state back to TH_INIT so the thread reconnects,
 * while DataRequest tags each send with a transaction ID that DataConfirm later maps back to the
 * caller's PID.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// Groups a PIB number with a remote flag, a length, a MAC and value bytes.
    /// </summary>
    public struct PibCallback
    {
        public ushort PIB;
        public byte Remote;
        public byte Len;
        public ulong Mac;
        public byte[] Value;

        /// <summary>
        /// Converting any string yields a PibCallback with a zeroed 16-byte Value and Mac 0; the
        /// string's content is not read, and PIB, Remote and Len keep their default of 0.
        /// </summary>
        public static implicit operator PibCallback(string ahoj)
        {
            PibCallback pib = new PibCallback();

            pib.Value = new byte[16];

            pib.Mac = 0;

            return pib;
        }

    }

    public class DatInterface
    {
        /// <summary>
        /// TLV tags used in driver messages; every request and reply body is one outer TLV with tag
        /// 640 that nests the field TLVs below, each located by its tag.
        /// </summary>
        private const ushort DSL_TLV_TAG_CL_432_DLP = 640;
        private const ushort DLP_DATA_DSAP_TAG = 512;
        private const ushort DLP_DATA_LSAP_TAG = 513;
        private const ushort DLP_BIND_SAP_REQUESTED_SAP_TAG = 514;
        private const ushort DLP_BIND_SAP_CONFIRMED_SAP_TAG = 514;
        private const ushort DLP_DATA_DADDR4_32B_TAG = 528;
        private const ushort DLP_DATA_SADDR4_32B_TAG = 529;
        private const ushort DLP_DATA_DATA_TAG = 544;
        private const ushort DLP_DATA_DATACONF_TAG = 576;
        private const ushort DLP_DATA_TRANSACTION_ID_TAG = 624;

        /// <summary>
        /// Message type codes carried in the 4-byte header: 17 and 18 arrive from the driver and
        /// are dispatched by DataProcess, 32 is sent by ProcessBindRequest and 33 is the reply it
        /// expects.
        /// </summary>
        private const byte DLP_DATA_CONF = 17;
        private const byte DLP_DATA_IND = 18;
        private const byte DLP_BIND_SAP_REQ = 32;
        private const byte DLP_BIND_SAP_CONF = 33;

        /// <summary>
        /// Set by RequestStop to leave the TH_RUN loop; cleared again by InitThread and Init.
        /// </summary>
        bool StopThread;
        /// <summary>
        /// Drives ThreadRun: TH_INIT connects and binds, TH_RUN polls, and TH_END stops the outer
        /// loop.
        /// </summary>
        ThreadState ThreadStatus;

        public Exception CrashReport { get; private set; }

        PlcSetup setup;

        /// <summary>
        /// Created by SetTimer; its handler only logs.
        /// </summary>
        System.Timers.Timer DatTim;
        /// <summary>
        /// Replaced with a new unconnected socket by each InitThread call; Init connects it.
        /// </summary>
        public Socket Sck;

        private IPlcHeadEnd MecaInterface;
        /// <summary>
        /// Supplies the data-request queue, its mutex and the PID lookups used when confirms and
        /// indications arrive.
        /// </summary>
        private PlcManagerPrimeTi parent;
        /// <summary>
        /// The constructor leaves this at 50 for the first start, while each later InitThread call
        /// sets 50000, so a reconnect waits 50 s before trying again.
        /// </summary>
        private int ThreadInitSleep = 0; //wait for this many miliseconds, before starting to init thread, which builds TCP connection

        /// <summary>
        /// Every outgoing message is built in TxBuf and every reply is read into RxBuf, so each one
        /// is overwritten by the next message built or received.
        /// </summary>
        public byte[] TxBuf = new byte[1024];
        public byte[] RxBuf = new byte[1024];

        /// <summary>
        /// Creates the socket and TH_INIT state through InitThread, then lowers the first start
        /// delay to 50 ms; no connection is made until ThreadRun runs.
        /// </summary>
        public DatInterface(IPlcHeadEnd Interface, PlcManagerPrimeTi parent, PlcSetup Setup)
        {
            MecaInterface = Interface;
            setup = Setup;
            this.parent = parent;
            InitThread();
            ThreadInitSleep = 50;
        }

        /// <summary>
        /// Resets the connection so ThreadRun reconnects: a fresh TCP socket, StopThread false and
        /// status TH_INIT. The next TH_INIT pass waits 50000 ms before calling Start.
        /// </summary>
        private void InitThread()
        {
            Sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            StopThread = false;
            ThreadStatus = ThreadState.TH_INIT;

            ThreadInitSleep = 50000;
        }

        private void DatTimerEvent(Object source, ElapsedEventArgs e)
        {
            MecaInterface.LogDebug(String.Format("Dat timer event {0:HH:mm:ss.fff}", e.SignalTime));
        }

        /// <summary>
        /// Starts an auto-resetting timer of 1000 * 60 * 60 = 3,600,000 ms, one hour. Returns 1 on
        /// success and 0 if setup throws, which Init turns into DLP_INIT_ERROR.
        /// </summary>
        private sbyte SetTimer()
        {
            try
            {
                DatTim = new System.Timers.Timer(1000 * 60 * 60);
                DatTim.Elapsed += DatTimerEvent;
                DatTim.AutoReset = true;
                DatTim.Enabled = true;

                MecaInterface.LogDebug(String.Format("Data timer set to {0} miliseconds", 1000 * 60));
                return 1;
            }
            catch (Exception ex)
            {
                MecaInterface.LogError(ex, "Data timer setup exception");
                return 0;
            }
        }



        /// <summary>
        /// Only raises the flag; the TH_RUN loop checks it between Loop calls, so the stop takes
        /// effect after the current poll, and the thread then moves to TH_END.
        /// </summary>
        public void RequestStop()
        {
            StopThread = true;
        }

        /// <summary>
        /// Sends one bind request for SAP and waits for its confirmation. The message is the 4-byte
        /// header, an outer TLV of length 10 and a requested-SAP TLV of length 6 holding the SAP as
        /// a 16-bit value, 14 bytes in all, so the header length is 10. Returns DLP_OK only when a
        /// bind confirm arrives whose SAP equals the one requested; send errors, no reply or a
        /// different SAP give DLP_COM_ERROR, and any other reply gives DLP_UNKNOWN_ERROR.
        /// </summary>
        public DlpReturnCode ProcessBindRequest(byte SAP)
        {
            ushort index = 0;
            int len;
            ProcessedHeader hdr = new ProcessedHeader();

            // Bytes 0 to 3 are left for the message header, which BuildHdr fills once the body
            // length is known.
            index = 4;
            index += MsgManager.BuildTlvHdr(index, DSL_TLV_TAG_CL_432_DLP, 10, TxBuf);

            index += MsgManager.BuildTlvHdr(index, DLP_BIND_SAP_REQUESTED_SAP_TAG, 6, TxBuf);
            index += MsgManager.Htons(index, SAP, TxBuf);

            // The header length excludes its own 4 bytes.
            MsgManager.BuildHdr(DLP_BIND_SAP_REQ, (ushort)(index - 4), TxBuf);

            len = MsgManager.Send(0, index, TxBuf, Sck);

            if (len <= 0)
            {
                MecaInterface.LogDebug("MGM-DAT  bind SAP request send error");
                return DlpReturnCode.DLP_COM_ERROR;
            }
            else
                if (len == index)
            {
                // Only a complete send is followed by a read; after 500 ms one message is polled
                // into RxBuf, filling hdr with its type and length.
                System.Threading.Thread.Sleep(500);
                len = MsgManager.PollMsg(0, RxBuf, ref hdr, Sck, 100);
            }
            else
            {
                MecaInterface.LogDebug("MGM-DAT  bind SAP request send length error");
                return DlpReturnCode.DLP_COM_ERROR;
            }

            if (len <= 0)
            {
                MecaInterface.LogDebug("COMPL_ERR_LOG  DLP-DAT  Bind SAP response not received");
                return DlpReturnCode.DLP_COM_ERROR;
            }

            if (hdr.Type == DLP_BIND_SAP_CONF)
            {
                ushort Val = 0;
                ushort tmp1 = 0;
                ushort tmp2 = 0;


                // Finds the outer TLV in the reply body after the 4-byte header; tmp1 receives its
                // length and index its content position, which bound the search for the confirmed
                // SAP.
                if (MsgManager.GetTlv(4, RxBuf, hdr.Len, DSL_TLV_TAG_CL_432_DLP, ref tmp1, ref index) > 0)
                {
                    if (MsgManager.GetTlv(index, RxBuf, tmp1, DLP_BIND_SAP_CONFIRMED_SAP_TAG, ref Val, ref tmp2) > 0)
                    {
                        // The SAP is read only when GetTlv reports 2 here; otherwise control falls
                        // through to the unknown-error return.
                        if (Val == 2)
                        {
                            // Ntohs reads 16 bits and the cast keeps the low byte, matching the
                            // byte-sized SAP that was sent.
                            byte ConfirmedSap = (byte)MsgManager.Ntohs(tmp2, RxBuf);

                            if (ConfirmedSap == SAP)
                            {
                                MecaInterface.LogDebug(String.Format("COMM_LOG  DLP-DAT  Requested SAP {0} bind is confirmed.", ConfirmedSap));
                                return DlpReturnCode.DLP_OK;
                            }
                            else
                            {
                                MecaInterface.LogDebug(String.Format("ERROR_LOG  DLP-DAT  Requested SAP {0} was not allocated, received SAP {1}",
                                    SAP, ConfirmedSap));
                                return DlpReturnCode.DLP_COM_ERROR;
                            }
                        }
                    }
                }

                MecaInterface.LogDebug(String.Format("ERROR_LOG  DLP-DAT  Requested SAP {0} was not allocated, other bind SAP response then confirm",
                                   SAP));
                return DlpReturnCode.DLP_UNKNOWN_ERROR;
            }
            else
            {
                MecaInterface.LogDebug(String.Format("ERROR_LOG  DLP-DAT  Requested SAP {0} was not allocated, other bind SAP response then confirm",
                                   SAP));
                return DlpReturnCode.DLP_UNKNOWN_ERROR;
            }
        }

        /// <summary>
        /// Calls ProcessBindRequest until it returns DLP_OK: one first try plus up to five retries,
        /// six calls in all, about 2 s apart. After the sixth failure it records CrashReport and
        /// returns false.
        /// </summary>
        private bool BindAttempt(byte SAP)
        {
            byte attempt = 0;

            while ((ProcessBindRequest(SAP)) != DlpReturnCode.DLP_OK)
            {
                System.Threading.Thread.Sleep(1);
                if (attempt < 5)
                {
                    attempt++;
                    System.Threading.Thread.Sleep(2000);
                }
                else
                {
                    CrashReport = new Exception("DLP-DAT Bind 1 failed");
                    MecaInterface.LogDebug("DLP-DAT  DATA thread bind 1 failed");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Connects the socket unless already connected, starts the timer, then binds SAPs 1, 2, 3
        /// and 16 in that order with 100 ms between them. The first failure returns at once and
        /// later SAPs stay unbound; connect failures give DLP_SOCKET_OPEN_ERROR and bind failures
        /// DLP_DATA_THREAD_ERROR.
        /// </summary>
        public DlpReturnCode Init(IPAddress IP, ushort port)
        {
            // Clears any earlier stop flag, so a RequestStop made before Init runs does not carry
            // into TH_RUN.
            StopThread = false;
            IPEndPoint Srv = new IPEndPoint(IP, port);

            try
            {
                // A socket still connected from an earlier attempt is reused; after InitThread the
                // socket is new, so it connects again.
                if (Sck.Connected == true)
                {
                    MecaInterface.LogDebug(string.Format("Socket already connected to {0}", Sck.RemoteEndPoint.ToString()));
                }
                else
                {
                    Sck.Connect(Srv);
                    MecaInterface.LogDebug(string.Format("Socket connected to {0}", Sck.RemoteEndPoint.ToString()));
                }

            }
            catch (SocketException s)
            {
                CrashReport = s;
                MecaInterface.LogDebug("DLP-DAT  SocketException");
                return DlpReturnCode.DLP_SOCKET_OPEN_ERROR;
            }
            catch (Exception e)
            {
                CrashReport = e;
                MecaInterface.LogDebug("DLP-DAT  Unexpected exception");
                return DlpReturnCode.DLP_SOCKET_OPEN_ERROR;
            }

            if (SetTimer() <= 0)
            {
                CrashReport = new Exception("DLP-DAT  Data timer setup error");
                MecaInterface.LogDebug("DLP-DAT  Data timer setup error");
                return DlpReturnCode.DLP_INIT_ERROR;
            }

            if (BindAttempt(1) != true)
            {
                return DlpReturnCode.DLP_DATA_THREAD_ERROR;
            }

            System.Threading.Thread.Sleep(100);
            if (BindAttempt(2) != true)
            {
                return DlpReturnCode.DLP_DATA_THREAD_ERROR;
            }

            System.Threading.Thread.Sleep(100);
            if (BindAttempt(3) != true)
            {
                return DlpReturnCode.DLP_DATA_THREAD_ERROR;
            }

            System.Threading.Thread.Sleep(100);
            if (BindAttempt(16) != true)
            {
                return DlpReturnCode.DLP_DATA_THREAD_ERROR;
            }
            return DlpReturnCode.DLP_OK;

        }

        /// <summary>
        /// Wraps Init for ThreadRun: any non-OK code or exception becomes false, with the exception
        /// stored in CrashReport. The IPEndPoint is built outside Init's try block, so a null IP
        /// throws ArgumentNullException, which is caught here.
        /// </summary>
        public bool Start(IPAddress IP, ushort port)
        {
            try
            {
                if (Init(IP, port) != DlpReturnCode.DLP_OK)
                {
                    MecaInterface.LogDebug("Driver init error");
                    return false;
                }
            }
            catch (ArgumentNullException ane)
            {
                CrashReport = ane;
                MecaInterface.LogDebug("init port error");
                return false;
            }
            catch (Exception e)
            {
                CrashReport = e;
                MecaInterface.LogDebug("DLP-DAT  start error");
                return false;
            }

            MecaInterface.LogInfo("DLP-DATA  Data thread started succesfully");
            return true;
        }

        /// <summary>
        /// Handles a DLP_DATA_CONF message whose body length is Len, already in RxBuf. It needs the
        /// outer TLV plus LSAP, DSAP, destination address, transaction ID and result fields; if any
        /// is missing it logs an incomplete confirm and returns false without notifying the head
        /// end. Each field lookup starts again at the outer TLV's content.
        /// </summary>
        private bool DataConfirm(ushort Len)
        {
            ushort GetLen = 0;
            ushort GetIdx = 0;
            ushort LenIdx = 0;
            ushort Idx = 0;
            // 0xFF stays as the PID when the queue lookup cannot run.
            byte PID = 0xFF;
            Exception ex;

            if (MsgManager.GetTlv(4, RxBuf, Len, DSL_TLV_TAG_CL_432_DLP, ref GetLen, ref LenIdx) > 0)
            {
                if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_LSAP_TAG, ref Idx, ref GetIdx) > 0)
                {
                    byte LSAP = (byte)MsgManager.Ntohs(GetIdx, RxBuf);

                    if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DSAP_TAG, ref Idx, ref GetIdx) > 0)
                    {
                        byte DSAP = (byte)MsgManager.Ntohs(GetIdx, RxBuf);

                        if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DADDR4_32B_TAG, ref Idx, ref GetIdx) > 0)
                        {
                            ushort dadr = (ushort)MsgManager.Ntohs(GetIdx, RxBuf);


                            if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_TRANSACTION_ID_TAG, ref Idx, ref GetIdx) > 0)
                            {
                                // This is the SID that DataRequest wrote as transaction ID; the
                                // parent maps it back to that request's PID.
                                uint SID = (uint)MsgManager.Ntohl(GetIdx, RxBuf);

                                if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DATACONF_TAG, ref Idx, ref GetIdx) > 0)
                                {
                                    byte DatRes = (byte)MsgManager.Ntohs(GetIdx, RxBuf);

                                    // Waits at most 1000 ms for the queue mutex; releasing in
                                    // finally keeps it from staying held if the lookup throws.
                                    if (parent.dataQueMutex.WaitOne(1000))
                                    {
                                        try
                                        {
                                            PID = parent.DataReqQue_GetPid(SID);
                                        }
                                        finally
                                        {
                                            parent.dataQueMutex.ReleaseMutex();
                                        }
                                    }
                                    else
                                    {
                                        // On timeout the head end gets a MutexBusy confirm with
                                        // PID 255, and execution continues below, so a second
                                        // confirm with PID 0xFF and the driver's result follows.
                                        MecaInterface.LogDebug("mutex locked - cannot access DataRequest structures");
                                        MecaInterface.DataConfirm(255, DSAP, LSAP, dadr, TxResult.MutexBusy);
                                    }

                                    TxResult res = TxResult.DataFail;
                                    // Driver result codes: 0 gives DataOk, 1 DeviceQueueFull, 2
                                    // DataFail, and any other value DriverDefaultError; for
                                    // example DatRes 1 reports DeviceQueueFull.
                                    switch (DatRes)
                                    {
                                        case 0:
                                            res = TxResult.DataOk;
                                            break;

                                        case 1:
                                            res = TxResult.DeviceQueueFull;
                                            MecaInterface.LogInfo("DLP-DAT  Driver que full - be gentle to PLC you fucker");
                                            break;

                                        case 2:
                                            res = TxResult.DataFail;
                                            MecaInterface.LogDebug("DLP-DAT  Tx failed");
                                            break;

                                        default:
                                            res = TxResult.DriverDefaultError;
                                            break;
                                    }

                                    MecaInterface.DataConfirm(PID, DSAP, LSAP, dadr, res);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            ex = new Exception("Downlink exception - Data Thread");
            MecaInterface.LogError(ex, "DLP-DAT   Incomplete data confirm");

            return false;
        }

        /// <summary>
        /// Writes an 8-byte header into buf: DSAP, LSAP, then Daddr, Saddr and length each as two
        /// bytes, high byte first, and puts con_class right after the payload at offset 8 + length.
        /// buf must hold at least length + 9 bytes; for length 5 the payload sits at offsets 8 to
        /// 12 and con_class at 13. The payload itself is copied by the caller.
        /// </summary>
        private void wrap_432_header(ref byte[] buf, byte Dsap, byte Lsap, ushort Daddr, ushort Saddr, ushort length, byte con_class)
        {
            buf[0] = Dsap;
            buf[1] = Lsap;
            buf[2] = (byte)((Daddr & 0xff00) >> 8);
            buf[3] = (byte)(Daddr & 0x00ff);
            buf[4] = (byte)((Saddr & 0xff00) >> 8);
            buf[5] = (byte)(Saddr & 0x00ff);
            buf[6] = (byte)((length & 0xff00) >> 8);
            buf[7] = (byte)(length & 0x00ff);
            buf[8 + length] = con_class;
        }

        /// <summary>
        /// Handles a DLP_DATA_IND message whose body length is Len. After the outer TLV it needs
        /// LSAP, DSAP, destination and source address and a data TLV; the payload is rebuilt as a
        /// header-wrapped frame and passed first to the parent, then to the head end. Missing
        /// fields log an incomplete indication and return false.
        /// </summary>
        private bool DataInd(ushort Len)
        {
            ushort GetLen = 0;
            ushort GetIdx = 0;
            ushort LenIdx = 0;
            ushort Idx = 0;
            Exception ex;

            if (MsgManager.GetTlv(4, RxBuf, Len, DSL_TLV_TAG_CL_432_DLP, ref GetLen, ref LenIdx) > 0)
            {
                if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_LSAP_TAG, ref Idx, ref GetIdx) > 0)
                {
                    byte LSAP = (byte)MsgManager.Ntohs(GetIdx, RxBuf);

                    if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DSAP_TAG, ref Idx, ref GetIdx) > 0)
                    {
                        byte DSAP = (byte)MsgManager.Ntohs(GetIdx, RxBuf);

                        if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DADDR4_32B_TAG, ref Idx, ref GetIdx) > 0)
                        {
                            ushort dadr = (ushort)MsgManager.Ntohs(GetIdx, RxBuf);

                            if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_SADDR4_32B_TAG, ref Idx, ref GetIdx) > 0)
                            {
                                ushort saddr = (ushort)MsgManager.Ntohs(GetIdx, RxBuf);

                                // The data runs from its start to the message end at Len + 4, the
                                // header plus body; with Len 60 and data starting at offset 50,
                                // dataLen is 14. It is recomputed from the data TLV's position
                                // below, and the checks keep the copy inside RxBuf.
                                int dataLen = Len + 4 - GetIdx;
                                if (MsgManager.GetTlv(LenIdx, RxBuf, GetLen, DLP_DATA_DATA_TAG, ref Idx, ref GetIdx) > 0
                                    && (dataLen = Len + 4 - GetIdx) >= 0
                                    && GetIdx + dataLen <= RxBuf.Length)
                                {
                                    ushort len = (ushort)dataLen;
                                    // Room for the 8-byte header, the payload and one trailing
                                    // class byte.
                                    byte[] wData = new byte[len + 9];

                                    wrap_432_header(ref wData, DSAP, LSAP, dadr, saddr, len, 0);
                                    Array.Copy(RxBuf, (int)GetIdx, wData, 8, (int)len);
                                    // The PID is looked up by the sender's address.
                                    byte pid = parent.DataReqQue_GetPidFromAdr(saddr);
                                    parent.DataIndication(DSAP, LSAP, dadr, saddr, len, wData);
                                    MecaInterface.DataIndication(pid, wData);

                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            ex = new Exception("Downlink exception - Data Thread");
            MecaInterface.LogError(ex, "DLP - DAT    Incomplete data indication");

            return false;
        }

        /// <summary>
        /// Polls one message into RxBuf and dispatches it by type. A result of -2 returns quietly;
        /// -666 resets the connection through InitThread; any other non-positive result resets only
        /// if CheckSocket reports the socket bad, and otherwise polling goes on. A reset sets
        /// ThreadStatus to TH_INIT, which makes ThreadRun leave TH_RUN and reconnect after
        /// ThreadInitSleep.
        /// </summary>
        private void DataProcess()
        {
            ProcessedHeader hdr = new ProcessedHeader();

            int len = MsgManager.PollMsg(0, RxBuf, ref hdr, Sck, 1024);

            if (len <= 0)
            {
                if (len == -2)
                {
                    return;
                }

                Exception ex = new Exception("Downlink exception - Data Thread");

                if (len == -666)
                {
                    MecaInterface.LogError(ex, "DLP - DAT    Data receive error- custom socket timeout - thread will restart");
                    MecaInterface.LogDebug("DLP-DAT Socket error in DataProcess - will restart dat thread ");
                    InitThread();
                    return;
                }

                if (!MsgManager.CheckSocket(Sck))
                {
                    MecaInterface.LogError(ex, "DLP - DAT    Data receive error - thread restart");
                    MecaInterface.LogDebug("DLP-DAT Socket error in DataProcess - will restart dat thread ");
                    InitThread();
                }
                else
                {
                    MecaInterface.LogError(ex, "DLP - DAT    Data receive error, but socket ok - continue thread");
                    MecaInterface.LogDebug("DLP-DAT Socket ok in DataProcess - continue");
                }
                return;
            }

            // Types 18 and 17 are handled; both handlers log their own failures, so either outcome
            // simply returns.
            switch (hdr.Type)
            {
                case DLP_DATA_IND:
                    {
                        if (!DataInd(hdr.Len))
                        {
                            return;
                        }
                        return;
                    }

                case DLP_DATA_CONF:
                    {

                        if (!DataConfirm(hdr.Len))
                        {
                            return;
                        }
                        return;
                    }



                default:
                    {
                        Exception ex = new Exception("Downlink exception - Data Thread");
                        MecaInterface.LogError(ex, String.Format("DLP - DAT   Received unprocessed msg of type: {0}", hdr.Type));
                        return;
                    }
            }


        }

        /// <summary>
        /// One poll then a 50 ms pause; ThreadRun calls this repeatedly and treats any exception as
        /// the end of the thread.
        /// </summary>
        public void Loop()
        {
            DataProcess();
            Thread.Sleep(50);
        }

        /// <summary>
        /// Closes only a connected socket; errors during shutdown are logged, not thrown.
        /// </summary>
        public void End()
        {
            if (Sck.Connected == true)
            {
                try
                {
                    Sck.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    Sck.Close();
                }
                catch (Exception ex)
                {
                    MecaInterface.LogError(ex, "Dat socket close error");
                }
            }

        }

        /// <summary>
        /// Thread body. TH_INIT waits ThreadInitSleep, then tries Start up to five times 5 s apart;
        /// success moves to TH_RUN, the fifth failure to TH_END, and either way it pauses another 5
        /// s. TH_RUN calls Loop until StopThread is set, ThreadStatus changes or Loop throws. The
        /// outer loop runs while the status is below TH_END, then closes the socket, and any
        /// exception escaping the state machine is logged as a crash.
        /// </summary>
        public void ThreadRun()
        {
            try
            {
                Thread.Sleep(5);

                byte attempt = 0;

                while (ThreadStatus < ThreadState.TH_END)
                {
                    Thread.Sleep(1);
                    switch (ThreadStatus)
                    {
                        case ThreadState.TH_INIT:
                            {
                                // 50 ms on the first start, 50000 ms after InitThread has reset
                                // the connection.
                                Thread.Sleep(ThreadInitSleep);
                                for (attempt = 0; attempt < 5; attempt++)
                                {
                                    if (Start(IPAddress.Parse(PlcManagerPrimeTi.Config.Plc.DriverIp), PlcManagerPrimeTi.Config.Plc.DatPort) == false)
                                    {
                                        if (attempt >= 4)
                                        {
                                            ThreadStatus = ThreadState.TH_END;
                                            // This break leaves only the attempt loop; the outer
                                            // while then sees TH_END and stops.
                                            break;
                                        }
                                        else
                                        {
                                            System.Threading.Thread.Sleep(5000);
                                        }
                                    }
                                    else
                                    {
                                        ThreadStatus = ThreadState.TH_RUN;
                                        break;
                                    }
                                }
                                System.Threading.Thread.Sleep(5000);


                                break;
                            }

                        case ThreadState.TH_RUN:
                            {
                                while (ThreadStatus == ThreadState.TH_RUN && StopThread == false)
                                {
                                    Thread.Sleep(1);
                                    try
                                    {
                                        Loop();
                                    }
                                    catch (Exception e)
                                    {
                                        MecaInterface.LogDebug("DLP - DAT    Data loop exception - data thread will end");
                                        CrashReport = e;
                                        ThreadStatus = ThreadState.TH_END;
                                    }
                                }

                                // InitThread, called from DataProcess or DataRequest, sets
                                // TH_INIT, which is kept so the outer loop reconnects; a stop
                                // request or a loop exception ends the thread.
                                if (ThreadStatus != ThreadState.TH_INIT)
                                {
                                    ThreadStatus = ThreadState.TH_END;
                                }
                                break;
                            }
                    }
                }

                End();
                MecaInterface.LogInfo("DLP-DAT  thread exiting");

            }
            catch (Exception e)
            {
                MecaInterface.LogError(e, "DLP-DAT  crash");
            }
        }

        /// <summary>
        /// Sends one payload to the driver and returns the payload length once every byte is
        /// written. Rejections and send failures are reported at once through DataConfirm and
        /// return -1, the send result, or -666 when the socket is bad and the connection has been
        /// reset. A successful send gets no confirm here; it comes later from the driver's
        /// DLP_DATA_CONF, matched by SID.
        /// </summary>
        public int DataRequest(DataRequestPayload Data432, ushort SID, byte PID)
        {
            // length must be at least 1 and leave room for the 38 header bytes in the 1024-byte
            // TxBuf. A longer payload would overflow TxBuf once the headers are added.
            if (Data432.length > TxBuf.Length - 38 || Data432.length == 0)
            {
                MecaInterface.DataConfirm(PID, Data432.dsap, Data432.lsap, Data432.dadr, TxResult.InvlaidSize);
                return -1;
            }

            // Addresses 0 and 65535 are refused as destinations. They are reported back with
            // InvalidAdr and are never sent.
            if ((Data432.dadr == 0) || (Data432.dadr == 65535))
            {
                MecaInterface.DataConfirm(PID, Data432.dsap, Data432.lsap, Data432.dadr, TxResult.InvalidAdr);
                return -1;
            }

            int len;
            ushort GlbLen;
            ushort idx = 4;

            // The outer TLV length counts its own 4-byte header: three 2-byte fields at 6 bytes
            // each make 18, the transaction ID adds 8, the data TLV 4 + length and the outer
            // header 4, giving 34 + length. For a 100-byte payload GlbLen is 134 and the finished
            // message is 138 bytes, the 38 header bytes plus the payload.
            GlbLen = (ushort)(34 + Data432.length);

            idx += MsgManager.BuildTlvHdr(idx, DSL_TLV_TAG_CL_432_DLP, GlbLen, TxBuf);

            idx += MsgManager.BuildTlvHdr(idx, DLP_DATA_LSAP_TAG, 6, TxBuf);
            idx += MsgManager.Htons(idx, Data432.lsap, TxBuf);

            idx += MsgManager.BuildTlvHdr(idx, DLP_DATA_DSAP_TAG, 6, TxBuf);
            idx += MsgManager.Htons(idx, Data432.dsap, TxBuf);

            idx += MsgManager.BuildTlvHdr(idx, DLP_DATA_DADDR4_32B_TAG, 6, TxBuf);
            idx += MsgManager.Htons(idx, Data432.dadr, TxBuf);

            idx += MsgManager.BuildTlvHdr(idx, DLP_DATA_TRANSACTION_ID_TAG, 8, TxBuf);
            idx += MsgManager.Htonl(idx, SID, TxBuf);

            idx += MsgManager.BuildTlvHdr(idx, DLP_DATA_DATA_TAG, (ushort)(4 + Data432.length), TxBuf);

            ushort loop_idx = 0;
            for (loop_idx = 0; loop_idx < Data432.length; loop_idx++)
            {
                TxBuf[idx + loop_idx] = Data432.data[loop_idx];
            }
            idx += (ushort)Data432.length;


            // Type 0x10 is used for every destination except 16383, which is sent as type 0x19.
            byte MsgType = (byte)0x10;
            if (Data432.dadr == 16383) MsgType = (byte)0x19;

            // The header length excludes its own 4 bytes, so it equals GlbLen.
            MsgManager.BuildHdr(MsgType, (ushort)(idx - 4), TxBuf);
            len = MsgManager.Send(0, idx, TxBuf, Sck);

            if (len <= 0)
            {
                MecaInterface.LogInfo("ERR_LOG DLP-DAT Data request not sent");
                MecaInterface.DataConfirm(PID, Data432.dsap, Data432.lsap, Data432.dadr, TxResult.DriverDefaultError);

                // Only a bad socket triggers a reconnect, and the method then returns -666.
                if (!MsgManager.CheckSocket(Sck))
                {
                    MecaInterface.LogDebug("DLP-DAT Socket error in DataRequest - will restart dat thread ");
                    InitThread();
                    return -666;
                }
                MecaInterface.LogDebug("DLP-DAT Socket ok in DataRequest - continue");
                return len;
            }

            // A partial send is reported as DriverDefaultError and returns the byte count actually
            // sent, which includes the header bytes.
            if (len != idx)
            {
                MecaInterface.LogInfo("ERR_LOG DLP-DAT Data request sent partially - error");
                MecaInterface.DataConfirm(PID, Data432.dsap, Data432.lsap, Data432.dadr, TxResult.DriverDefaultError);
                return len;
            }

            // The payload is logged as hex appended after the format string.
            string str = BitConverter.ToString(Data432.data, 0, Data432.length);
            MecaInterface.LogDebug(String.Format("Data request sent, 4 - 32:{0}, DSAP:{1}, LSAP:{2}" + str, Data432.dadr, Data432.dsap, Data432.lsap));

            return Data432.length;

        }
    }
}
