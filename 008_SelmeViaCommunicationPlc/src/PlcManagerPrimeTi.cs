using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Net.Sockets;

namespace SelmeVia.Communication.Plc
{
	/// <summary>
	/// Owns a fixed five-slot data request queue shared by the uplink caller, the main loop and the
	/// data indication path. Queue state is guarded by dataQueMutex and the run and stop flags by
	/// mrdat.
	/// </summary>
	public class PlcManagerPrimeTi : IPlcManager, IDisposable
	{
		#region Private fields
		IPlcHeadEnd Uplink;
		MgmInterface Mgm;
		DatInterface Dat;
		static MainStatuses Status;
		/// <summary>
		/// Reset to zero by every data indication and by Start, and incremented once per
		/// DataRequest call, so it counts calls since the last indication.
		/// </summary>
		private int requestsWithoutResponse = 0; // requests are considered as "without response" right after DataReqTimedOut
		private bool requestsWithoutResponsesOccured = false;
		private uint sessionCount = 0; // numbers the data requests' session ids
		private object mrdat = new object();
		private PlcSetup setup = new PlcSetup();
		private bool noDataIndicationOccured = false;
		private Stopwatch missingDataIndicationStopwatch = new Stopwatch();
		
		#endregion
		
		#region Shared fields
		public ActionRequests Requests = new ActionRequests();
		public static Configuration Config;
		public Mutex dataQueMutex = new Mutex();
		
		#endregion

		#region constructor
		public PlcManagerPrimeTi() { }
		/// <summary>
		/// Finalizer path: only raises the stop flag and clears references, it does not dispose the
		/// mutex.
		/// </summary>
		~PlcManagerPrimeTi()
		{
			try { dispose(false); }
			catch { }
		}

		#endregion

		#region disposing
		protected bool disposed = false;

		public void Dispose()
		{
			try
			{
				dispose(true);
				GC.SuppressFinalize(this);
			}
			catch { }
		}

		/// <summary>
		/// Sets StopRequested under mrdat, then sleeps two seconds outside the lock so the main
		/// loop can see the flag before the fields are nulled. After this call Requests is null, so
		/// any later queue access throws.
		/// </summary>
		protected virtual void dispose(bool disposing)
		{
			if (!this.disposed)
			{
				Monitor.Enter(mrdat);

				try
				{
					if (PlcManagerPrimeTi.Status.bRunning)
					{
						Requests.StopRequested = true;
					}
				}
				finally
				{
					Monitor.Exit(mrdat);

					Thread.Sleep(2000);
				}
				
				if (disposing)
				{
					if (dataQueMutex != null) { dataQueMutex.Dispose(); }
				}

				Uplink = null; Mgm = null; Dat = null;
				setup = null; Requests = null; dataQueMutex = null;
				
				disposed = true;
			}
		}
		#endregion

		#region queue management procedures
		// initialize request queue (empty)
		public void DataReqQueInit()
		{
			int i;

			// Session 65535 marks a slot as free and 255 is the "no PID" value. The timeout of
			// 600000000 ticks is 60 seconds.
			for (i = 0; i < 5; i++)
			{
				Requests.DataRequests[i].Status = QueStatus.ST_READY;
				Requests.DataRequests[i].Session = 65535;
				Requests.DataRequests[i].ReceivedPid = 255;
				Requests.DataRequests[i].Adr = 0;
				Requests.DataRequests[i].TimeStamp = 0;
				Requests.DataRequests[i].Timeout = 600000000;
			}
			
		}

