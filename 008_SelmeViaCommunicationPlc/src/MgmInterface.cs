/*
 * Runs a management session with a PRIME PLC device over TCP. Init connects the socket, GetStd
 * checks the protocol flag, EnableEvents subscribes to event ids and SetTimer starts a one-minute
 * tick; ThreadRun then calls Loop over and over. Loop polls one message at a time into RxBuf.
 * Event messages go to ProcessEvtMsg, which updates the TableManager and calls PushEvent for meter
 * callbacks. Loop also handles the topology, table and firmware-upgrade work flagged in Requests.
 * The timer only moves counters in Requests, callers of GetMeters share the node table under a
 * Monitor on Table.NodeTable, and socket failures call InitThread, which returns ThreadRun to
 * TH_INIT to reconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;

namespace SelmeVia.Communication.Plc
{
    /// <summary>
    /// One instance owns one management socket and runs its protocol on the thread that calls
    /// ThreadRun. Apart from that thread, the timer callback writes the Requests counters, and
    /// other code may set Requests flags, call RequestStop or read GetMeters.
    /// </summary>
    public class MgmInterface
    {
        /// <summary>
        /// Names indexed by event id minus 0x100 (256), used by ProcessEvtMsg for logging: 0x105,
        /// which is 261, maps to index 5, PRIME_EVT_TYPE_UC_CONN_EST. Ids 0x100 through 0x116 have
        /// an entry and other ids are logged in hex, so the order of the entries must follow the
        /// ids.
        /// </summary>
        public string[] PRIME_evtList = new string[] {
            "PRIME_EVT_TYPE_DC_BEACONING_STARTED",// = 0x100,

            "PRIME_EVT_TYPE_NODE_REG",// = 0x101,
            "PRIME_EVT_TYPE_NODE_DEREG",// = 0x102,
            "PRIME_EVT_TYPE_4_32_DEV_REG",// = 0x103,
            "PRIME_EVT_TYPE_4_32_DEV_DEREG",// = 0x104,

            "PRIME_EVT_TYPE_UC_CONN_EST",// = 0x105,
            "PRIME_EVT_TYPE_UC_CONN_RLS",// = 0x106,

            "PRIME_EVT_TYPE_NODE_JOINED_MC_CONN",// = 0x107,
            "PRIME_EVT_TYPE_NODE_LEFT_MC_CONN",// = 0x108,

            "PRIME_EVT_TYPE_NODE_PROMOTED",// = 0x109,
            "PRIME_EVT_TYPE_SWITCH_DEMOTED",// = 0x10a,

            "PRIME_EVT_TYPE_UC_FW_UPG_SESSION_START",// = 0x10b,
            "PRIME_EVT_TYPE_UC_FW_UPG_SESSION_END",// = 0x10c,

            "PRIME_EVT_TYPE_MC_FW_UPG_SESSION_START",// = 0x10d,
            "PRIME_EVT_TYPE_MC_FW_UPG_SESSION_END",// = 0x10e,

            "PRIME_EVT_TYPE_GLOBAL_KA_TMO_CHANGED",// = 0x10f,
            "PRIME_EVT_TYPE_MAC_FRAME_CHANGED",// = 0x110,
            "PRIME_EVT_TYPE_LVL_0_BCN_DETECTED",
            "PRIME_EVT_TYPE_BLACKLISTED_NODE_REG_ATTEMPT",

            "PRIME_EVT_TYPE_GET_PIB_RESPONSE",

            "PRIME_EVT_TYPE_GET_PHY_TX_PARAS_RESPONSE",
            "PRIME_EVT_TYPE_SUB_TREE_SZ_INFO",

            "PRIME_EVT_TYPE_BN_DSP_UNRESPONSIVE"
        };

        /// <summary>
        /// Holds the latest exception or built error from Start, Init, End or a failed Loop. It is
        /// only ever overwritten, so it shows the last failure, not the current state.
        /// </summary>
        public Exception CrashReport { get; private set; }

        /// <summary>
        /// Written by RequestStop from another thread and read by the TH_RUN loop in ThreadRun. It
        /// is volatile so that loop sees the write without a lock. InitThread sets it back to
        /// false.
        /// </summary>
        private volatile bool StopThread;
        /// <summary>
        /// State read by ThreadRun: TH_INIT connects, TH_RUN loops and TH_END exits. InitThread,
        /// which can be called from inside Loop, writes TH_INIT; the TH_RUN loop then ends and the
        /// next outer pass reconnects.
        /// </summary>
        private volatile ThreadState ThreadStatus;
        /// <summary>
        /// Delay in milliseconds before each TH_INIT connect round. InitThread writes 50000, but
        /// the constructor overwrites it with 50 after its own InitThread call. So the first
        /// connect waits 50 ms and each reconnect after a socket error waits 50 s.
        /// </summary>
        private int ThreadInitSleep = 0;


        /// <summary>
        /// InitThread replaces it with a new, unconnected socket each time, so no code may hold on
        /// to an earlier instance. Init connects it only when it is not already connected.
        /// </summary>
        public Socket Sck;
        /// <summary>
        /// Shared request and result area. Outside code sets flags such as TableRequest,
        /// FupUcRequest and FupUcStatusRequest, Loop does the work and writes Requests.Results, and
        /// the timer advances the counters.
        /// </summary>
        public Mgm_Requests Requests;
        /// <summary>
        /// Number of one-minute timer ticks between topology reads in Loop. ProcessLostMeters also
        /// scales its age limit by this value.
        /// </summary>
        public byte TopologyCheckPeriod;

        /// <summary>
        /// Outgoing frame, built in place from offset 0 by each request. A new request overwrites
        /// the previous one, so only one request can be built and waited on at a time.
        /// </summary>
        private byte[] TxBuf = new byte[1024];
        /// <summary>
        /// Receive buffer reused by every PollMsg call, and all parsing reads offsets into it. A
        /// message must be fully handled before the next poll overwrites it.
        /// </summary>
        private byte[] RxBuf = new byte[65535];

        /// <summary>
        /// Periodic 60 s timer created by SetTimer during Init.
        /// </summary>
        private System.Timers.Timer MgmTim;
        /// <summary>
        /// Node table: event and topology handling update it, and ProcessLostMeters, GetMeters and
        /// the table request in Loop read it while holding a Monitor on NodeTable.
        /// </summary>
        private TableManager Table;
        /// <summary>
        /// Receives all log output and the MeterConnected and MeterDisconnected callbacks.
        /// </summary>
        private IPlcHeadEnd UplinkInterface;
        private PlcSetup setup;
        /// <summary>
        /// Used by ProcessLostMeters to drop queued data requests for meters that are removed.
        /// </summary>
        private PlcManagerPrimeTi parent;


        /// <summary>
        /// Table must exist before InitThread runs, because InitThread clears it. ThreadInitSleep
        /// is set after InitThread to override the 50000 it writes. No connection is opened here;
        /// ThreadRun opens it.
        /// </summary>
        public MgmInterface(IPlcHeadEnd Interface, byte TopoPer, PlcSetup Setup, PlcManagerPrimeTi parent)
        {
            UplinkInterface = Interface;
            setup = Setup;
            TopologyCheckPeriod = TopoPer;
            Table = new TableManager(UplinkInterface, parent);
            this.InitThread();
            ThreadInitSleep = 50;
            // FupUcRequestData and FupUcStatus are created once here. Loop and ShowUcFuProc write
            // into these objects instead of replacing them.
            Requests.FupUcRequestData = new FupInfo();
            Requests.Results.FupUcStatus = new FupStatus();
            this.parent = parent;
        }

        /// <summary>
        /// Resets the connection state: a new TCP socket, TH_INIT, an empty node table and cleared
        /// request flags. The constructor calls it, and so does every method that finds the socket
        /// broken. That caller then returns -666 or returns at once, and ThreadRun leaves its
        /// TH_RUN loop to reconnect.
        /// </summary>
        public void InitThread()
        {

            StopThread = false;
            Sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            ThreadStatus = ThreadState.TH_INIT;
            Table.Clear();

            // Starting the counter at TopologyCheckPeriod makes the first Loop after a connect
            // read the topology at once, instead of waiting a full period.
            Requests.ShowActiveNodesCount = TopologyCheckPeriod;
            Requests.ExportTableCount = 0;
            Requests.MgmReq.locked = 0;
            Requests.MgmReq.protocol = 0;//#define PRIME_MGMT_REQ_PROT_GENERIC      0x00    /**< Generic MGMT Interface protocol. */
            Requests.MgmReq.action = 0;//#define PRIME_MGMT_REQ_ACTION_READ        0x00    /**< Get requested MGMT parameter. */
            Requests.MgmReq.g_adr = 0;
            Requests.MgmReq.atribute = 0;
            // Any pending table, topology or firmware-upgrade request is dropped. A caller waiting
            // on it sees the flag go back to idle or false without a result.
            Requests.TableRequest = RequestStatus.REQ_IDLE;
            Requests.TopoRequest = false;
            Requests.FupUcRequest = false;
            Requests.FupUcCancelRequest = false;
            Requests.FupUcStatusRequest = false;
            ThreadInitSleep = 50000;
        }

        /// <summary>
        /// Only asks ThreadRun to stop. The TH_RUN loop checks the flag between Loop calls, so the
        /// thread ends after the current Loop pass, which can include a long poll, and then End
        /// closes the socket.
        /// </summary>
        public void RequestStop()
        {
            StopThread = true;
        }

        /// <summary>
        /// Checks whether data may be sent to a node address. Zero returns InvalidAdr, an address
        /// that is not 16383 and is not in the node table returns NodeMissing, and everything else
        /// returns DataOk.
        /// </summary>
        public TxResult ReadyToSend(ushort Adr)
        {

            if (Adr == 0 || Adr > 65535) // 0xFFFF)
            {
                UplinkInterface.LogInfo(String.Format("MINOR_ERR_LOG  DLC-MXD  Node address invalid ({0})", Adr));
                return TxResult.InvalidAdr;
            }

            // Address 16383 skips the table lookup and is accepted once it passes the zero check.
            if (Adr != 16383)
            {
                // AdrToPos reports an unknown address as ushort.MaxValue.
                if (Table.AdrToPos(Adr) == ushort.MaxValue)
                {
                    UplinkInterface.LogDebug("MINOR_ERR_LOG  DLC-MXD  Node not present");
                    return TxResult.NodeMissing;

                }
            }
            return TxResult.DataOk;
        }

        /// <summary>
        /// Wraps Init so callers get a bool. Each exception path stores the exception in
        /// CrashReport and returns false, and ThreadRun retries up to five times.
        /// </summary>
        public bool Start(IPAddress IP, UInt16 port)
        {

            try
            {
                // Only DLP_OK counts as success. On the other codes Init has already stored a
                // matching exception in CrashReport.
                if ((int)Init(IP, port) != (int)DlpReturnCode.DLP_OK)
                {
                    return false;
                }
                UplinkInterface.LogInfo("DLP-MGM thread started successfully");
                return true;
            }
            catch (ArgumentNullException ae)
            {
                // Init builds the IPEndPoint outside its own try block, so a null address shows up
                // here as ArgumentNullException.
                CrashReport = ae;
                UplinkInterface.LogDebug("DLP-MGM Start argument null exception");
                return false;
            }

            catch (Exception crash)
            {
                CrashReport = crash;
                UplinkInterface.LogDebug("DLP-MGM - Init exception");
                return false;
            }
        }

        /// <returns>result indication
        /// 		result > 0 .. protocol check passed
        ///			result <= 0 .. error</returns>
        private int GetStd()
        {
            // Asks for the running standard with an empty type 0x40 request. It makes up to six
            // tries (counter 0 through 5), each preceded by a 5 s pause. While waiting for the
            // 0x40 reply, event messages of type 0x55 are handled so they are not lost. Bit 0x20
            // of the second received byte marks G3 and yields -5. It returns -6 after 200
            // follow-up polls without the reply, and -7 when no try gets a usable answer.
            byte len;
            byte counter = 0;
            int result;
            ProcessedHeader MgmClient = new ProcessedHeader();
            // len is the header length returned by BuildHdr; a send counts only if all len bytes
            // went out.
            len = MsgManager.BuildHdr(0x40, 0, TxBuf);


            while (counter <= 5)
            {
                // The pause alone adds 30 s when all six tries fail.
                Thread.Sleep(5000);

                result = MsgManager.Send(0, len, TxBuf, Sck);

                if (result == len)
                {
                    // A poll result of -2 is not logged, unlike other non-positive results. Either
                    // way the outer loop moves on to the next try.
                    result = MsgManager.PollMsg(10000, RxBuf, ref MgmClient, Sck, 0xffff);
                    if (result <= 0)
                    {
                        if (result != -2)
                        {
                            UplinkInterface.LogDebug(String.Format("DLP-MGM  Mgm poll error: {0}", result));
                        }
                    }
                    else
                    {
                        ushort retry = 0;

                        // The first polled message may be unrelated. Up to 200 more short polls
                        // (timeout 10) follow, each after a 1 ms sleep, until a 0x40 reply
                        // arrives.
                        while (MgmClient.Type != 0x40 && retry < 200)
                        {
                            retry++;
                            Thread.Sleep(1);
                            if (MgmClient.Type == 0x55 && MgmClient.Len > 0)
                            {
                                // The event is parsed from RxBuf before the next poll overwrites
                                // it.
                                ProcessEvtMsg(4, MgmClient.Len);
                            }
                            result = MsgManager.PollMsg(10, RxBuf, ref MgmClient, Sck, 0xffff);
                            if (result != -2)
                            {
                                UplinkInterface.LogDebug(String.Format("DLP-MGM  Mgm poll error: {0}", result));
                            }
                        }

                        if (retry >= 200)
                        {
                            UplinkInterface.LogDebug("DLP-MGM  GetStd response was not received");
                            return -6;
                        }

                        // RxBuf[1] comes from the reply header. Bit 0x20 set means the device runs
                        // G3; Init treats that as a standard error.
                        if ((RxBuf[1] & 0x20) > 0)
                        {
                            UplinkInterface.LogInfo("!!!G3 protocol running!!!");
                            return -5;
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  PRIME protocol running");
                            return result;
                        }
                    }
                }
                else
                {
                    UplinkInterface.LogDebug("DLP-MGM    Sending error");
                }
                counter++;
            }

            return -7;
        }

        /// <returns>result indication
        /// 		result > 0 .. request answered
        ///			result <= 0 .. error</returns>
        private int EnableEvent(UInt16 eventId)
        {
            // Subscribes to one event id with a type 0x5C request that carries TLV 0x901 holding
            // the id as a big-endian 16-bit value. Accepted ids are 1 to 276 (0x114); others
            // return 0 without sending. A positive return means a 0x5C reply arrived. The TLV
            // 0x620 status inside that reply only changes what is logged, not the return value.
            int result;
            ProcessedHeader MgmClient = new ProcessedHeader();

            if (eventId == 0 || eventId > 276)
            {
                UplinkInterface.LogInfo("DLP-MGM  Not valid event id passed");
                return 0;
            }

            // len starts at 4 so the TLV lands after the 4-byte message header. The header is
            // written last, once the payload length is known.
            UInt16 len = 4;
            // The length argument 6 covers the 4-byte TLV header plus the 2-byte id. len grows by
            // the size each helper reports.
            len += MsgManager.BuildTlvHdr(len, 0x901, 6, TxBuf);
            len += MsgManager.Htons(len, eventId, TxBuf);
            // Header type 92 is 0x5C, the type the reply loop waits for. Payload length 6 matches
            // the TLV written above.
            MsgManager.BuildHdr(92, 6, TxBuf);

            result = MsgManager.Send(0, len, TxBuf, Sck);
            if (result <= 0)
            {
                return result;
            }

            if (result == len)
            {
                result = MsgManager.PollMsg(0, RxBuf, ref MgmClient, Sck, 100);
                if (result <= 0)
                {
                    return result;
                }
                ushort retry = 0;

                // Unrelated messages can come before the reply. Up to 200 polls with timeout 10000
                // are made, handling 0x55 events between them, before the method gives up with -6.
                while (MgmClient.Type != 0x5c && retry < 200)
                {
                    retry++;
                    Thread.Sleep(1);
                    if (MgmClient.Type == 0x55 && MgmClient.Len > 0)
                    {
                        ProcessEvtMsg(4, MgmClient.Len);
                    }
                    result = MsgManager.PollMsg(10000, RxBuf, ref MgmClient, Sck, 0xffff);
                    if (result != -2)
                    {
                        UplinkInterface.LogDebug(String.Format("DLP-MGM  Mgm poll error: {0}", result));
                    }
                }

                if (retry >= 200)
                {
                    UplinkInterface.LogDebug("DLP-MGM  Enable event response was not received");
                    return -6;
                }

                if (MgmClient.Type == 0x5c)
                {
                    ushort offs = 0, LenTmp1 = 0;

                    // A GetTlv result of 1 means TLV 0x620 was found. LenTmp1 receives its value
                    // length and offs its value offset in RxBuf.
                    if (MsgManager.GetTlv(4, RxBuf, MgmClient.Len, 0x620, ref LenTmp1, ref offs) == 1)
                    {
                        if (LenTmp1 == 2)
                        {
                            int ResultTmp1 = MsgManager.Ntohs(offs, RxBuf);
                            // Status 0 is logged as success. Any other value is only logged, and
                            // the method still returns the positive poll result.
                            if (ResultTmp1 == 0)
                            {
                                UplinkInterface.LogDebug(String.Format("DLP-MGM  Event {0} enabled", eventId));
                            }
                            else
                            {
                                UplinkInterface.LogDebug(String.Format("DLP-MGM  Event enable response not SUCCESS - event probably not enabled"));
                            }
                        }
                    }
                }
                else
                {
                    UplinkInterface.LogDebug(String.Format("DLP-MGM  Unexpected response for event enable request"));
                    return 0;
                }

                return result;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Calls EnableEvent up to five times, sleeping 1 s after each failure. It returns 0 on the
        /// first positive result and -1 after the fifth failure, so one id that keeps failing costs
        /// about 5 s plus poll time.
        /// </summary>
        private int EnableSingleEvent(ushort event_id)
        {
            byte errcnt = 0;
            while (EnableEvent(event_id) <= 0)
            {
                System.Threading.Thread.Sleep(1000);
                errcnt++;
                if (errcnt >= 5)
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Subscribes the twenty ids 0x100 through 0x113 in a fixed order. It stops at the first id
        /// that cannot be enabled, and Init then returns DLP_DRIVER_ERROR. Ids sent before that
        /// failure are not revoked.
        /// </summary>
        private int EnableEvents()
        {
            if(EnableSingleEvent(0x100) != 0)
            {
                return -1;
            }

            if (EnableSingleEvent(0x101) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x102) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x109) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10A) != 0)
            {
                return -1;
            }
            // ProcessEvtMsg handles 0x113 as the PIB get response.
            if (EnableSingleEvent(0x113) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x103) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x104) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10B) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10C) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10D) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10E) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x111) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x112) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x105) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x106) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x107) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x108) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x10F) != 0)
            {
                return -1;
            }
            if (EnableSingleEvent(0x110) != 0)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Starts a unicast firmware upgrade with a 0x44 request whose single TLV 0x440 nests the
        /// page size, EUI-48 and file name TLVs, then waits for a 0x44 reply. It returns 0 for a
        /// null name, an unsupported page size or a partial send. It returns -666 after a socket
        /// failure (InitThread has already run), -6 when no reply arrives within 200 waits, -7 for
        /// a wrong reply type, and otherwise the positive poll result.
        /// </summary>
        private int startFuProc(string FileName, ushort PageSize, UInt64 Eui48)
        {
            int rc;
            ProcessedHeader MgmClient = new ProcessedHeader();

            if (FileName == null)
            {
                UplinkInterface.LogDebug("MGM - FUP file name error");
                return 0;
            }

            // Only 32, 64, 128 and 192 byte pages are accepted; any other size returns 0 before
            // anything is sent.
            switch (PageSize)
            {
                case 32:
                case 64:
                case 128:
                case 192:
                    break;
                default:
                    UplinkInterface.LogDebug("MGM - FUP invalid page size");
                    return 0;
            }

            //for PRIME_fupStart(UINT16 pagesize, UINT64 deviceEUI, char *fileName, UINT8 *filesystem)
            ushort len = 8;
            // len starts at 8: the 4-byte message header plus the 4-byte header of the outer 0x440
            // TLV, both written after the inner TLVs. Each inner length argument is the value size
            // plus 4, for example 6 for the 2-byte page size.
            len += MsgManager.BuildTlvHdr(len, 0x608, 6, TxBuf); //#define PRIME_TLV_MGMT_PRIME_FUP_PAGE_SIZE    0x608   /**< Page Size : 32, 64, 128 or 192.  Type: UINT16 */
            len += MsgManager.Htons(len, PageSize, TxBuf);
            len += MsgManager.BuildTlvHdr(len, 0x603, 10, TxBuf);  //#define PRIME_TLV_MGMT_PRIME_FUP_NODE_EUI48   0x603   /**< Node EUI. Type: array of 6 UINT8 bytes. */
            // The EUI-48 is sent as its upper 16 bits and then its lower 32 bits, both big-endian,
            // so 0x001122334455 goes out as 00 11 22 33 44 55. Bits above 48 are dropped by the
            // ushort cast.
            len += MsgManager.Htons(len, (ushort)(Eui48 >> 32), TxBuf);
            len += MsgManager.Htonl(len, (uint)Eui48, TxBuf);
            len += MsgManager.BuildTlvHdr(len, 0x609, (ushort)(4 + FileName.Length), TxBuf);    //#define PRIME_TLV_MGMT_PRIME_FUP_FILE_NAME    0x609   /**< File name. Type: string (max 40 characters). */
            // ASCII encoding gives one byte per character, so the bytes copied equal
            // FileName.Length and match the TLV length 4 + FileName.Length. A name too long for
            // the 1024-byte TxBuf makes Array.Copy throw.
            byte[] filenamecopy = Encoding.ASCII.GetBytes(FileName);
            Array.Copy(filenamecopy, 0, TxBuf, len, filenamecopy.Length);
            len += (ushort)FileName.Length;

            ushort TlvLen = 0;
            // Example with a 10-character name: len = 8 + 6 + 10 + 14 = 38. The outer TLV at
            // offset 4 gets length 34 (its own header plus the nested TLVs), and the message
            // header also gets payload length 34.
            TlvLen = len; TlvLen -= 4;
            MsgManager.BuildTlvHdr(4, 0x440, TlvLen, TxBuf);//#define PRIME_TLV_MGMT_PRIME_FUP_SETUP_REQ_PARAM 0x440 /**< Set up FUP Request parameters */
            TlvLen = len; TlvLen -= 4;
            MsgManager.BuildHdr(0x44, TlvLen, TxBuf);

            rc = MsgManager.Send(0, len, TxBuf, Sck);

            // A non-positive send result is sorted by CheckSocket. A dead socket triggers
            // InitThread and -666 so Loop returns at once; a live socket just passes the failure
            // back.
            if (rc <= 0)
            {
                UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP cancel request not sent");

                if (!MsgManager.CheckSocket(Sck))
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket error in FUP cancel before start FUP - will restart mgm thread ");
                    InitThread();
                    return -666;
                }
                else
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket ok in FUP cancel before start FUP - continue");
                    return rc;
                }
            }
            else
            {
                if (rc == len)
                {
                    ushort retry = 0;

                    // The first poll uses timeout 0, and the message it returns may be an event
                    // rather than the reply.
                    rc = MsgManager.PollMsg(0, RxBuf, ref MgmClient, Sck, 50);
                    if (rc <= 0)
                    {
                        if (rc == -666)
                        {
                            UplinkInterface.LogDebug("DLP-MGM Socket error in FUP start - will restart mgm thread ");
                            InitThread();
                        }
                        return rc;
                    }

                    // Each wait step sleeps 5 ms and lets ProcessGeneralMgmMessage handle the
                    // current message before polling the next, for at most 200 steps.
                    while (MgmClient.Type != 0x44 && retry < 200)
                    {
                        retry++;
                        Thread.Sleep(5);

                        rc = ProcessGeneralMgmMessage(ref MgmClient);
                        if (rc < 0)
                        {
                            if (rc == -666)
                            {
                                UplinkInterface.LogDebug("DLP-MGM Socket error in FUP start - will restart mgm thread ");
                                InitThread();
                            }
                            return rc;
                        }
                    }

                    if (retry >= 200)
                    {
                        UplinkInterface.LogDebug("DLP-MGM  FUP UC start response not received");
                        return -6;
                    }

                    if (MgmClient.Type == 0x44)
                    {
                        UplinkInterface.LogDebug(String.Format("FUP started on MAC: {0:X} filename: " + FileName, Eui48));
                    }
                    else
                    {
                        UplinkInterface.LogDebug("FUP UC start response error");
                        return -7;
                    }

                }
                else
                {
                    return 0;
                }

                return rc;
            }

        }
        
        /// <summary>
        /// Sends an empty type 81 (0x51) request to cancel an upgrade. It then waits up to 10 s,
        /// timed by a Stopwatch, for the 0x51 reply while handling events. Loop starts a new
        /// upgrade only after a positive return. It returns -666 after InitThread on a dead socket,
        /// -5 when the reply does not arrive and -6 for a partial send.
        /// </summary>
        private int CancelFuProc(ushort timeout)
        {
            byte len;
            int rc;
            ProcessedHeader MgmClient = new ProcessedHeader();

            len = MsgManager.BuildHdr(81, 0, TxBuf);

            rc = MsgManager.Send(0, len, TxBuf, Sck);

            if (rc <= 0)
            {
                UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP cancel request not sent");

                if (!MsgManager.CheckSocket(Sck))
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket error in FUP cancel - will restart mgm thread ");
                    InitThread();
                    return -666;
                }
                else
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket ok in FUP cancel - continue");
                    return rc;
                }
            }
            else
            {

                if (rc == len)
                {
                    rc = MsgManager.PollMsg((ushort)(1000 * timeout), RxBuf, ref MgmClient, Sck, 0xffff);
                    if (rc <= 0)
                    {
                        if (rc == -666)
                        {
                            UplinkInterface.LogDebug("DLP-MGM Fatal socket error in FUP cancel - will restart mgm thread ");
                            InitThread();
                        }
                        else
                        {
                            UplinkInterface.LogInfo("DLP-MGM  socket error during FUP cancel request");
                        }
                        return rc;
                    }

                    // This wait is bounded by elapsed time rather than a retry count, so slow
                    // polls cannot stretch it much past 10 s plus one poll.
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    while (MgmClient.Type != 0x51 && stopWatch.ElapsedMilliseconds < 10000)
                    {
                        System.Threading.Thread.Sleep(5);
                        rc = ProcessGeneralMgmMessage(ref MgmClient);
                        if (rc < 0)
                        {
                            if (rc == -666)
                            {
                                UplinkInterface.LogDebug("DLP-MGM Fatal socket error in FUP cancel - will restart mgm thread ");
                                InitThread();
                            }
                            return rc;
                        }
                    }

                    if (MgmClient.Type == 0x51)
                    {
                        UplinkInterface.LogDebug("DLP-MGM FUP cancel request sent DC.");
                    }
                    else
                    {
                        UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP cancel request bad response from DC.");
                        return -5;
                    }
                }
                else
                {
                    UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP cancel request not sent");
                    return -6;
                }
                return rc;
            }
        }

        /// <summary>
        /// Requests the current unicast upgrade status with an empty 0x52 message and copies the
        /// fields found in the reply's TLV 0x460 into Requests.Results.FupUcStatus. It returns -4
        /// when the reply has no status TLV and -5 when it has no payload. It returns -6 on a
        /// timeout or a wrong reply type, and -666 after InitThread.
        /// </summary>
        private int ShowUcFuProc(ushort timeout)
        {
            // Defaults reported for fields the reply does not contain. A reply that lacks some
            // TLVs still overwrites every status field, with these values for the absent ones.
            string FileName = "null";
            UInt64 Eui48 = 0;
            UInt32 Crc = 0;
            UInt16 PageSize = 0;
            UInt32 ImageSize = 0;
            UInt32 PageCount = 0;
            UInt32 PageSentCount = 0;
            string CommunicationState = "null";
            string UpgradeState = "null";


            byte len;
            int rc;
            ProcessedHeader MgmClient = new ProcessedHeader();

            len = MsgManager.BuildHdr(0x52, 0, TxBuf);

            rc = MsgManager.Send(0, len, TxBuf, Sck);

            if (rc <= 0)
            {
                UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP status request not sent");

                if (!MsgManager.CheckSocket(Sck))
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket error in show FUP - will restart mgm thread ");
                    InitThread();
                    return -666;
                }
                else
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket ok in show FUP - continue");
                    return rc;
                }
            }
            else
            {

                if (rc == len)
                {
                    // Loop passes 30, which gives a poll timeout argument of 30000.
                    rc = MsgManager.PollMsg((ushort)(1000 * timeout), RxBuf, ref MgmClient, Sck, 0xffff);
                    if (rc <= 0)
                    {
                        if (rc == -666)
                        {
                            UplinkInterface.LogDebug("DLP-MGM Critical socket error in show FUP status - will restart mgm thread ");
                            InitThread();
                        }
                        else
                        {
                            UplinkInterface.LogInfo("DLP-MGM  socket error during UC FUP request");
                        }
                        return rc;
                    }

                    ushort retry = 0;

                    // Up to 200 steps of a 5 ms sleep plus ProcessGeneralMgmMessage, so events
                    // that arrive before the status reply are still handled.
                    while (MgmClient.Type != 0x52 && retry < 200)
                    {
                        retry++;
                        System.Threading.Thread.Sleep(5);
                        rc = ProcessGeneralMgmMessage(ref MgmClient);
                        if (rc < 0)
                        {
                            if (rc == -666)
                            {
                                UplinkInterface.LogDebug("DLP-MGM Critical socket error in show FUP status - will restart mgm thread ");
                                InitThread();
                            }
                            return rc;
                        }
                    }

                    if (retry >= 200)
                    {
                        UplinkInterface.LogDebug("DLP-MGM  Enable event response was not received");
                        return -6;
                    }

                    if (MgmClient.Type == 0x52)
                    {
                        if (MgmClient.Len > 0)
                        {
                            UInt16 offs = 0, LenTmp1 = 0;

                            // TLV 0x460 wraps the status. LenTmp1 receives its value length and
                            // offs its value offset, and the inner lookups search only that range.
                            if (MsgManager.GetTlv(4, RxBuf, MgmClient.Len, 0x460, ref LenTmp1, ref offs) > 0)
                            {
                                // If the 0x460 value is empty, FupUcStatus is left as it was and
                                // the method returns the positive poll result.
                                if (LenTmp1 > 0)
                                {
                                    // In the inner lookups, Offss is the variable compared with
                                    // field sizes and Len is the one used as the read offset. So
                                    // Offss holds each value's length and Len its start in RxBuf.
                                    UInt16 Offss = 0, Len = 0;

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x609, ref Offss, ref Len) > 0)
                                    {
                                        // GetString(bytes, index, count) takes Len as the start
                                        // and Offss as the byte count.
                                        FileName = System.Text.Encoding.UTF8.GetString(RxBuf, Len, Offss);
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x603, ref Offss, ref Len) > 0)
                                    {
                                        // The six bytes are combined most significant first: 00 11
                                        // 22 33 44 55 gives 0x001122334455. Any other length
                                        // leaves Eui48 at 0.
                                        if (Offss == 6)
                                        {
                                            Eui48 = 0;
                                            for (byte i6 = 0; i6 < 6; i6++)
                                            {
                                                Eui48 |= ((ulong)((ulong)RxBuf[Len + i6] & 0x00000000000000FF)) << ((5 - i6) * 8);
                                            }
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x614, ref Offss, ref Len) > 0)
                                    {
                                        // Each numeric field is read only when its length matches
                                        // its type (4 bytes for 32-bit, 2 for 16-bit); otherwise
                                        // its default stays.
                                        if (Offss == 4)
                                        {
                                            Crc = MsgManager.Ntohl(Len, RxBuf);
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x608, ref Offss, ref Len) > 0)
                                    {
                                        if (Offss == 2)
                                        {
                                            PageSize = MsgManager.Ntohs(Len, RxBuf);
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x613, ref Offss, ref Len) > 0)
                                    {
                                        if (Offss == 4)
                                        {
                                            ImageSize = MsgManager.Ntohl(Len, RxBuf);
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x615, ref Offss, ref Len) > 0)
                                    {
                                        if (Offss == 4)
                                        {
                                            PageCount = MsgManager.Ntohl(Len, RxBuf);
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x623, ref Offss, ref Len) > 0)
                                    {
                                        if (Offss == 4)
                                        {
                                            PageSentCount = MsgManager.Ntohl(Len, RxBuf);
                                        }
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x617, ref Offss, ref Len) > 0)
                                    {
                                        CommunicationState = System.Text.Encoding.UTF8.GetString(RxBuf, Len, Offss);
                                    }

                                    if (MsgManager.GetTlv(offs, RxBuf, LenTmp1, 0x616, ref Offss, ref Len) > 0)
                                    {
                                        UpgradeState = System.Text.Encoding.UTF8.GetString(RxBuf, Len, Offss);
                                    }

                                    // All nine fields are written together, replacing the status
                                    // from any earlier request.
                                    Requests.Results.FupUcStatus.CommunicationState = CommunicationState;
                                    Requests.Results.FupUcStatus.FileName = FileName;
                                    Requests.Results.FupUcStatus.UpgradeState = UpgradeState;
                                    Requests.Results.FupUcStatus.PageSize = PageSize;
                                    Requests.Results.FupUcStatus.PageSentCount = PageSentCount;
                                    Requests.Results.FupUcStatus.Crc = Crc;
                                    Requests.Results.FupUcStatus.Eui48 = Eui48;
                                    Requests.Results.FupUcStatus.ImageSize = ImageSize;
                                    Requests.Results.FupUcStatus.PageCount = PageCount;

                                    UplinkInterface.LogDebug(String.Format("FUP state response for MAC {0:X} file name: " + FileName + ", page size: {1}, CRC: {2:X}, image size: {3}, page count: {4}, page sent count: {5}, communication state: " + CommunicationState + ", FUP state" + UpgradeState, Eui48, PageSize, Crc, ImageSize, PageCount, PageSentCount));

                                }
                            }
                            else
                            {
                                UplinkInterface.LogInfo("FUP response error 1 - no Information");
                                return -4;
                            }

                        }
                        else
                        {
                            UplinkInterface.LogDebug("FUP response error 0- no Information");
                            return -5;
                        }
                    }
                    else
                    {
                        UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP status bad response from DC.");
                        return -6;
                    }
                }
                else
                {
                    UplinkInterface.LogInfo("ERR_LOG DLP-MGM FUP status request not sent");
                    return rc;
                }
                return rc;
            }
        }

        /// <summary>
        /// Runs every 60 s on a thread-pool thread, since the timer has no synchronizing object, so
        /// it runs at the same time as Loop. ShowActiveNodesCount stops rising at
        /// TopologyCheckPeriod + 1 and ExportTableCount at 10. Loop resets the first after each
        /// topology read and the second once it reaches 4.
        /// </summary>
        private void MgmTimerEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            UplinkInterface.LogDebug(String.Format("DLP-MGM  Mgm timer event {0:HH:mm:ss.fff}", e.SignalTime));
            if (Requests.ShowActiveNodesCount <= TopologyCheckPeriod)
            {
                Requests.ShowActiveNodesCount++;
            }
            if (Requests.ExportTableCount < 10)
            {
                Requests.ExportTableCount++;
            }
        }

        /// <summary>
        /// Creates and starts a 60000 ms auto-reset timer wired to MgmTimerEvent. It returns 1 on
        /// success and 0 if the setup throws.
        /// </summary>
        private sbyte SetTimer()
        {
            int interval = 60000;

            try
            {
                MgmTim = new System.Timers.Timer(interval);
                MgmTim.Elapsed += new System.Timers.ElapsedEventHandler(this.MgmTimerEvent);
                MgmTim.AutoReset = true;
                MgmTim.Enabled = true;
                UplinkInterface.LogDebug(String.Format("DLP-MGM  Management timer set to {0} miliseconds", interval));
                return 1;
            }
            catch (Exception)
            {
                UplinkInterface.LogDebug("DLP-MGM Management timer setup exception");
                return 0;
            }
        }

        /// <returns>Return code
        ///		DLP_OK,										
        ///		DLP_SOCKET_OPEN_ERROR,						
        ///		DLP_STANDARD_ERROR,							
        ///		DLP_DRIVER_ERROR,							
        ///		DLP_MGM_THREAD_ERROR</returns>
        private DlpReturnCode Init(IPAddress IP, UInt16 port)
        {
            // Runs the connection steps in order: clear the table, connect if needed, check the
            // standard, subscribe to events, start the timer. Each step must succeed before the
            // next one runs. A failure stores a matching exception in CrashReport and returns its
            // DlpReturnCode.
            Table.Clear();

            IPEndPoint remoteEP = new IPEndPoint(IP, port);

            try
            {

                // A retry after a failed standard query or event enabling keeps the connected socket.
                if (!Sck.Connected)
                    Sck.Connect(remoteEP);
                // On a socket that was already connected, RemoteEndPoint reports the endpoint from
                // the earlier connect.
                UplinkInterface.LogDebug(String.Format("DLP-MGM  Socket connected to {0}", Sck.RemoteEndPoint.ToString()));

            }
            catch (SocketException se)
            {
                UplinkInterface.LogDebug("DLP-MGM  SocketException : ");
                CrashReport = se;
                return DlpReturnCode.DLP_SOCKET_OPEN_ERROR;
            }
            catch (Exception e)
            {
                CrashReport = e;
                UplinkInterface.LogDebug("DLP-MGM   Unexpected exception");
                return DlpReturnCode.DLP_SOCKET_OPEN_ERROR;
            }


            // GetStd can take tens of seconds, because of its 5 s pause before each try, before it
            // returns.
            if (GetStd() <= 0)
            {
                CrashReport = new Exception("DLP-MGM  Get standard error");
                UplinkInterface.LogDebug("DLP-MGM  Get standard error");
                return DlpReturnCode.DLP_STANDARD_ERROR;
            }
            if (EnableEvents() < 0)
            {
                CrashReport = new Exception("DLP-MGM Enable events error");
                UplinkInterface.LogDebug("DLP-MGM  Enable events error");
                return DlpReturnCode.DLP_DRIVER_ERROR;
            }
            if (SetTimer() <= 0)
            {
                CrashReport = new Exception("DLP-MGM  Timer setup error");
                UplinkInterface.LogDebug("DLP-MGM  Timer setup error");
                return DlpReturnCode.DLP_MGM_THREAD_ERROR;
            }
            return DlpReturnCode.DLP_OK;
        }


        /// <summary>
        /// Shuts down and closes the socket only when it reports connected; a socket that never
        /// connected is left alone. Close errors are logged and stored in CrashReport instead of
        /// thrown, so ThreadRun still logs its exit.
        /// </summary>
        public void End()
        {
            if (Sck.Connected)
            {
                try
                {
                    Sck.Shutdown(SocketShutdown.Both);
                    Sck.Close();
                }
                catch (Exception e)
                {
                    CrashReport = new Exception("Mgm socket close error");
                    UplinkInterface.LogError(e, "Mgm socket close error");
                }
            }
        }

        /// <summary>
        /// Turns a processed event into effects for the application. DLP_EMTUP may report a newly
        /// seen meter through MeterConnected, the registration-type events are logged, and the
        /// other known events are accepted with no action. Each known event ends with a 10 ms
        /// pause; unknown ones return at once after a log line.
        /// </summary>
        private void PushEvent(byte Event, Object data)
        {
            ushort Lsid = 0;

            switch ((ApiMgmPrimeEvents)Event)
            {
                case ApiMgmPrimeEvents.DLP_EMTUP:
                    // ProcessNodeInfoRequest also sends DLP_EMTUP with the integer 0 when it finds
                    // no nodes. That value is not a PrimeNode, so nothing is reported.
                    if(!(data is PrimeNode))
                    {
                        break;
                    }
                    SelmeVia.Communication.Plc.PrimeNode primenode = (SelmeVia.Communication.Plc.PrimeNode)data;
                    // An LSID of 0xffff is shown as 0.
                    Lsid = primenode.LSID == 0xffff ? (ushort)0 : primenode.LSID;
                    // Only nodes with a 4-32 address other than 0 and 65535 are treated as meters
                    // here.
                    if(primenode.cl432Adr != 0 && primenode.cl432Adr != 65535)
                    {
                        // ProcessNodeInfoRequest pushes this event before it calls Table.Update
                        // for the node, so this lookup by serial sees the table as it was before
                        // this report.
                        if(this.Table.GetNodeFromMeterId(primenode.SerNum, (byte)primenode.serNrLen) == null)
                        {
                            SelmeVia.Communication.Plc.MeterParams meterParams = new MeterParams();
                            meterParams.Connection.Address432 = primenode.cl432Adr;
                            // MeterID uses the first serNrLen bytes of SerNum.
                            meterParams.Connection.MeterID = System.Text.Encoding.UTF8.GetString(primenode.SerNum, 0, primenode.serNrLen);
                            meterParams.PrimeParams.Eui48 = primenode.Eui48;
                            meterParams.PrimeParams.Level = primenode.Level;
                            meterParams.PrimeParams.LNID = primenode.LNID;
                            meterParams.PrimeParams.LSID = primenode.LSID;
                            meterParams.PrimeParams.SID = primenode.SID;
                            UplinkInterface.MeterConnected(meterParams);
                        }
                        
                    }


                    break;

                case ApiMgmPrimeEvents.DLP_EVT_PRIME_DC_BEACONING_STARTED:
                    break;

                case ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_REG:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_DEREG:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_4_32_DEV_REG:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_4_32_DEV_DEREG:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_PROMOTED:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_SWITCH_DEMOTED:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_BLACKLISTED_NODE_REG_ATTEMPT:
                    // ProcessEvtMsg passes PrimeEvt for each of these ids, and the cast depends on
                    // that.
                    SelmeVia.Communication.Plc.PrimeNode prime = (SelmeVia.Communication.Plc.PrimeNode)data;
                    Lsid = prime.LSID == 0xffff ? (ushort)0 : prime.LSID;
                    UplinkInterface.LogDebug(String.Format("DLP-MGM  LN:{0},S:{1},LS:{2},LV:{3},E:{4:X},A:{5}", prime.LNID, prime.SID, Lsid,prime.Level, prime.Eui48,prime.cl432Adr));
                    break;

                case ApiMgmPrimeEvents.DLP_EVT_PRIME_UC_FW_UPG_SESSION_START:
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_UC_FW_UPG_SESSION_END:
                    break;

 
                case ApiMgmPrimeEvents.DLP_EVT_PRIME_GET_PIB_RESPONSE:
                    break;

                case ApiMgmPrimeEvents.DLP_EVT_BN_DSP_UNRESPONSIVE:
                    break;

                case ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_ERASE:
                    break;

                case ApiMgmPrimeEvents.DLP_EVT_PROXY_FULL:
                    break;

                default:
                    UplinkInterface.LogDebug("DLP-MGM  DLP-MGM Unknown event to process");
                    return;
            }

            // The pause follows every handled event, including each node during topology parsing.
            // Together with that loop's own 5 ms sleep, 100 nodes add at least 1.5 s.
            Thread.Sleep(10);
            return;
        }


        /// <summary>
        /// Parses one event message already in RxBuf. The payload at off must hold TLV 0x900, which
        /// must contain TLVs 0x902 (a 4-byte value), 0x61A (not empty) and 0x901 (a 2-byte event
        /// id). If any of these is absent or the wrong size, processing ends after a log line. The
        /// event id and the length of data TLV 0x903 then pick a handler, which fills a PrimeNode,
        /// PibCallback or PrimeFupEvent, updates Table where needed and calls PushEvent.
        /// </summary>
        private void ProcessEvtMsg(ushort off, ushort pyldLen)
        {
            int i = 0;
            // These are output slots reused across lookups: after each GetTlv, temp_len holds the
            // length of the value just found and evtLen its offset.
            ushort evtTlvLen = 0, evtLen = 0, offs = 0, temp_len = 0, valOffs = 0;
            ushort evtNr;
            PibCallback PibCback = (PibCallback)"ahoj tak tohle nechapu";
            PrimeNode PrimeEvt = new PrimeNode();
            PrimeFupEvent FupEvt = new PrimeFupEvent();

            // off is 4, the payload start after the message header, and pyldLen is the Len from
            // the polled header. GetTlv returns 0 when the tag is not found.
            if (MsgManager.GetTlv(off, RxBuf, pyldLen, 0x900, ref evtTlvLen, ref offs) == 0)
            {
                UplinkInterface.LogDebug("DLP-MGM  EVENT tlv not found");
                return;
            }

            if (MsgManager.GetTlv(offs, RxBuf, evtTlvLen, 0x902, ref temp_len, ref evtLen) == 0)
            {
                UplinkInterface.LogDebug("DLP-MGM  EVENT-NR tlv not found");
                return;
            }
            if (temp_len != 4)
            {
                UplinkInterface.LogDebug("DLP-MGM  Bad EVENT_NR_TLV length");
                return;
            }
            if (MsgManager.GetTlv(offs, RxBuf, evtTlvLen, 0x61A, ref temp_len, ref evtLen) == 0)
            {
                UplinkInterface.LogDebug("DLP-MGM  TIME tlv not found");
                return;
            }
            if (temp_len <= 0)
            {
                UplinkInterface.LogDebug("DLP-MGM  Time tlv length bad");
                return;
            }

            if (MsgManager.GetTlv(offs, RxBuf, evtTlvLen, 0x901, ref temp_len, ref evtLen) == 0)
            {
                UplinkInterface.LogDebug("DLP-MGM EVENT-ID tlv not found");
                return;
            }
            if (temp_len == 2)
            {
                evtNr = MsgManager.Ntohs(evtLen, RxBuf);
                // evtNr - 256 indexes PRIME_evtList; ids below 256 or past the end of the list are
                // logged in hex.
                if (evtNr >= 256 && evtNr - 256 < PRIME_evtList.Length)
                {
                    UplinkInterface.LogDebug(String.Format("DLP-MGM Event type: {0}", PRIME_evtList[evtNr - 256]));
                }
                else
                {
                    UplinkInterface.LogDebug(String.Format("DLP-MGM Event type: 0x{0:X}", evtNr));
                }
            }
            else
            {
                UplinkInterface.LogDebug("DLP-MGM  Bad EVENT_ID_TLV length");
                return;
            }

            // TLV 0x903 holds the event data. Its length in temp_len picks the branch below, and
            // its offset in evtLen together with that length bounds the per-event lookups.
            if (MsgManager.GetTlv(offs, RxBuf, evtTlvLen, 0x903, ref temp_len, ref evtLen) == 0)
            {
            }

            // Length 0 selects the events without data; of these, only 0x100 and 0x116 are passed
            // on.
            if (temp_len == 0)
            {
                switch (evtNr)
                {
                    case 0x100://DLP_EVT_PRIME_DC_BEACONING_STARTED
                        PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_DC_BEACONING_STARTED, null);
                        break;

                    case 0x116://DLP_EVT_BN_DSP_UNRESPONSIVE
                        UplinkInterface.LogInfo("DLP-MGM Major error - PLC DSP unresponsive");
                        PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_BN_DSP_UNRESPONSIVE, (Object)PrimeEvt);
                        break;

                    default:
                        UplinkInterface.LogDebug("DLP-MGM  Unsupported event with no data");
                        break;
                }
            }
            else
            {
                switch (evtNr)
                {

                    // offs held the 0x900 value offset, which is no longer needed. From here on it
                    // receives each lookup's value length, and valOffs the value offset. Remote is
                    // 1 when the response names a node by EUI-48 and 0 when it does not.
                    case 0x113://PRIME_EVT_TYPE_GET_PIB_RESPONSE
                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x603, ref offs, ref valOffs) > 0)
                        {
                            PibCback.Remote = 1;
                            if (offs == 6)
                            {
                                PibCback.Mac = 0;
                                for (i = 0; i < 6; i++)
                                {
                                    PibCback.Mac |= ((ulong)((ulong)RxBuf[valOffs + i] & 0x00000000000000FF)) << ((5 - i) * 8);
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  Bad EUI-48 TLV length");
                                return;
                            }
                        }
                        else
                        {
                            PibCback.Remote = 0;
                        }

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x626, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 2)
                            {
                                int ResultTmp1 = MsgManager.Ntohs(valOffs, RxBuf);
                                PibCback.PIB = (ushort)ResultTmp1;
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  Bad attribute id TLV length");
                                return;
                            }
                        }
                        // If TLV 0x621 is absent, nothing is pushed. Only 1-, 2- and 4-byte values
                        // are passed on; longer ones are logged and dropped.
                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x621, ref offs, ref valOffs) > 0)
                        {
                            ushort len_TMP2 = offs;
                            switch (len_TMP2)
                            {
                                case 1:
                                case 2:
                                case 4:
                                    // Exactly offs bytes are copied into PibCback.Value.
                                    Array.Copy(RxBuf, valOffs, PibCback.Value, 0, offs);
                                    PibCback.Len = (byte)offs;
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_GET_PIB_RESPONSE, (Object)PibCback);
                                    break;

                                default:
                                    UplinkInterface.LogInfo("DLP-MGM  !!!!!!!TODO dodelat ostatni PIB eventy!!!!!!!");
                                    UplinkInterface.LogInfo("DLP-MGM  !!!TODO - PIB response longer then 4 bytes!!!");
                                    break;
                            }
                        }
                        break;

                    case 0x101://PRIME_EVT_TYPE_NODE_REG
                        // A node registration needs the EUI-48 (6 bytes) and LNID, SID and level
                        // (2 bytes each). If any of these is absent or the wrong size, processing
                        // ends before the table is touched.
                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x603, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 6)
                            {
                                PrimeEvt.Eui48 = 0;
                                for (i = 0; i < 6; i++)
                                {
                                    PrimeEvt.Eui48 |= ((ulong)((ulong)RxBuf[valOffs + i] & 0x00000000000000FF)) << ((5 - i) * 8);
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv length bad");
                                return;
                            }

                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv not found");
                            return;
                        }

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x600, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 2)
                            {
                                PrimeEvt.LNID = MsgManager.Ntohs(valOffs, RxBuf);
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  LNID tlv length bad");
                                return;
                            }
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  LNID tlv not found");
                            return;
                        }

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x601, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 2)
                            {
                                PrimeEvt.SID = MsgManager.Ntohs(valOffs, RxBuf);
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  SID tlv length bad");
                                return;
                            }

                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  SID tlv not found");
                            return;
                        }

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x60C, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 2)
                            {
                                // Level arrives as 16 bits and only the low byte is kept.
                                PrimeEvt.Level = (byte)MsgManager.Ntohs(valOffs, RxBuf);
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  LEVEL tlv length bad");
                                return;
                            }
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  LEVEL tlv not found");
                            return;
                        }

                        UplinkInterface.LogDebug(String.Format("DLP-MGM Node {0:X} registration", PrimeEvt.Eui48));
                        // Table.Update runs before PushEvent, so the node is already in the table
                        // when the event is logged.
                        Table.Update(PrimeEvt);

                        PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_REG, (Object)PrimeEvt);

                        break;

                    case 0x109://PRIME_EVT_TYPE_NODE_PROMOTED
                    case 0x102://PRIME_EVT_TYPE_NODE_DEREG
                    case 0x10A://PRIME_EVT_TYPE_SWITCH_DEMOTED
                    case 0x111:
                    case 0x112:
                        // Only a promotion carries an LSID to read; the other ids in this group
                        // need only the EUI-48.
                        if (evtNr == 0x109)
                        {
                            if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x602, ref offs, ref valOffs) > 0)
                            {
                                if (offs == 2)
                                {
                                    PrimeEvt.LSID = MsgManager.Ntohs(valOffs, RxBuf);
                                }
                                else
                                {
                                    UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv length bad");
                                    return;
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  LSID tlv not found");
                                return;
                            }
                        }

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x603, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 6)
                            {
                                PrimeEvt.Eui48 = 0;
                                for (i = 0; i < 6; i++)
                                {
                                    PrimeEvt.Eui48 |= ((ulong)((ulong)RxBuf[valOffs + i] & 0x00000000000000FF)) << ((5 - i) * 8);
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv length bad");
                                return;
                            }
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv not found");
                            return;
                        }
                        // Deregistration, promotion and demotion are pushed only when the matching
                        // table method returns true. 0x111 is pushed as a blacklisted registration
                        // attempt and 0x112 as proxy full, without checking the table.
                        switch (evtNr)
                        {

                            case 0x102://PRIME_EVT_TYPE_NODE_DEREG
                                if (Table.DeregProcess(PrimeEvt))
                                {
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_DEREG, (Object)PrimeEvt);
                                }
                                break;

                            case 0x112:
                                PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PROXY_FULL, (Object)PrimeEvt);
                                break;

                            case 0x109://PRIME_EVT_TYPE_NODE_PROMOTED
                                if (Table.PromotedProcess(PrimeEvt))
                                {
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_NODE_PROMOTED, (Object)PrimeEvt);
                                }
                                break;

                            case 0x10A://PRIME_EVT_TYPE_SWITCH_DEMOTED
                                if (Table.DemotedProcess(PrimeEvt))
                                {
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_SWITCH_DEMOTED, (Object)PrimeEvt);
                                }
                                break;

                            case 0x111:
                                PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_BLACKLISTED_NODE_REG_ATTEMPT, (Object)PrimeEvt);
                                break;
                        }
                        return;

                    case 0x103://PRIME_EVT_TYPE_4_32_DEV_REG
                    case 0x104://PRIME_EVT_TYPE_4_32_DEV_DEREG
                        // Only a 4-32 registration reads the EUI-48 and the 4-32 address. A
                        // deregistration passes the table the serial fields read below, plus
                        // PrimeEvt's starting values.
                        if (evtNr == 0x103)
                        {
                            if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x603, ref offs, ref valOffs) > 0)
                            {
                                if (offs == 6)
                                {
                                    PrimeEvt.Eui48 = 0;
                                    for (i = 0; i < 6; i++)
                                    {
                                        PrimeEvt.Eui48 |= ((ulong)((ulong)RxBuf[valOffs + i] & 0x00000000000000FF)) << ((5 - i) * 8);
                                    }
                                }
                                else
                                {
                                    UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv length bad 4-32 reg");
                                    return;
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv not found in 4-32 reg");
                                return;
                            }

                            if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x611, ref offs, ref valOffs) > 0)
                            {
                                if (offs == 2)
                                {
                                    PrimeEvt.cl432Adr = MsgManager.Ntohs(valOffs, RxBuf);
                                }
                                else
                                {
                                    UplinkInterface.LogDebug("DLP-MGM  432 adr tlv length bad");
                                    return;
                                }
                            }
                            else
                            {
                                // An absent 4-32 address is only logged, and registration goes on
                                // with cl432Adr at PrimeEvt's starting value.
                                UplinkInterface.LogDebug("DLP-MGM  4-32 address not found in dev registration");
                            }
                        }

                        // SerNum starts as 16 filler bytes of 0x78. They remain when TLV 0x605 is
                        // absent, and serNrLen then keeps PrimeEvt's starting value.
                        for (i = 0; i < 16; i++)
                            PrimeEvt.SerNum[i] = (byte)0x78;

                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x605, ref offs, ref valOffs) > 0)
                        {
                            // Accepted serial lengths are 1 to 16 bytes; any other length ends
                            // processing.
                            if(offs <= 0 || offs >= 17)
                            {
                                UplinkInterface.LogDebug("DLP-MGM  432 adr tlv length bad");
                                return;
                            }
                            for (i = 0; i < offs; i++)
                            {
                                PrimeEvt.SerNum[i] = RxBuf[valOffs + i];
                                // A control character anywhere replaces the whole serial with 16
                                // filler bytes. Setting i and offs to 16 ends the copy loop and
                                // makes the zero fill and serNrLen below use 16.
                                if (Char.IsControl((char)PrimeEvt.SerNum[i]))
                                {
                                    UplinkInterface.LogInfo(String.Format("DLP-MGM  Non-printable byte {0} found in serial at position {1} - default serial will be inserted", PrimeEvt.SerNum[i], i));
                                    PrimeEvt.serNrLen = 16;

                                    i = 16;
                                    offs = 16;
                                    byte tmp;
                                    for (tmp = 0; tmp < 16; tmp++)
                                        PrimeEvt.SerNum[tmp] = (byte)0x78;
                                }
                            }
                            // Bytes from offs through index 16 are zeroed, so SerNum must hold at
                            // least 17 bytes. Example: the serial ABC leaves A, B and C at indexes
                            // 0 to 2, zeros at 3 to 16, and serNrLen 3.
                            i = offs;
                            for (; i < 17; i++)
                            {
                                PrimeEvt.SerNum[i] = 0x00;
                            }
                            PrimeEvt.serNrLen = offs;
                        }

                        switch (evtNr)
                        {

                            case 0x103://PRIME_EVT_TYPE_4_32_DEV_REG
                                if (Table.Reg432Process(PrimeEvt))
                                {
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_4_32_DEV_REG, (Object)PrimeEvt);
                                }
                                break;

                            case 0x104://PRIME_EVT_TYPE_4_32_DEV_DEREG
                                if (Table.Dereg432Process(PrimeEvt))
                                {
                                    PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_4_32_DEV_DEREG, (Object)PrimeEvt);
                                }
                                break;
                        }
                        return;

                    case 0x10B://PRIME_EVT_TYPE_UC_FW_UPG_SESSION_START
                        // A unicast upgrade start nests its fields inside TLV 0x440. Here offs
                        // receives that TLV's value length and valOffs its offset, and these two
                        // bound the inner lookups.
                        if (MsgManager.GetTlv(evtLen, RxBuf, temp_len, 0x440, ref offs, ref valOffs) > 0)
                        {
                            if (offs == 0)
                            {
                                UplinkInterface.LogDebug("DLP-MGM  bad FUP Tlv len");
                                return;
                            }
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP - MGM  FUP Tlv not found");
                            return;
                        }

                        ushort temp_len_1 = 0;
                        ushort fupOff = 0;

                        if (MsgManager.GetTlv(valOffs, RxBuf, offs, 0x603, ref temp_len_1, ref fupOff) > 0)
                        {
                            // The EUI-48 must be 6 bytes and is combined most significant byte
                            // first into FupEvt.eui48.
                            if (temp_len_1 == 6)
                            {
                                FupEvt.eui48 = 0;
                                for (i = 0; i < 6; i++)
                                {
                                    FupEvt.eui48 |= ((ulong)((ulong)RxBuf[i + fupOff] & 0x00000000000000FF)) << ((5 - i) * 8);
                                }
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv length bad");
                                return;
                            }
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM  EUI-48 tlv not found");
                            return;
                        }

                        if (MsgManager.GetTlv(valOffs, RxBuf, offs, 0x608, ref temp_len_1, ref fupOff) > 0)
                        {
                            if (temp_len_1 == 2)
                            {
                                // The page size goes into FupEvt.cnt; a wrong length is only
                                // logged and does not stop processing.
                                FupEvt.cnt = MsgManager.Ntohs(fupOff, RxBuf);
                            }
                            else
                            {
                                UplinkInterface.LogDebug("DLP-MGM  Bad Page size Tlv length");
                            }
                        }

                        if (MsgManager.GetTlv(valOffs, RxBuf, offs, 0x609, ref temp_len_1, ref fupOff) > 0)
                        {
                            if (temp_len_1 == 0)
                            {
                                UplinkInterface.LogDebug("DLP-MGM  FUP File name tlv length bad");
                                return;
                            }
                            else if (temp_len_1 < 42)
                            {
                                // Names shorter than 42 bytes are copied whole into FupEvt.FSM.
                                // Longer names keep their first 42 bytes, and the first byte is
                                // then set to 42.
                                Array.Copy(RxBuf, fupOff, FupEvt.FSM, 0, temp_len_1);
                            }
                            else
                            {
                                UplinkInterface.LogInfo("DLP-MGM  FUP file size name to long for PRIME_FUP_EVENT strings");
                                Array.Copy(RxBuf, fupOff, FupEvt.FSM, 0, 42);
                                FupEvt.FSM[0] = 42;
                                FupEvt.COMM[20] = 0;
                            }
                        }

                        // The event is pushed only for a MAC already in the node table.
                        if (Table.GetNodeFromMac(FupEvt.eui48) != null)
                        {
                            PushEvent((byte)ApiMgmPrimeEvents.DLP_EVT_PRIME_UC_FW_UPG_SESSION_START, (Object)FupEvt);
                        }

                        break;

                    case 0x10C://PRIME_EVT_TYPE_UC_FW_UPG_SESSION_END:
                        break;

                    default:
                        UplinkInterface.LogDebug("DLP-MGM unprocessed event");
                        break;
                }
            }

        }

        /// <summary>
        /// One wait step for the request methods. If the message now in RxBuf is an event (type
        /// 0x55) it is parsed; then the next message is polled with timeout 0 into MgmCl and RxBuf.
        /// The return is the poll result, so -666 reaches the caller's socket handling. A message
        /// of any other type is simply overwritten by that poll.
        /// </summary>
        private int ProcessGeneralMgmMessage(ref ProcessedHeader MgmCl)
        {
            byte MgmReq = MgmCl.Type;
            switch (MgmReq)
            {
                case 0x55://PRIME_MAC|PRIME_REQUEST, call back request
                    ProcessEvtMsg(4, MgmCl.Len);
                    break;

                default:
                    break;
            }

            return MsgManager.PollMsg(0, RxBuf, ref MgmCl, Sck, 0xffff);
        }


        /// <summary>
        /// Reads the whole node list with an empty 0x41 request and waits up to 10 s for the 0x41
        /// reply while handling events. It then walks TLV 0x400, which holds one 0x401 entry per
        /// node. Each entry that has an EUI-48 becomes a PrimeNode, is pushed as DLP_EMTUP and is
        /// then stored with Table.Update; an empty list clears the table. It returns -666 after
        /// InitThread on a dead socket, and otherwise the last send or poll result.
        /// </summary>
        private int ProcessNodeInfoRequest(ushort timeout)
        {
            byte len;
            int rc;
            ushort count = 0;
            ProcessedHeader MgmClient = new ProcessedHeader();

            len = MsgManager.BuildHdr(0x41, 0, TxBuf);

            rc = MsgManager.Send(0, len, TxBuf, Sck);

            if (rc <= 0)
            {
                if (!MsgManager.CheckSocket(Sck))
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket error in ProcessNodeInfoRequest - will restart mgm thread ");
                    InitThread();
                    return -666;
                }
                else
                {
                    UplinkInterface.LogDebug("DLP-MGM Socket ok in ProcessNodeInfoRequest - continue");
                    return rc;
                }
            }
            else
            {
                if (rc == len)
                {
                    // Loop passes 20, which gives a poll timeout argument of 20000.
                    rc = MsgManager.PollMsg((ushort)(1000 * timeout), RxBuf, ref MgmClient, Sck, 0xffff);
                    if (rc <= 0)
                    {
                        if (rc == -666)
                        {
                            UplinkInterface.LogDebug("DLP-MGM Critical socket error in Prime table check - will restart mgm thread ");
                            InitThread();
                        }
                        else
                        {
                            UplinkInterface.LogInfo("DLP-MGM  socket error during topology check request");
                        }
                        return rc;
                    }

                    Stopwatch stopWatch = Stopwatch.StartNew();

                    while (MgmClient.Type != 0x41 && stopWatch.ElapsedMilliseconds < 10000)
                    {
                        System.Threading.Thread.Sleep(5);
                        rc = ProcessGeneralMgmMessage(ref MgmClient);
                        if (rc < 0)
                        {
                            if (rc == -666)
                            {
                                UplinkInterface.LogDebug("DLP-MGM Critical socket error in show FUP status - will restart mgm thread ");
                                InitThread();
                            }
                            return rc;
                        }
                    }
                    // The reply type is checked from RxBuf[0]. If 10 s pass without a 0x41 reply,
                    // this branch is skipped and the method returns the last poll result.
                    if (RxBuf[0] == 0x41)
                    {
                        if (MgmClient.Len > 0)
                        {

                            UInt16 Offset1 = 0, Len1 = 0;

                            // Len1 is the number of list bytes still to read and Offset1 the start
                            // of the next entry.
                            if (MsgManager.GetTlv(4, RxBuf, MgmClient.Len, 0x400, ref Len1, ref Offset1) > 0)
                            {
                                // Each pass reads one 0x401 entry. The walk ends when Len1 reaches
                                // 0 or no further entry is found.
                                while (Len1 > 0)
                                {
                                    UInt16 IDX2 = 0, LEN2 = 0, EUI48_OFF = 0, SERIAL_OFF = 0;
                                    PrimeNode EmtTmp = new PrimeNode();


                                    System.Threading.Thread.Sleep(5);

                                    // IDX2 receives the entry's value length and LEN2 its offset.
                                    // In the same way, i and Len2 receive each field's length and
                                    // offset below.
                                    if (MsgManager.GetTlv(Offset1, RxBuf, Len1, 0x401, ref IDX2, ref LEN2) > 0)
                                    {

                                        UInt16 i = 0, Len2 = 0;

                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x600, ref i, ref Len2) > 0)
                                        {
                                            if (i == 2)
                                                EmtTmp.LNID = MsgManager.Ntohs(Len2, RxBuf);
                                        }
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x601, ref i, ref Len2) > 0)
                                        {
                                            if (i == 2)
                                                EmtTmp.SID = MsgManager.Ntohs(Len2, RxBuf);
                                        }
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x602, ref i, ref Len2) > 0)
                                        {
                                            if (i == 2)
                                                EmtTmp.LSID = MsgManager.Ntohs(Len2, RxBuf);
                                        }
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x603, ref i, ref Len2) > 0)
                                        {
                                            if (i == 6)
                                                EUI48_OFF = Len2;
                                        }
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x60c, ref i, ref Len2) > 0)
                                        {
                                            if (i == 2)
                                                EmtTmp.Level = (byte)MsgManager.Ntohs(Len2, RxBuf);
                                        }
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x611, ref i, ref Len2) > 0)
                                        {
                                            if (i == 2)
                                                EmtTmp.cl432Adr = MsgManager.Ntohs(Len2, RxBuf);
                                        }
                                        // The serial length is taken as sent and capped at 16
                                        // below.
                                        if (MsgManager.GetTlv(LEN2, RxBuf, IDX2, 0x605, ref i, ref Len2) > 0)
                                        {
                                            SERIAL_OFF = Len2;
                                            EmtTmp.serNrLen = i;
                                        }

                                        // EUI48_OFF stays 0 unless a 6-byte EUI-48 TLV was found,
                                        // so entries without one are logged and skipped.
                                        if ((EUI48_OFF != 0) && (EmtTmp.SID >= 0) && (EmtTmp.Level >= 0) && (EmtTmp.LNID >= 0))
                                        {

                                            EmtTmp.Eui48 = 0;
                                            for (i = 0; i < 6; i++)
                                            {

                                                EmtTmp.Eui48 |= ((ulong)((ulong)RxBuf[EUI48_OFF + i] & 0x00000000000000FF)) << ((5 - i) * 8);

                                            }

                                            if (EmtTmp.serNrLen >= 17)
                                            {
                                                EmtTmp.serNrLen = 16;
                                            }

                                            // A serial that contains a control character becomes
                                            // 16 filler bytes of 0x78 with serNrLen 16; otherwise
                                            // the bytes are copied as received.
                                            if (SERIAL_OFF != 0)
                                            {
                                                for (i = 0; i < EmtTmp.serNrLen; i++)
                                                {

                                                    if (Char.IsControl((char)RxBuf[SERIAL_OFF + i]) == false)
                                                    {
                                                        EmtTmp.SerNum[i] = RxBuf[SERIAL_OFF + i];
                                                    }
                                                    else
                                                    {
                                                        EmtTmp.serNrLen = 16;

                                                        i = 0;
                                                        for (; i < 17; i++)
                                                        {
                                                            EmtTmp.SerNum[i] = (byte)0x78;
                                                        }
                                                    }
                                                }
                                                i = EmtTmp.serNrLen;
                                                for (; i < 17; i++)
                                                {
                                                    EmtTmp.SerNum[EmtTmp.serNrLen] = 0;
                                                }

                                                EmtTmp.SerNum[EmtTmp.serNrLen] = 0;

                                            }
                                            else
                                            {
                                                // With no serial TLV the node keeps an empty serial.
                                                // GetMeters and the table copy in Loop then leave
                                                // its MeterID unset.
                                                EmtTmp.serNrLen = 0;
                                                i = 0;
                                                for (; i < 17; i++)
                                                {
                                                    EmtTmp.SerNum[i] = 0;
                                                }
                                            }

                                            count++;

                                            // PushEvent runs before Table.Update, so its lookup by
                                            // serial sees only nodes recorded earlier.
                                            PushEvent((byte)ApiMgmPrimeEvents.DLP_EMTUP, EmtTmp);
                                            Table.Update(EmtTmp);

                                        }
                                        else
                                        {
                                            UplinkInterface.LogInfo(String.Format("DLP-MGM  strange node parameters received eui_offset: {0}, SID: {1}, level: {2}, LNID: {3}.", EUI48_OFF, EmtTmp.SID, EmtTmp.Level, EmtTmp.LNID));
                                        }
                                        // Offset1 and Len1 move on by the 4-byte TLV header plus
                                        // the entry's value length. Example: with 120 bytes left
                                        // and an entry value of 36 bytes, 40 bytes are used and 80
                                        // remain.
                                        Offset1 += (ushort)(4 + IDX2);
                                        Len1 -= (ushort)(4 + IDX2);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        // Clearing the table here empties it before ProcessLostMeters runs in the
                        // same Loop pass.
                        if (count == 0)
                        {
                            //osetreni, pokud pri startu, nebo toku neni zadny uzel v siti, pak stejne GW musi toto oznamit GUI
                            //kdybi event nebyl, pak GUI netusi, ze je tu chyba, GW na to nekouka, protoze se nezmena ani SID ani LNID neni --> GUI chybu nevi!
                            PushEvent((byte)ApiMgmPrimeEvents.DLP_EMTUP, 0);
                            Table.Clear();
                            UplinkInterface.LogDebug("DLP-MGM  No Nodes in the network");
                        }
                    }
                    else
                    {
                        UplinkInterface.LogInfo("Active nodes reply was not received");
                    }


                }
                return rc;
            }
        }

        /// <summary>
        /// Removes nodes that have not been refreshed for 120 × TopologyCheckPeriod seconds,
        /// measured in DateTime ticks (10000000 per second) against one timestamp taken on entry.
        /// Example: a period of 5 ticks gives a limit of 600 s, two topology reads. For each
        /// removed node whose 4-32 address is not 65535, queued data requests are dropped and
        /// MeterDisconnected is called first. NodeTable stays locked throughout, and the loop runs
        /// over a ToList copy so Remove does not disturb it.
        /// </summary>
        private void ProcessLostMeters()
        {
            long timestamp = DateTime.Now.Ticks;

            UplinkInterface.LogDebug("DLP-MGM Process lost meters start.");
            Monitor.Enter(Table.NodeTable);
            try
            {
                UplinkInterface.LogDebug("DLP-MGM Process lost meters monitor entered.");
                foreach (SelmeVia.Communication.Plc.PrimeNode item in Table.NodeTable.ToList())
                {
                    // Entries whose Eui48 equals UInt64.MaxValue are never removed by age.
                    if (item.Eui48 != UInt64.MaxValue && timestamp - item.Timestamp > 120L * TopologyCheckPeriod * 10000000)
                    {
                        if (item.cl432Adr != 65535)
                        {
                            SelmeVia.Communication.Plc.MeterParams meterParams = new SelmeVia.Communication.Plc.MeterParams();
                            meterParams.Connection.Address432 = item.cl432Adr;
                            meterParams.Connection.MeterID = System.Text.Encoding.UTF8.GetString(item.SerNum, 0, item.serNrLen);
                            meterParams.PrimeParams.Eui48 = item.Eui48;
                            meterParams.PrimeParams.Level = item.Level;
                            meterParams.PrimeParams.LNID = item.LNID;
                            meterParams.PrimeParams.LSID = item.LSID;
                            meterParams.PrimeParams.SID = item.SID;
                            this.parent.DataReqQue_RemoveDisconnected(meterParams.Connection.Address432);
                            this.UplinkInterface.MeterDisconnected(meterParams);
                        }
                        Table.NodeTable.Remove(item);
                    }
                }
            }
            finally
            {
                Monitor.Exit(Table.NodeTable);
                UplinkInterface.LogDebug("DLP-MGM Process lost meters end.");
            }
        }

        /// <summary>
        /// One pass of the management thread. It polls one message (timeout 10000) and parses it if
        /// it is an event, dropping anything else. Then, in order, it runs a due topology read and
        /// lost-meter scan, serves a table request, and runs pending firmware-upgrade start and
        /// status requests. A -666 from any step means InitThread has already run, so the pass
        /// returns at once and ThreadRun sees TH_INIT.
        /// </summary>
        public void Loop()
        {
            int rc;

            ProcessedHeader MgmClient = new ProcessedHeader();


            // The 50 ms pause plus the poll set the pace of the loop, and so how soon requests
            // flagged in Requests are served.
            Thread.Sleep(50);
            rc = MsgManager.PollMsg(10000, RxBuf, ref MgmClient, Sck, 0xffff);
            if (rc <= 0)
            {
                // A result of -2 is not treated as an error here, as in GetStd.
                if (rc != -2)
                {
                    UplinkInterface.LogInfo(String.Format("DLP-MGM  Mgm poll error: {0}", rc));
                    if (rc == -666)
                    {
                        UplinkInterface.LogDebug("DLP-MGM Critical socket error in main loop - will restart mgm thread ");
                        InitThread();
                        return;
                    }
                    else
                    {
                        // A one-byte write from TxBuf is made before CheckSocket decides whether
                        // the socket can still be used.
                        MsgManager.Send(0, 1, TxBuf, Sck);

                        if (!MsgManager.CheckSocket(Sck))
                        {
                            UplinkInterface.LogDebug("DLP-MGM Socket error in Loop receive - will restart mgm thread ");
                            InitThread();
                            return;
                        }
                        else
                        {
                            UplinkInterface.LogDebug("DLP-MGM Socket ok in loop receive - continue");
                        }
                    }
                }
            }
            else
            {

                if (MgmClient.Type == 0x55 && MgmClient.Len > 0)
                {
                    ProcessEvtMsg(4, MgmClient.Len);
                }
                else
                {
                    // Messages other than events that arrive here match no pending request and are
                    // only logged.
                    UplinkInterface.LogInfo(String.Format("DLP -MGM  Some message is being dumped. type = {0:X}, length = {1}", MgmClient.Type, MgmClient.Len));
                }
            }
            // MgmReq.locked is cleared on every pass.
            if (Requests.MgmReq.locked > 0)
            {
                Requests.MgmReq.locked = 0;
            }


            // Due once the timer has counted TopologyCheckPeriod minutes since the last read;
            // right after InitThread the count already equals the period. A period of 0 makes
            // every pass do a topology read.
            if (Requests.ShowActiveNodesCount >= TopologyCheckPeriod)
            {
                Thread.Sleep(500);

                UplinkInterface.LogDebug("DLP-MGM Show active nodes start.");
                int ret;
                if ((ret = ProcessNodeInfoRequest(20)) < 0)
                {
                    UplinkInterface.LogInfo("Topology reading error - probably something with socket processing");

                    // After -666, InitThread has already cleared the table, so the lost-meter scan
                    // is skipped; after other errors it still runs.
                    if (ret == -666)
                    {
                        return;
                    }
                }
                // Runs even after a failed topology read, so nodes are removed by age when reads
                // keep failing.
                ProcessLostMeters();
                
                // The count restarts from this pass, not from the last timer tick.
                Requests.ShowActiveNodesCount = 0;
                UplinkInterface.LogDebug("DLP-MGM Show active nodes end.");
            }


            // Nothing else in this class reads ExportTableCount; it is only set back to 0 here
            // once it reaches 4.
            if (!(Requests.ExportTableCount < 4))
            {
                Requests.ExportTableCount = 0;
            }

            // TableRequest works as a small state machine. REQ_TRUE asks for a copy, which ends as
            // REQ_DONE or REQ_ERR. Any other non-idle state is set back to REQ_IDLE on the next
            // pass, so a caller has about one pass to see the result status.
            if (Requests.TableRequest != RequestStatus.REQ_IDLE)
            {
                ushort n = ushort.MaxValue;
                if (Requests.TableRequest != RequestStatus.REQ_TRUE)
                {
                    Requests.TableRequest = RequestStatus.REQ_IDLE;
                }
                else
                {

                    UplinkInterface.LogDebug("DLP-MGM Table request start.");
                    Monitor.Enter(Table.NodeTable);
                    try
                    {
                        UplinkInterface.LogDebug("DLP-MGM Table request monitor entered.");
                        n = (ushort)Table.NodeTable.Count;
                        // The array is sized from the count read under the lock and filled in
                        // table order.
                        Requests.Results.TableReqArray = new MeterParams[n];

                        ushort num = 0;
                        while (num < n)
                        {

                            Requests.Results.TableReqArray[num] = new MeterParams();
                            num++;

                        }
                        num = 0;

                        while (num < n)
                        {
                            // Serial fields are copied only for lengths 1 to 16; other entries
                            // keep the MeterParams defaults for Address432 and MeterID.
                            if (Table.NodeTable[num].serNrLen > 0 && Table.NodeTable[num].serNrLen < 17)
                            {
                                Requests.Results.TableReqArray[num].Connection.Address432 = Table.NodeTable[num].cl432Adr;
                                Requests.Results.TableReqArray[num].Connection.MeterID = System.Text.Encoding.ASCII.GetString(Table.NodeTable[num].SerNum, 0, Table.NodeTable[num].serNrLen);
                            }
                            Requests.Results.TableReqArray[num].PrimeParams.Eui48 = Table.NodeTable[num].Eui48;
                            Requests.Results.TableReqArray[num].PrimeParams.Level = Table.NodeTable[num].Level;
                            Requests.Results.TableReqArray[num].PrimeParams.LNID = Table.NodeTable[num].LNID;
                            Requests.Results.TableReqArray[num].PrimeParams.LSID = Table.NodeTable[num].LSID;
                            Requests.Results.TableReqArray[num].PrimeParams.SID = Table.NodeTable[num].SID;
                            num++;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(Table.NodeTable);
                        // n is still ushort.MaxValue only when the copy threw before the count was
                        // read. The exception still reaches ThreadRun after this block.
                        if(n == ushort.MaxValue)
                        {
                            Requests.TableRequest = RequestStatus.REQ_ERR;
                        }
                        else
                        {
                            Requests.TableRequest = RequestStatus.REQ_DONE;
                        }
                        UplinkInterface.LogDebug("DLP-MGM Table request end.");
                    }
                }
            }

            // An upgrade request always cancels first. The start runs only if the cancel returned
            // a positive result, and Results.FupUc becomes true only if the start did too.
            if (Requests.FupUcRequest)
            {
                Int32 TempRC = 0;
                Requests.Results.FupUc = false;

                if ((TempRC = CancelFuProc(100)) > 0)
                {

                    if ((TempRC = startFuProc(Requests.FupUcRequestData.FileName, Requests.FupUcRequestData.PageSize, Requests.FupUcRequestData.Eui48)) > 0)
                    {
                        Requests.Results.FupUc = true;
                    }
                    else
                    {
                        if (TempRC == -666)
                        {
                            // restart mgmt is already in FUP function
                            return;
                        }
                    }
                }
                else
                {
                    if (TempRC == -666)
                    {
                        // restart mgmt is already in FUP function
                        return;
                    }
                }
                // Reached for every result except -666, which leaves the request pending so it
                // runs again after the reconnect.
                Requests.FupUcRequest = false;
            }

            if (Requests.FupUcStatusRequest)
            {
                Int32 TempRC;
                if ((TempRC = ShowUcFuProc(30)) > 0)
                {
                }
                else
                {
                    // An Eui48 of 0 marks a failed status request for readers of FupUcStatus.
                    Requests.Results.FupUcStatus.Eui48 = 0;
                    if (TempRC == -666)
                    {
                        // restart mgmt is already in FUP function
                        return;
                    }

                }
                // As with the upgrade request, only -666 leaves the status request pending.
                Requests.FupUcStatusRequest = false;
            }
        }

        /// <summary>
        /// Thread body. TH_INIT sleeps ThreadInitSleep and tries Start up to five times, moving to
        /// TH_RUN on success or TH_END after the fifth failure. TH_RUN calls Loop until the state
        /// changes or a stop is requested. An exception from Loop ends the thread, while a switch
        /// to TH_INIT by InitThread goes back to connecting. On exit End closes the socket.
        /// </summary>
        public void ThreadRun()
        {
            try
            {
                byte retry = 0;
                System.Threading.Thread.Sleep(1);

                while (ThreadStatus < ThreadState.TH_END)
                {
                    System.Threading.Thread.Sleep(1);

                    switch (ThreadStatus)
                    {
                        case ThreadState.TH_INIT:
                            System.Threading.Thread.Sleep(ThreadInitSleep);

                            // No delay is added between tries here; Start waits inside GetStd only
                            // once the connect has succeeded.
                            for (retry = 0; retry < 5; retry++)
                            {

                                // The address and port are read from the static configuration on
                                // each try. An address that cannot be parsed throws outside Start
                                // and reaches the outer catch, which does not call End.
                                if (!(Start(IPAddress.Parse(PlcManagerPrimeTi.Config.Plc.DriverIp), PlcManagerPrimeTi.Config.Plc.MgmPort)))
                                {
                                    if (retry >= 4)
                                    {
                                        ThreadStatus = ThreadState.TH_END;
                                    }
                                }
                                else
                                {
                                    ThreadStatus = ThreadState.TH_RUN;
                                    break;
                                }
                            }
                            break;

                        // loop activity
                        case ThreadState.TH_RUN:
                            // StopThread is checked only in this loop, so a stop requested during
                            // TH_INIT takes effect after the connect succeeds, unless InitThread
                            // has set it back to false.
                            while (ThreadStatus == ThreadState.TH_RUN && !StopThread)
                            {
                                System.Threading.Thread.Sleep(1);
                                try
                                {
                                    Loop();
                                }
                                catch (Exception e)
                                {
                                    UplinkInterface.LogDebug("DLP-MGM   loop exception");
                                    CrashReport = e;
                                    ThreadStatus = ThreadState.TH_END;
                                }
                            }

                            // switch back to init was caused by socket restart
                            if (ThreadStatus == ThreadState.TH_INIT)
                            {
                                continue;
                            }

                            // Any other way out of the run loop, a stop request or a Loop
                            // exception, ends the thread.
                            ThreadStatus = ThreadState.TH_END;
                            break;

                    }

                }
                End();
                UplinkInterface.LogInfo("DLP-MGM  thread exiting");

            }
            catch (Exception Crash)
            {
                UplinkInterface.LogError(Crash, "DLP-MGM  crash");
            }

        }

        /// <summary>
        /// Builds the same copy as the table request in Loop, but on the caller's thread, and
        /// returns it directly. It also replaces Requests.Results.TableReqArray. An exception while
        /// copying is logged and yields null, and the lock is released in every case.
        /// </summary>
        public MeterParams[] GetMeters()
        {
            ushort TabLen = ushort.MaxValue;
            Monitor.Enter(Table.NodeTable);
            try
            {
                UplinkInterface.LogDebug("DLP-MGM Table request monitor entered.");
                TabLen = (ushort)Table.NodeTable.Count;
                Requests.Results.TableReqArray = new MeterParams[TabLen];

                ushort num = 0;
                while (num < TabLen)
                {
                    Requests.Results.TableReqArray[num] = new MeterParams();
                    num++;
                }
                num = 0;

                while (num < TabLen)
                {
                    // Entries with a serial length of 0 or above 16 keep the MeterParams defaults
                    // for the 4-32 address and MeterID.
                    if (Table.NodeTable[num].serNrLen > 0 && Table.NodeTable[num].serNrLen < 17)
                    {
                        Requests.Results.TableReqArray[num].Connection.Address432 = Table.NodeTable[num].cl432Adr;
                        Requests.Results.TableReqArray[num].Connection.MeterID = System.Text.Encoding.ASCII.GetString(Table.NodeTable[num].SerNum, 0, Table.NodeTable[num].serNrLen);
                    }
                    Requests.Results.TableReqArray[num].PrimeParams.Eui48 = Table.NodeTable[num].Eui48;
                    Requests.Results.TableReqArray[num].PrimeParams.Level = Table.NodeTable[num].Level;
                    Requests.Results.TableReqArray[num].PrimeParams.LNID = Table.NodeTable[num].LNID;
                    Requests.Results.TableReqArray[num].PrimeParams.LSID = Table.NodeTable[num].LSID;
                    Requests.Results.TableReqArray[num].PrimeParams.SID = Table.NodeTable[num].SID;
                    num++;
                }
                UplinkInterface.LogDebug("DLP-MGM Table request returns ok.");
                return Requests.Results.TableReqArray;
            }
            catch(Exception)
            {
                UplinkInterface.LogDebug("DLP-MGM Table request exception.");
                return null;
            }
            finally
            {
                Monitor.Exit(Table.NodeTable);
                UplinkInterface.LogDebug("DLP-MGM Table request end.");
            }

            
        }
        /// <summary>
        /// Forwards to TableManager.Get432Address; no NodeTable lock is taken at this level.
        /// </summary>
        public ushort? Get432Address(string serialNo)
        {
            return this.Table.Get432Address(serialNo);
        }

        /// <summary>
        /// Same forwarding for the reverse lookup by 4-32 address.
        /// </summary>
        public string GetSerialNo(ushort address432)
        {
            return this.Table.GetSerialNo(address432);
        }
    }
}