		// search for free record in request queue
		public byte DataReqQueueFree(ushort Adr, ushort PID)
		{
			byte res = 5;
			byte i;

			for (i = 0; i < 5; i++)
			{
				if (Requests.DataRequests[i].Session == 65535)
				{					
					// Keeps the lowest free index. Later slots are still scanned so the PID and
					// address conflict checks run on every occupied slot.
					if (res < 5)
					{
						// we got the first possible slot at the line before (we are at the end of que - nothing found)
					}
					else
					{
						res = i;
					}
				}
				else
				{
					// this record is not free
					// some slots are go free with messages so we at first have to check in timeout

					bool request_free = true;
					long time_now = DateTime.Now.Ticks;

					switch (Requests.DataRequests[i].Status)
					{
						case QueStatus.ST_READY:
							// timeouted - remove from que
							Requests.DataRequests[i].Session = 65535;
							Requests.DataRequests[i].ReceivedPid = 255;
							Requests.DataRequests[i].Adr = 0;
							Requests.DataRequests[i].TimeStamp = 0;
							Requests.DataRequests[i].Timeout = 600000000;

							Uplink.LogDebug("MINOR_ERR_LOG  DLP-QUE  Que slot READY but SID was set - error");

							if (res < 5)
							{
								// we got the first possible slot at the line before (we are at the end of que - nothing found)
							}
							else
							{
								res = i;
							}

							break;
						case QueStatus.ST_INSERTED:
						case QueStatus.ST_OCCUPIED:
							// check timeouts
							if ((ulong)(time_now - Requests.DataRequests[i].TimeStamp) > Requests.DataRequests[i].Timeout)
							{
								Uplink.LogDebug("DEBUG_LOG  DLPP-QUE  Que slot occupy timeout");

								// timeouted - remove from que
								Requests.DataRequests[i].Status = QueStatus.ST_READY;
								Requests.DataRequests[i].Session = 65535;
								Requests.DataRequests[i].ReceivedPid = 255;
								Requests.DataRequests[i].Adr = 0;
								Requests.DataRequests[i].TimeStamp = 0;
								Requests.DataRequests[i].Timeout = 600000000;

								if (res < 5)
								{
									// we got the first possible slot at the line before (we are at the end of que - nothing found)
								}
								else
								{
									res = i;
								}
							}
							else
							{
								// que is ok - slot not free for now (must wait for overall timeout)
								request_free = false;
							}

							break;
						case QueStatus.ST_LOCKED:
							// timeouted - remove from que
							if ((time_now - Requests.DataRequests[i].TimeStamp) > 100000000)
							{
								Uplink.LogDebug("DEBUG_LOG  DLPP-QUE  Que slot lock timeout");
								// timeouted - remove from que
								Requests.DataRequests[i].Status = QueStatus.ST_READY;
								Requests.DataRequests[i].Session = 65535;
								Requests.DataRequests[i].ReceivedPid = 255;
								Requests.DataRequests[i].Adr = 0;
								Requests.DataRequests[i].TimeStamp = 0;
								Requests.DataRequests[i].Timeout = 600000000;

								if (res < 5)
								{
									// we got the first possible slot at the line before (we are at the end of que - nothing found)
								}
								else
								{
									res = i;
								}
							}
							else
							{
								// que is ok - slot not free for now (must wait for overall timeout)
								request_free = false;
							}

							break;
						default:
							// error - bad state !!!!!!
							Uplink.LogDebug("DEBUG_LOG  DLPP-QUE  Que slot default sate - error");
							// timeouted - remove from que
							Requests.DataRequests[i].Status = QueStatus.ST_READY;
							Requests.DataRequests[i].Session = 65535;
							Requests.DataRequests[i].ReceivedPid = 255;
							Requests.DataRequests[i].Adr = 0;
							Requests.DataRequests[i].TimeStamp = 0;
							Requests.DataRequests[i].Timeout = 600000000;
							if (res < 5)
							{
								// we got the first possible slot at the line before (we are at the end of que - nothing found)
							}
							else
							{
								res = i;
							}

							break;
					}

					// A slot still in use blocks the request when it has the same PID with a
					// pending response, or the same meter address with any PID. A same-PID slot
					// already locked is freed for reuse.
					if (request_free == false)
					{
						// exam for same PID - as this is PID per endpoint process an maintains one request for destined EMeter
						if (Requests.DataRequests[i].ReceivedPid == PID)
						{
							if ((Requests.DataRequests[i].Adr == Adr) && (Requests.DataRequests[i].Status == QueStatus.ST_LOCKED))
							{
								// Returns the locked slot itself, overwriting a finished exchange
								// for the same PID and address.
								return i;	// we are locking same Adr, PID and state is locked (recently received the response at DAT module)...
							}

							// this slot can be freed if the response was already received
							if (Requests.DataRequests[i].Status == QueStatus.ST_LOCKED)
							{
								Requests.DataRequests[i].Status = QueStatus.ST_READY;
								Requests.DataRequests[i].Session = 65535;
								Requests.DataRequests[i].ReceivedPid = 255;
								Requests.DataRequests[i].Adr = 0;
								Requests.DataRequests[i].TimeStamp = 0;
								Requests.DataRequests[i].Timeout = 600000000;

								if (res < 5)
								{
									// we got the first possible slot at the line before (we are at the end of que - nothing found)
								}
								else
								{
									res = i;
								}
							}
							else
							{
								// this PID process still waits for response - cannot release slot - que is occupied
								Uplink.LogDebug("COMM_LOG  DLP-QUE  Que occupied (waiting for response) for same PID and different Adr");

								return 5;
							}
						}
						if (Requests.DataRequests[i].Adr == Adr)
						{
							// another process started communication with my EMeter - cannot release slot - que is occupied
							Uplink.LogDebug("COMM_LOG  DLP-QUE  Que locked for different PID accessing locked Adr");

							return 5;
						}
					}
				}
			}

			return res;
		}

		// add (or update) control data for slot in que
		private void DataReqQue_InsertControlOverhead(byte slot, byte pid, ushort sid, ushort adr, ulong timeout)
		{
			if (slot >= 5)
			{
				// error - bad slot number!
				return;
			}

			Requests.DataRequests[slot].ReceivedPid = pid;
			Requests.DataRequests[slot].Session = sid;
			Requests.DataRequests[slot].Adr = adr;
			Requests.DataRequests[slot].TimeStamp = DateTime.Now.Ticks;
			Requests.DataRequests[slot].Status = QueStatus.ST_INSERTED;
			Requests.DataRequests[slot].Timeout = timeout;
		}

		// add (or update) DATA CONFIRM data for slot in que
		private void DataReqQue_InsertDataOverhead(byte slot, DataRequestPayload payload)
		{
			Requests.DataRequests[slot].Payload.dadr = payload.dadr;
			Requests.DataRequests[slot].Payload.dsap = payload.dsap;
			Requests.DataRequests[slot].Payload.lsap = payload.lsap;
			Requests.DataRequests[slot].Payload.length = payload.length;
			//data can be copied later
			
		}

		// delete record from que
		private void DataReqQue_Delete(byte slot)
		{
			if (slot >= 5)
			{
				// error - bad slot number
				return;
			}

			Requests.DataRequests[slot].Status = QueStatus.ST_READY;
			Requests.DataRequests[slot].Session = 65535;
			Requests.DataRequests[slot].ReceivedPid = 255;
			Requests.DataRequests[slot].Adr = 0;
			Requests.DataRequests[slot].TimeStamp = 0;
			Requests.DataRequests[slot].Timeout = 600000000;

		}

		/// <summary>
		/// Matches on Payload.dadr, which freed slots do not clear, so a stale slot may still
		/// match. Returns 255 when nothing matches or the mutex is not taken within 1 s.
		/// </summary>
		public byte DataReqQue_GetPidFromAdr(ushort adr)
		{
			bool locked = dataQueMutex.WaitOne(1000);
			if (locked)
			{
				try
				{
					byte i;

					for (i = 0; i < 5; i++)
					{
						if (Requests.DataRequests[i].Payload.dadr == adr)
						{
							return Requests.DataRequests[i].ReceivedPid;
						}
					}

					return 255;
				}
				finally
				{
					dataQueMutex.ReleaseMutex();
				}
			}
			else
			{
				Uplink.LogInfo("GetPidFromAdr errror - mutex locked - cannot access DataRequest structures");
				return 255;
			}
		}

		/// <summary>
		/// Returns 255 when no slot has this session or the mutex is not taken within 1 s. A sid of
		/// 65535 matches the first free slot.
		/// </summary>
		public byte DataReqQue_GetPid(uint sid)
		{

			bool locked = dataQueMutex.WaitOne(1000);
			if (locked)
			{
				try
				{
					byte i;

					for (i = 0; i < 5; i++)
					{
						if (Requests.DataRequests[i].Session == sid)
						{
							return Requests.DataRequests[i].ReceivedPid;
						}
					}

					return 255;
				}
				finally
				{
					dataQueMutex.ReleaseMutex();
				}
			}
			else
			{
				Uplink.LogInfo("GetPid errror - mutex locked - cannot access DataRequest structures");
				return 255;
			}
		}


		/// <summary>
		/// Frees every slot addressed to the meter, whatever its state.
		/// </summary>
		public void DataReqQue_RemoveDisconnected(ushort adr)
		{
			bool locked = dataQueMutex.WaitOne(1000);
			if (locked)
			{
				try
				{
					for (byte i = 0; i < 5; i++)
					{
						if (Requests.DataRequests[i].Adr == adr)
						{
							Requests.DataRequests[i].Status = QueStatus.ST_READY;
							Requests.DataRequests[i].Session = 65535;
							Requests.DataRequests[i].ReceivedPid = 255;
							Requests.DataRequests[i].Adr = 0;
							Requests.DataRequests[i].TimeStamp = 0;
							Requests.DataRequests[i].Timeout = 600000000;
						}
					}
				}
				finally
				{
					dataQueMutex.ReleaseMutex();
				}
			}
			else
			{
				Uplink.LogInfo("RemoveDisconnected error - mutex locked - cannot access DataRequest structures");
			}
		}
		#endregion
		
		#region private methods

        // init communication status
        public void IdleInit()
        {
            //init dlp and plc config structures to default values
            Config.Plc.Driverestart = false;
            Config.Plc.DriverMac = ConfigConstants.DEF_PLC_MAC;
            Config.Plc.DriverIp = ConfigConstants.DEF_SOCK_ADR;
            Config.Plc.DriverPath = ConfigConstants.DEF_PLC_PATH;
            Config.Plc.DriverBin = ConfigConstants.DEF_PLC_BIN;
            Config.Plc.DriverDev = ConfigConstants.DEF_PLC_DEV;
            Config.Plc.MgmPort = ConfigConstants.DEF_MGM_PORT;
            Config.Plc.DatPort = ConfigConstants.DEF_DAT_PORT;
            Config.Dlp.TopologyExportPeriod = ConfigConstants.DEF_TPL_PERIOD;
            Config.Dlp.TopologyCheckPeriod = ConfigConstants.DEF_TPL_PERIOD;
            
			// disposing flag
			disposed = false;

			Monitor.Enter(mrdat);

			try
			{
				// runnning flag - thread anchor
				PlcManagerPrimeTi.Status.bRunning = true;

				// not stop immediatelly
				Requests.StopRequested = false;

				// process status
				PlcManagerPrimeTi.Status.main_status = thread_statuses.ST_IDLE;
			}
			finally
			{
				Monitor.Exit(mrdat);
			}


			PlcManagerPrimeTi.Status.mgm_status = thread_statuses.ST_IDLE;
			PlcManagerPrimeTi.Status.dat_status = thread_statuses.ST_IDLE;

			// destination PLC module status
			PlcManagerPrimeTi.Status.child_exit_status = 0;

			//init query que to empty status
			DataReqQueInit();
		}

        /// <summary>
        /// Only non-null or non-zero setup values override the defaults set in IdleInit, so
        /// IdleInit must run first.
        /// </summary>
        public static bool ProcessArguments(PlcSetup args)
        {
            if (args.DriverRestartReq) Config.Plc.Driverestart = true;
            if (args.DriverIp != null) Config.Plc.DriverIp = args.DriverIp;
            if (args.DriverBin != null) Config.Plc.DriverBin = args.DriverBin;
            if (args.DriverPath != null) Config.Plc.DriverPath = args.DriverPath;
            if (args.DriverDevice != null) Config.Plc.DriverDev = args.DriverDevice;
            if (args.DriverMAC != null) Config.Plc.DriverMac = args.DriverMAC;
            if (args.TopologyPeriod != 0) Config.Dlp.TopologyCheckPeriod = args.TopologyPeriod;
            if (args.DriverMgmPort != 0) Config.Plc.MgmPort = (ushort)args.DriverMgmPort;
            if (args.DriverDatPort != 0) Config.Plc.DatPort = (ushort)args.DriverDatPort;

            return true;
        }
        
		      
		// main thread code
		public void PrimeRun()
		{
			try
			{
                // reset PLC module if required
				if (Config.Plc.Driverestart) 
                {	
					try {
                        // kill previous driver if exists
                        Process.Start("killall", ConfigConstants.DEF_PLC_BIN);

                        // reset module
                        Uplink.LogInfo("Reset PRIME module");

                        // The reset line is driven by writing the GPIO value file directly.
                        File.WriteAllText("/sys/class/gpio/gpio65/value", "0");

                        Uplink.LogInfo("Module OFF");
                        Thread.Sleep(3000);

                        // wake up PLC module again
                        Uplink.LogInfo("Wake up PRIME module");

                        File.WriteAllText("/sys/class/gpio/gpio65/value", "1");

                        Uplink.LogInfo("Module ON");
                        Thread.Sleep(3000);

                        // start normal execution
                        Process.Start(Path.Combine(Config.Plc.DriverPath, Config.Plc.DriverBin), String.Format("-d -c{0} -e{1}", Config.Plc.DriverDev, Config.Plc.DriverMac));

                        Uplink.LogInfo("PDC running");
                    }
                    catch (Exception e) {
                        Uplink.LogError(e, "Module reseting error");
                    }
                }

				
				// start of business logic

				Monitor.Enter(mrdat);

				try
				{
					// status of main thread
					PlcManagerPrimeTi.Status.main_status = thread_statuses.ST_RUNNING;
				}
				finally
				{
					Monitor.Exit(mrdat);
				}
				
				
				#region SELECT INTERFACE
				// start communication
				Thread mgm_thread = new Thread(new ThreadStart(Mgm.ThreadRun));
				mgm_thread.Start();

				Thread dat_thread = new Thread(new ThreadStart(Dat.ThreadRun));
				dat_thread.Start();
				#endregion

				// crash report
				Exception main_crash = new Exception("");

				bool stopRequestedFlag = false;
				Monitor.Enter(mrdat);
				try
				{
					stopRequestedFlag = Requests.StopRequested;
				}
				finally
				{
					Monitor.Exit(mrdat);
				}

				// The warning flags log only on state changes, so a persistent condition is logged
				// once and not every 100 ms.
				while (stopRequestedFlag == false)
				{
					if (setup.MaxRequestsWithoutResponse > 0)
					{
						if (GetRequestsWithoutResponse() > setup.MaxRequestsWithoutResponse)
						{
							if (!requestsWithoutResponsesOccured)
								Uplink.LogInfo(String.Format("Warning: Maximal count of requests without response reached ({0})", setup.MaxRequestsWithoutResponse));

							requestsWithoutResponsesOccured = true;
						}
						else
						{
							if (requestsWithoutResponsesOccured)
								Uplink.LogInfo("Info: Maximal count of requests without response event cleared");

							requestsWithoutResponsesOccured = false;
						}
					}

					if (setup.MaxHoursWithoutDataIndication > 0)
					{
						if (GetHoursWithoutDataIndication() > setup.MaxHoursWithoutDataIndication)
						{
							if (!noDataIndicationOccured)
								Uplink.LogInfo(String.Format("Warning: Maximal count of hours without data indication ({0})", setup.MaxHoursWithoutDataIndication));

							noDataIndicationOccured = true;
						}
						else
						{
							if (noDataIndicationOccured)
								Uplink.LogInfo("Info: Maximal count of hours without data indication event cleared");

							noDataIndicationOccured = false;
						}
					}

					if ((PlcManagerPrimeTi.Status.child_exit_status == 0) && dat_thread.IsAlive && mgm_thread.IsAlive)
					{
						// all is good, we don't have to do anything at least until thread is alive and no SIGCHLD is delivered
					}
					else
					{
						// something happens - we must determine what
						if (PlcManagerPrimeTi.Status.child_exit_status != 0)
						{
							// child (PLC driver) has exited - main has crash...
							main_crash = new Exception("DLP-GEN  !!!!PLC driver crashed");
							break;
						}
						else if (!mgm_thread.IsAlive)
						{
							// one of the threads has crash!
							main_crash = new Exception("DLP-MGM " + Mgm.CrashReport.Message, Mgm.CrashReport);
							break;
						}
						else if (!dat_thread.IsAlive)
						{
							// data thread has crash!
							main_crash = new Exception("DLP-DAT " + Dat.CrashReport.Message, Dat.CrashReport);
							break;
						}
					}

					Thread.Sleep(100);

					// send all pending DATA REQUEST
					bool locked = dataQueMutex.WaitOne(1000);
					if (locked)
					{
						try
						{
							// Only inserted slots are sent. Sending moves a slot to occupied or
							// frees it, so each request is sent once.
							for (byte i = 0; i < 5; i++)
							{
								if (Requests.DataRequests[i].Status == QueStatus.ST_INSERTED)
								{
									ProcessDataRequest(i);
								}
							}
						}
						finally
						{
							dataQueMutex.ReleaseMutex();
						}
					}
					else
					{
						Uplink.LogDebug("Cannot access Data req structures");
					}

					Monitor.Enter(mrdat);
					try
					{
						stopRequestedFlag = Requests.StopRequested;
					}
					finally
					{
						Monitor.Exit(mrdat);
					}
				}

				Monitor.Enter(mrdat);
				try
				{
					//if STOP was requested everything will exit gently - no crash message
					if (!Requests.StopRequested)
					{
						Uplink.LogError(main_crash, "Everything will be stopped because of thread crash");
					}
				}
				finally
				{
					Monitor.Exit(mrdat);
				}

				// we have got signal to shutdown
				// close all subthreads
				if (mgm_thread.IsAlive)
				{
					Mgm.RequestStop();
					mgm_thread.Join();
					Uplink.LogDebug("Mgm thread terminated");
				}

				if (dat_thread.IsAlive)
				{
					Dat.RequestStop();
					dat_thread.Join();
					Uplink.LogDebug("Dat thread terminated");
				}
				
				Monitor.Enter(mrdat);
				try
				{
					PlcManagerPrimeTi.Status.main_status = thread_statuses.ST_FINISHED;
					PlcManagerPrimeTi.Status.bRunning = false; //thread statuses - thread anchor
				}
				finally
				{
					Monitor.Exit(mrdat);
				}

				Thread.Sleep(10);

				// if stop was not requested - notify uplink
				if (Requests.StopRequested == false)
				{
					Uplink.ManagerFailure(main_crash);
				}
			}
			catch (Exception main_crash)
			{
				// "can't happened"
				if (Uplink != null)
					Uplink.LogError(main_crash, "Main thread crash");
			}
		}
		
		/// <summary>
		/// Caller must hold dataQueMutex. A send counts as successful only when the driver reports
		/// exactly Payload.length bytes written; otherwise the slot is freed without a confirm.
		/// </summary>
		public void ProcessDataRequest(byte QueSlot)
		{
			TxResult ret;

			// check if we are authenticated and whether we can send data to the EMeter
			ret = Mgm.ReadyToSend(Requests.DataRequests[QueSlot].Adr);

			if (ret == TxResult.DataOk)
			{
				// send command to PLC module
				int res = Dat.DataRequest(Requests.DataRequests[QueSlot].Payload, Requests.DataRequests[QueSlot].Session, Requests.DataRequests[QueSlot].ReceivedPid);

				// process deletion/transmission result
				// que must be locked at previous caller
				if (res == Requests.DataRequests[QueSlot].Payload.length)
				{
					// Send Data request confirm
					Uplink.DataConfirm(Requests.DataRequests[QueSlot].ReceivedPid, Requests.DataRequests[QueSlot].Payload.dsap, Requests.DataRequests[QueSlot].Payload.lsap, Requests.DataRequests[QueSlot].Payload.dadr, TxResult.DataSent);

					Requests.DataRequests[QueSlot].Status = QueStatus.ST_OCCUPIED;  // wait for overall timeout or response
					Requests.DataRequests[QueSlot].TimeStamp = DateTime.Now.Ticks;  // count waiting
				}
				else
				{
					DataReqQue_Delete(QueSlot);
				}
			}
			else
			{
				// que must be locked at previous caller
				Uplink.DataConfirm(Requests.DataRequests[QueSlot].ReceivedPid, Requests.DataRequests[QueSlot].Payload.dsap, Requests.DataRequests[QueSlot].Payload.lsap, Requests.DataRequests[QueSlot].Payload.dadr, ret);

				// automatically remove request from que because initiator errors are not in this case handled via timeout...
				DataReqQue_Delete(QueSlot);
			}

		}

		// unwrap 432 data request header
		private TxResult Unwrap432DataReqHeader(byte[] buffer, ref DataRequestPayload temp)
		{
			temp.dsap = buffer[0];
			temp.lsap = buffer[1];
			temp.dadr = (ushort)(((0xff & buffer[2]) << 8) | (0xff & buffer[3]));

            // Unsupported lsap values are answered as medium busy, not as a parameter error.
            if (temp.lsap == 1 || temp.lsap == 2 || temp.lsap == 3 
                || temp.lsap == 16)
            {
                temp.length = (ushort)(((0xff & buffer[4]) << 8) | (0xff & buffer[5]));

                if (temp.length > 1024 || temp.length + 7 > buffer.Length)
                    return TxResult.InvlaidSize;

                temp.con_class = buffer[6 + temp.length];

                return TxResult.DataOk;
            }
            else
                return TxResult.QueBusy;

			
		}
		
		#endregion

		#region Interface calls (public methods)

		// start manager with its threads
		public void Start(PlcSetup Setup, IPlcHeadEnd Interface)
		{
			requestsWithoutResponsesOccured = false;
			Interlocked.Exchange(ref requestsWithoutResponse, 0);
			noDataIndicationOccured = false;
			missingDataIndicationStopwatch.Start();

			Uplink = Interface;
			setup = Setup;

			IdleInit();
			ProcessArguments(setup);

			Mgm = new MgmInterface(Uplink, Config.Dlp.TopologyCheckPeriod, Setup, this);
			Dat = new DatInterface(Uplink, this, Setup);

			Thread main_thread = new Thread(new ThreadStart(PrimeRun));
			main_thread.Start();

			// Waits only until the main thread has started, not until the driver or the child
			// threads are ready.
			while (!main_thread.IsAlive)
			{
				Thread.Sleep(10);
			}
		}

		// request stop and wait until main thread finishes
		public void Stop()
		{
			thread_statuses main_status;
			bool running = true;

			Monitor.Enter(mrdat);
			try
			{
				main_status = PlcManagerPrimeTi.Status.main_status;
			}
			finally
			{
				Monitor.Exit(mrdat);
			}

			if (main_status == thread_statuses.ST_RUNNING)
			{
				Monitor.Enter(mrdat);
				try
				{
					Requests.StopRequested = true;
				}
				finally
				{
					Monitor.Exit(mrdat);
				}

				Uplink.LogDebug("Waiting until main thread stops everything");

				byte count = 0;
				while ((count < 250) && running)
				{
					Monitor.Enter(mrdat);
					try
					{
						running = PlcManagerPrimeTi.Status.bRunning;
					}
					finally
					{
						Monitor.Exit(mrdat);
					}

					Thread.Sleep(100);
					count++;
				}

				Uplink.LogDebug("DLP-GEN  PlcManagerPrimeTi ending");
			}
			else
			{
				Exception e = new Exception("Error - main PlcManagerPrime thread not running - Cannot call Stop");
				Uplink.LogError(e, "Error - main PlcManagerPrime thread not running - Cannot call Stop");
			}
		}

        //to be called from client (up-link interface) to request sending data 
        public void DataRequest(byte processID, byte[] Data, Int32 timeout)
        {
            // Each request gets its own session id, which the confirm carries back; 65535 marks a free slot.
            ushort sid = (ushort)(Interlocked.Increment(ref sessionCount) % 65535);
            TxResult ret;
            DataRequestPayload header;
			header = new DataRequestPayload();

			// Counted before validation, so rejected requests also raise the missing-response
			// count.
			Interlocked.Increment(ref requestsWithoutResponse);

            if ((ret = Unwrap432DataReqHeader(Data, ref header)) != TxResult.DataOk)
            {
				Uplink.DataConfirm(processID, header.dsap, header.lsap, header.dadr, ret);
            }
            else
            {
                string s_data = BitConverter.ToString(Data, 6, header.length);     // data in printable way
				Uplink.LogDebug(String.Format("Data reguest: len: {0}, Ssap: {1}, Dsap: {2}, Adr: {3}, data:" + s_data, header.length, header.lsap, header.dsap, header.dadr));


                bool locked = dataQueMutex.WaitOne(1000);
                if (locked)
                {
                    try
                    {
                        byte return_addr;

                        if ((return_addr = DataReqQueueFree(header.dadr, processID)) < 5)
                        {
                            // The timeout is in milliseconds and must be over 10 s. One second is
                            // taken off and the rest is converted to ticks. Example: 30000 ms
                            // gives 29000 × 10000 = 290000000 ticks.
                            if (timeout > 10000)
                            {
                                DataReqQue_InsertControlOverhead(return_addr, processID, sid, header.dadr, (ulong)((timeout - 1000) * 10000L));
                                DataReqQue_InsertDataOverhead(return_addr, header);
                                System.Array.Copy(Data, 6, Requests.DataRequests[return_addr].Payload.data, 0, header.length);
                            }
                            else
                            {
                                Uplink.DataConfirm(processID, header.dsap, header.lsap, header.dadr, TxResult.InvlaidSize);
                            }
                        }
                        else
                        {
                            Uplink.LogDebug("MINOR_ERR_LOG  DLP-QUE  Data request queue is not ready for sending");

                            Uplink.DataConfirm(processID, header.dsap, header.lsap, header.dadr, TxResult.QueBusy);
                        }
                    }
                    finally
                    {
                        dataQueMutex.ReleaseMutex();
                    }
                }
                else
                {
                    Uplink.LogDebug("mutex locked - cannot access DataRequest structures");
                    Uplink.LogInfo("DataReq - mutex locked - cannot access DataRequest structures");

                    Uplink.DataConfirm(processID, header.dsap, header.lsap, header.dadr, TxResult.MutexBusy);
                }
            }
        }

		#region Get EMeter list
		/* table construction
		 * here we are using PLC mediation adapter - with lost of features
		*/

		// return all EMeters with attributes
		public MeterParams[] GetMeters()
		{
			Uplink.LogDebug("DLP-GEN Table request called.");

			// Topology expt is generated asynchronously - by internal wake up in MGM module
			return Mgm.GetMeters();
		}
		#endregion

		// data indication received from other module (accessed from other module's thread)
		// but we have to communicate with StartUP module...
		// so make transitions instantly at event driven level - NOT continuously, otherwise we could block DLDB thread...
		// all DataRequest structures checks and changes are PROTECTED via mutex
		public void DataIndication(byte DSAP, byte LSAP, ushort DestinationAddress, ushort SourceAddress, ushort length, Byte[] data)
		{
			byte i = 0;
			// substate is separeted into another variable to eliminate occassion when primary state will be changed but not substate
			byte state = 0;

			Interlocked.Exchange(ref requestsWithoutResponse, 0);
			missingDataIndicationStopwatch.Restart();

			Stopwatch sw = Stopwatch.StartNew();
			while ((state == 0) && (sw.ElapsedMilliseconds < 10000))
			{
				Thread.Sleep(1);
				bool locked = dataQueMutex.WaitOne(1000);
				if (locked)
				{
					try
					{
						for (i = 0; i < 5; i++)
						{
							if ((Requests.DataRequests[i].Adr == SourceAddress) && (Requests.DataRequests[i].Status == QueStatus.ST_OCCUPIED))
							{
								// que must be LOCKED
								Requests.DataRequests[i].Status = QueStatus.ST_LOCKED;
								Requests.DataRequests[i].TimeStamp = DateTime.Now.Ticks;
								state = 1;
								break;
							}
						}

						if (state == 0) state = 2; // slot not found
					}
					finally
					{
						dataQueMutex.ReleaseMutex();
					}
					return;
				}
				else
				{
					// mutex locked - we cannot access to dataQue
					Uplink.LogInfo("DataIndication lost - mutex locked - cannot access DataRequest structures");
				}
			}
		}

		public ushort? Get432Address(string serialNo)
		{
			return Mgm.Get432Address(serialNo);
		}

		public string GetSerialNo(ushort address432)
		{
			return Mgm.GetSerialNo(address432);
		}

		public int GetRequestsWithoutResponse()
		{
			return requestsWithoutResponse;
		}

		public long GetHoursWithoutDataIndication()
		{
			// Rounds down to whole hours, so under an hour without an indication reports 0.
			return missingDataIndicationStopwatch.ElapsedMilliseconds / (1000 * 3600);
		}

		/// <summary>
		/// Hands the request to the MGM thread through flags and polls up to 10 s for the request
		/// flag to clear. On timeout it returns whatever result flag is set. Returns false at once
		/// if a request is already pending.
		/// </summary>
		public bool StartUnicastFup(FupInfo FUP)
		{
			if (Mgm.Requests.FupUcRequest == false)
			{
				Mgm.Requests.FupUcRequestData.Eui48 = FUP.Eui48;
				Mgm.Requests.FupUcRequestData.FileName = FUP.FileName;
				Mgm.Requests.FupUcRequestData.PageSize = FUP.PageSize;
				Mgm.Requests.FupUcRequest = true;
				Mgm.Requests.Results.FupUc = false;

				var sw = Stopwatch.StartNew();
				while (Mgm.Requests.FupUcRequest && (sw.ElapsedMilliseconds < 10000))
				{
					Thread.Sleep(10);
				}

				return Mgm.Requests.Results.FupUc;
			}

			return false;
		}

		/// <summary>
		/// Returns null while an earlier status request is pending. On timeout it returns the
		/// result with Eui48 still 0.
		/// </summary>
		public FupStatus GettUnicastFupStatus()
		{
			FupStatus retVal = new FupStatus();
			if (Mgm.Requests.FupUcStatusRequest == false)
			{
				Mgm.Requests.FupUcStatusRequest = true;
				Mgm.Requests.Results.FupUcStatus.Eui48 = 0;

				var sw = Stopwatch.StartNew();
				while (Mgm.Requests.FupUcStatusRequest && (sw.ElapsedMilliseconds < 10000))
				{
					Thread.Sleep(10);
				}
				retVal = Mgm.Requests.Results.FupUcStatus;

				return retVal;
			}

			return null;
		}

		public bool CancelUnicastFup()
		{
			return false;
		}


        #endregion
	}


}
