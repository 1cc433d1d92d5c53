using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;

namespace SelmeVia.Communication
{

	/// <summary>
	/// Defines common base class for all communication classes.
	/// </summary>
	public abstract class Communicator : IDisposable
	{
		#region private fields
		private NameValueCollection _ConnectionParams;
		#endregion

		#region public fields
		public enum ByteDisplayModes
		{
			None,
			Hex,
			Dec,
			Chars,
			Lines
		}
		public const ByteDisplayModes DefaultByteDisplayMode = ByteDisplayModes.Hex;
		// use these events to user notification
		public ShowStrProc OnShowProgress;
		public ShowStrProc OnShowState;
		public NotifyEvent OnActivityChange;
		public NotifyEvent DoEvents;
		// event handler called after channel is connected
		public Action<CancellationToken> OnAfterConnect;
		public Action<ByteBuffer> BeforeDataSend;
		public Action<ByteBuffer> AfterDataReceived;
		/// <summary>
		/// Specifies a procedure used to determine current time. Storing of this value makes
		/// sense only when it is assigned shared function for whole application, assigning
		/// of an instance function can lead to memory leak when this object is not cleared properly
		/// </summary>
		public GetCurrentTimeProc OnGetCurrentTime;
		#endregion

		#region private properties
		private bool _Active;
		private bool _Connected;
		private bool _LastRequestFailed;
		private ComException.ComExceptionKind _LastError;
		private long _TotalBytesTransfered;
		private long _TotalTransferTime;
		#endregion

		#region protected properties
		protected ManualResetEventSlim waitingDoneEvent;
		protected ManualResetEventSlim dataWaitingDoneEvent;
		#endregion

		#region private constants
		private const int defaultTimeout = 10000;
		private const int defaultDisplayBytesLength = 16;
		private const int displayCycleCountWholeLine = 0;
		#endregion

		#region private fields
		private ByteBuffer dataRecv;
		private ByteBuffer dataSent;
		private ByteBuffer bytesToDisplay;
		private int comStartTicks;
		private WaitingTerminateProc waitingTerminate;
		private string waitingError;
		private int waitingErrorKind;
		/// <summary>
		/// Number of bytes at the start of dataRecv that the termination handler has already seen.
		/// This is how many bytes popReceivedData returns.
		/// </summary>
		protected int bytesChecked;
		private byte[] waitingBytes;
		private char[] waitingChars;
		private int waitingLength;
		private string waitingStr;
		private string[] waitingList;
		private SemaphoreSlim bytesToDisplaySemaphore;
		private SemaphoreSlim dataRecvSemaphore;
		#endregion

		#region protected and public fields
		#region public fields
		public bool AutoConnect = false;
		public int AutoConnectRepeatCount = 0;
		public bool ClearEcho = true;
		public int SleepTime = 100;
		public int DisplayCycleCount = displayCycleCountWholeLine;
		public int DisplayBytesLength = defaultDisplayBytesLength;
		public bool DisplayTicks = false;
		public string DeviceName = "";
		/// <summary>
		/// Delay added to the default timeouts, manualy set this value if necessary
		/// </summary>
		public int ReplyDelay = 300;
		public double TimeoutScale = 1;
		/// <summary>
		/// Timeout for whole wait to response
		/// </summary>
		public int Timeout = defaultTimeout;
		/// <summary>
		/// Timeout for start receiving of response
		/// </summary>
		public int StartReceiveTimeout = 3000;
		/// <summary>
		/// Timeout for next waiting for receive of next data
		/// </summary>
		public int NextReceiveTimeout = 3000;
		/// <summary>
		/// Determines if timeout is checked
		/// </summary>
		public bool CheckTimeout = true;
		/// <summary>
		/// Determines if datareceive or whole transfer is checked
		/// </summary>
		public bool CheckDataReceive = false;
		/// <summary>
		/// Determines if response presence is checked after waiting for data
		/// </summary>
		public bool IgnoreNoResponse = false;
		/// <summary>
		/// Determines if cancellation request is not tested at the begining of each waiting cycle
		/// </summary>
		public bool NoTerminateTest = false;
		/// <summary>
		/// Encoding used to convert control string to Data
		/// </summary>
		public Encoding OutputEncoding = Encoding.ASCII;
		/// <summary>
		/// Encoding used to convert Data to control string
		/// </summary>
		public Encoding InputEncoding = Encoding.ASCII;
		public ByteDisplayModes ByteDisplayMode = DefaultByteDisplayMode;
		public ByteBuffer OutputLineSeparator = (ByteBuffer) new byte[] { 13, 10 };
		public ByteBuffer InputLineSeparator = (ByteBuffer) new byte[] { 13, 10 };
		/// <summary>
		/// Determines if system chars should be translated to braced name, e.g.:CR for 13, 
		/// LF for 10, etc.
		/// </summary>
		public bool DisplaySystemChars = true;
		/// <summary>
		/// Time in milisecons to wait before send without display waiting.
		/// </summary>
		public int WaitBeforeSend = 0;
		#endregion

		#region private constants
		private readonly string[] controlCharacters = { "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK",
                "BEL", "BS", "TAB", "LF", "VT", "FF", "CR", "SO", "SI", "DLE", "DC1", "DC2", "DC3",
                "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"};
		#endregion
		#endregion

		#region constructors
		/// <summary>
		/// Initialize a new instance of Communicator class
		/// </summary>
		public Communicator()
		{
			_ConnectionParams = new NameValueCollection();

			fillConnectionParamsWithDefaultValues();

			comStartTicks = Environment.TickCount;
			dataRecv = new ByteBuffer();
			dataRecvSemaphore = new SemaphoreSlim(1, 1);
			bytesToDisplay = new ByteBuffer();
			bytesToDisplaySemaphore = new SemaphoreSlim(1, 1);
			dataSent = new ByteBuffer();
			waitingDoneEvent = new ManualResetEventSlim(false);
			dataWaitingDoneEvent = new ManualResetEventSlim(false);
			waitingError = null;
			bytesChecked = 0;
			_TotalBytesTransfered = 0;
			_TotalTransferTime = 0;
			_LastError = ComException.ComExceptionKind.Unknown;
			_LastRequestFailed = false;
		}

		/// <summary>
		/// Finalize an instance of Communicator class
		/// </summary>
		~Communicator()
		{
			// Exceptions from the finalizer are swallowed, since one escaping on the finalizer
			// thread would end the process.
			try
			{
				dispose(false);
			}
			catch
			{ }
		}

		#region Dispose
		protected bool disposed = false;
		#region public methods
		/// <summary>
		/// Dispose instance of this class.
		/// </summary>
		public void Dispose()
		{
			// Suppress finalization.
			try
			{
				dispose(true);
				GC.SuppressFinalize(this);
			}
			catch
			{ }
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources;<see langword="false" /> to release only unmanaged resources.</param>
		protected virtual void dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!disposed)
			{
				// The events and semaphores are disposed only on an explicit Dispose call. The
				// finalizer just drops references.
				if (disposing)
				{
					// Dispose managed resources.
					if (waitingDoneEvent != null)
						waitingDoneEvent.Dispose();
					if (dataWaitingDoneEvent != null)
						dataWaitingDoneEvent.Dispose();
					if (bytesToDisplaySemaphore != null)
						bytesToDisplaySemaphore.Dispose();
					if (dataRecvSemaphore != null)
						dataRecvSemaphore.Dispose();
				}

				// release unmanaged resources
				_ConnectionParams = null;
				DeviceName = null;
				OutputEncoding = null;
				InputEncoding = null;
				OutputLineSeparator = null;
				InputLineSeparator = null;
				// release references not owned by this object (reference set to null to avoid
				// unwanted modification on deallocated object)
				OnShowProgress = null;
				OnShowState = null;
				OnActivityChange = null;
				DoEvents = null;
				OnAfterConnect = null;
				AfterDataReceived = null;
				BeforeDataSend = null;
				OnGetCurrentTime = null;
				// release local objects
				dataRecv = null;
				dataRecvSemaphore = null;
				waitingBytes = null;
				waitingChars = null;
				waitingStr = null;
				waitingList = null;
				bytesToDisplay = null;
				bytesToDisplaySemaphore = null;
				waitingError = null;
				waitingTerminate = null;
				dataSent = null;
				waitingDoneEvent = null;
				dataWaitingDoneEvent = null;
				// mark as disposed
				disposed = true;
			}
		}
		#endregion
		#endregion

		#endregion

		#region public properties
		public NameValueCollection ConnectionParams
		{
			get
			{
				return _ConnectionParams;
			}
		}
		public bool Active
		{
			get
			{
				return _Active;
			}
		}
		public bool Connected
		{
			get
			{
				return getConnected();
			}
		}
		public string Name
		{
			get
			{
				return getName();
			}
		}
		/// <summary>
		/// Determines if request asigned via Send or WaitFor method has failed.
		/// Property is set to True if ComException object is thrown during processing 
		/// of request, it is cleared (set to False) at the begining of the request processing.
		/// </summary>
		public bool LastRequestFailed
		{
			get
			{
				return getLastRequestFailed();
			}
		}
		/// <summary>
		/// Returns last error code. For getting relevant value, LastRequestFailed 
		/// should be checked first.
		/// </summary>
		public ComException.ComExceptionKind LastError
		{
			get
			{
				return getLastError();
			}
		}
		/// <summary>
		/// Returns true if last request has been terminated by com communication timeout expiration.
		/// It is clear that this result is independent on wether request has been successful or not.
		/// </summary>
		public bool TimeoutExpired
		{
			get
			{
				if (LastRequestFailed)
					return (LastError == ComException.ComExceptionKind.TimeoutWithData)
						|| (LastError == ComException.ComExceptionKind.TimeoutWithoutData);
				else
					return false;
			}
		}
		public long TotalBytesTransfered
		{
			get
			{
				return Interlocked.Read(ref _TotalBytesTransfered);
			}
		}
		public long TotalTransferTime
		{
			get
			{
				return Interlocked.Read(ref _TotalTransferTime);
			}
		}
		#endregion

		#region protected methods

		/// <summary>
		/// Fills defailt values of the [ConnectionParams] property.
		/// </summary>
		protected abstract void fillConnectionParamsWithDefaultValues();

		/// <summary>
		/// Gets descriptive name (e.g. "COM", "TCP", ...) for this communicator type.
		/// </summary>
		/// <returns>Description name for this communicator type.</returns>
		protected abstract string getName();

		/// <summary>
		/// Closes (or releases) connection channel.
		/// </summary>
		protected abstract void closeChannel();
		/// <summary>
		/// Opens (or initializes) comunication channel.
		/// </summary>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		protected abstract void openChannel(CancellationToken cancelToken);
		/// <summary>
		/// Sends data.
		/// </summary>
		/// <param name="data">Data to be sent.</param>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		protected abstract void sendData(ByteBuffer data, CancellationToken cancelToken);
		/// <summary>
		/// Sends data and waits for respond.
		/// </summary>
		/// <param name="data">Data to be sent.</param>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		protected abstract void sendDataAndWait(ByteBuffer data, CancellationToken cancelToken);

		
		/// <summary>
		/// Returns true if communication channel is connected. 
		/// Override for class implementations with can recognize current connection state.
		/// </summary>
		/// <returns>True if channel is connected, false if not.</returns>
		protected virtual bool getConnected()
		{
			return _Connected;
		}
		/// <summary>
		/// Returns string describing recent connection parameters.
		/// </summary>
		/// <returns>String describing recent connection parameters.</returns>
		protected virtual string getParamsInfo()
		{
			string res = "";
			foreach (string s in ConnectionParams)
			{
				if (res.Length > 0)
					res += ", ";
				res += s;
			}
			return res;
		}
		/// <summary>
		/// Returns string describing all connection parameters of the current communication channel.
		/// Connection parameters derived classes should override by call of base implementation.
		/// </summary>
		/// <returns>String describing all connection parameters of the current communication channel.</returns>
		protected virtual string getParamsDetailedInfo()
		{
			string res = "";
			foreach (string s in ConnectionParams.AllKeys)
			{
				if (res.Length > 0)
					res += ", ";
				res += getParamCaption(s) + ": " + ConnectionParams[s];
			}
			res += ", " + rsStartReceiveTimeout + ": " + StartReceiveTimeout.ToString();
			res += ", " + rsNextReceiveTimeout + ": " + NextReceiveTimeout.ToString();
			res += ", " + rsResponseTimeout + ": " + Timeout.ToString();
			res += ", " + rsAutoConnect + ": " + AutoConnect.ToString();
			res += ", " + rsAutoConnectRepeatCount+ ": " + AutoConnectRepeatCount.ToString();
			res += ", " + rsClearEcho + ": " + ClearEcho.ToString();
			return res;
		}
		/// <summary>
		/// Copy communicator from another communicator.
		/// </summary>
		/// <param name="source">Original communicator instance to copy from.</param>
		protected virtual void copyFrom(Communicator source)
		{
			// Connection parameters are copied into a new collection, but the encodings,
			// separators and handlers are shared with the source by reference.
			_ConnectionParams = new NameValueCollection();
			for (int i = 0; i < source.ConnectionParams.Count; i++)
			{
				_ConnectionParams.Add(source.ConnectionParams.Keys[i], source.ConnectionParams[i]);
			}
			AutoConnect = source.AutoConnect;
			AutoConnectRepeatCount = source.AutoConnectRepeatCount;
			ClearEcho = source.ClearEcho;
			SleepTime = source.SleepTime;
			DisplayCycleCount = source.DisplayCycleCount;
			DisplayBytesLength = source.DisplayBytesLength;
			DisplayTicks = source.DisplayTicks;
			DeviceName = source.DeviceName;
			ReplyDelay = source.ReplyDelay;
			TimeoutScale = source.TimeoutScale;
			Timeout = source.Timeout;
			StartReceiveTimeout = source.StartReceiveTimeout;
			NextReceiveTimeout = source.NextReceiveTimeout;
			CheckTimeout = source.CheckTimeout;
			CheckDataReceive = source.CheckDataReceive;
			IgnoreNoResponse = source.IgnoreNoResponse;
			NoTerminateTest = source.NoTerminateTest;
			OutputEncoding = source.OutputEncoding;
			InputEncoding = source.InputEncoding;
			ByteDisplayMode = source.ByteDisplayMode;
			OutputLineSeparator = source.OutputLineSeparator;
			InputLineSeparator = source.InputLineSeparator;
			DisplaySystemChars = source.DisplaySystemChars;
			WaitBeforeSend = source.WaitBeforeSend;
			OnShowProgress = source.OnShowProgress;
			OnShowState = source.OnShowState;
			OnActivityChange = source.OnActivityChange;
			DoEvents = source.DoEvents;
			OnAfterConnect = source.OnAfterConnect;
			BeforeDataSend = source.BeforeDataSend;
			AfterDataReceived = source.AfterDataReceived;
		}
		/// <summary>
		/// Overridable function determining how to get name of the parameter caption
		/// </summary>
		/// <param name="name">Parameter name</param>
		/// <returns>Localized parameter name</returns>
		protected virtual string getParamCaption(string name)
		{
			return name;
		}
		/// <summary>
		/// Waits for incomed data.
		/// </summary>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		protected virtual void waitForData(CancellationToken cancelToken)
		{
			waitingLoop(cancelToken);
		}
		/// <summary>
		/// This is a place to add reformating of the data to be sent to bytestream format
		/// </summary>
		/// <param name="data">Data to be sent</param>
		protected virtual void convertDataToSend(ByteBuffer data)
		{
		}
		/// <summary>
		/// This is a place to add reformating of the received data to other format
		/// (e.g. decode from Base64)
		/// </summary>
		/// <param name="data">Received data</param>
		protected virtual void convertDataReceived(ByteBuffer data)
		{
		}
		/// <summary>
		/// Returns true if last request has failed.
		/// Override in case that class provides alternative mechanizm for this purpose.
		/// </summary>
		/// <returns>True if last request has failed, false if not.</returns>
		protected virtual bool getLastRequestFailed()
		{
			return _LastRequestFailed;
		}
		/// <summary>
		/// Return error code of the last request.
		/// Override in case that class provides alternative mechanizm for this purpose.
		/// </summary>
		/// <returns>Error code of the last request.</returns>
		protected virtual ComException.ComExceptionKind getLastError()
		{
			return _LastError;
		}
		protected bool terminateWaiting(ByteBuffer receivedData)
		{
			if (waitingTerminate == null)
				return false;
			return waitingTerminate(receivedData);
		}
		protected void performAutoConnect(CancellationToken canceltoken)
		{
			if (AutoConnect)
			{
				int repeatCount = 0;
				while (true)
				{
					canceltoken.ThrowIfCancellationRequested();
					repeatCount++;
					try
					{
						string s = rsConnecting;
						if (AutoConnectRepeatCount > 0)
							s = String.Format(rsConnectingAttempt, repeatCount, (AutoConnectRepeatCount + 1));
						Connect(s, canceltoken);
					}
					catch (OperationCanceledException)
					{
						// propagate cancelation exception upwards:
						throw;
					}
					catch (Exception)
					{
						// Allows AutoConnectRepeatCount retries after the first attempt,
						// AutoConnectRepeatCount + 1 tries in total. For example, a count of 2
						// allows three Connect calls before the last error is rethrown.
						// Cancellation is never retried.
						if (repeatCount > AutoConnectRepeatCount)
							throw;
						else
							continue;
					}
					break;
				}
			}
		}
		protected void beginWaiting()
		{
			// The previous error is cleared and both events are reset so that a completion left
			// over from an earlier request cannot end this wait at once.
			Interlocked.Exchange(ref waitingError, null);
			waitingDoneEvent.Reset();
			dataWaitingDoneEvent.Reset();
		}
		protected void endWaiting(string error, ComException.ComExceptionKind kind)
		{
			// The error and its kind are stored before the event is set so that waitingLoop reads
			// them after it sees completion.
			Interlocked.Exchange(ref waitingError, error);
			Interlocked.Exchange(ref waitingErrorKind, (int) kind);
			waitingDoneEvent.Set();
		}
		protected void endWaiting(string error)
		{
			endWaiting(error, ComException.ComExceptionKind.Unknown);
		}
		protected void showState(string msg)
		{
			if (OnShowState != null)
			{
				try
				{
					OnShowState(msg);
				}
				catch
				{ }
			}
		}
		protected void doEvents()
		{
			if (DoEvents != null)
			{
				try
				{
					DoEvents();
				}
				catch
				{ }
			}
		}
		protected void beforeDataSend(ByteBuffer data)
		{
			if (BeforeDataSend != null)
			{
				try
				{
					BeforeDataSend(data);
				}
				catch
				{ }
			}
		}
		protected void afterDataReceived(ByteBuffer data)
		{
			if (AfterDataReceived != null)
			{
				try
				{
					AfterDataReceived(data);
				}
				catch
				{ }
			}
		}
		protected void afterConnected(CancellationToken cancelToken)
		{
			if (OnAfterConnect != null)
			{
				// AutoConnect is switched off during the after-connect handler so requests made
				// from inside it do not open or close the channel again in a nested way.
				bool autoConnectFlag = AutoConnect;
				AutoConnect = false;
				try
				{
					OnAfterConnect(cancelToken);
				}
				finally
				{
					AutoConnect = autoConnectFlag;
				}
			}
		}
		/// <summary>
		/// Executes waiting algorithm.
		/// </summary>
		protected void waitingLoop(CancellationToken cancelToken)
		{
			showState(rsWaitingForAnswer);
			bool waitCompleted = false;
			bool dataWaitCompleted = false;
			bool dataReceived = false;
			int displayCounter = 0;
			int localSleepTime = Timeout;
			int localStartReceiveTimeout = StartReceiveTimeout;
			int time = Environment.TickCount;
			while (!waitCompleted)
			{
				if (!NoTerminateTest)
					cancelToken.ThrowIfCancellationRequested();
				if (!(localSleepTime > 0))
				{
					break;
				}
				if (CheckDataReceive && !(localStartReceiveTimeout > 0))
				{
					break;
				}
				// Both events are sampled once per cycle with a zero timeout, so a completion or
				// data arrival is seen no later than one SleepTime interval after it happens.
				waitCompleted = waitingDoneEvent.Wait(0);
				dataWaitCompleted = dataWaitingDoneEvent.Wait(0);
				// Sleeps SleepTime ms per cycle but wakes at once on cancellation; this is checked
				// even when NoTerminateTest is set, so a cancel during the sleep still throws.
				if (cancelToken.WaitHandle.WaitOne(SleepTime))
					cancelToken.ThrowIfCancellationRequested();
				doEvents();
				int currentTime = Environment.TickCount;
				// TickCount wraps from int.MaxValue to int.MinValue, so the raw difference can
				// come out negative; taking the absolute value keeps the countdown moving but
				// overstates the elapsed time on a wrap step.
				int timeDiff = currentTime - time;
				if (timeDiff < 0)
					timeDiff = -timeDiff;
				// The overall Timeout budget only shrinks while the wait is still open; the cycle
				// that sees completion does not charge its time.
				if (!waitCompleted)
					localSleepTime -= timeDiff;
				// The start or next receive budget is charged only on cycles without fresh data;
				// cycles that saw data reset it to NextReceiveTimeout below.
				if (!dataWaitCompleted)
					localStartReceiveTimeout -= timeDiff;
				time = currentTime;
				if (dataWaitCompleted)
				{
					displayCounter = 0;
					showState(rsReceiving);
				}
				else
					displayCounter++;
				// With DisplayCycleCount at 0 partial lines are never forced out during the wait;
				// otherwise a partial line is flushed after that many quiet cycles. For example, 5
				// with SleepTime 100 flushes after about 500 ms without data.
				bool all = (DisplayCycleCount != displayCycleCountWholeLine) &&
					(displayCounter == DisplayCycleCount);
				displayBytesReceived(all, cancelToken);
				if (dataWaitCompleted == true)
				{
					dataReceived = true;
					// Once the first data has arrived, the gap allowed between later chunks
					// becomes NextReceiveTimeout instead of StartReceiveTimeout.
					localStartReceiveTimeout = NextReceiveTimeout;
					// The data event is reset here, after it was read, so bytes that Dispatch
					// signals later in this cycle raise it again for the next cycle.
					dataWaitingDoneEvent.Reset();
				}
			}
			// display the rest of bytes received
			displayBytesReceived(true, cancelToken);

			// An error passed to endWaiting takes priority over the timeout checks and is raised
			// with its own kind.
			if (waitingError != null)
				RaiseComException(waitingError, true, (ComException.ComExceptionKind) waitingErrorKind);
			if (CheckTimeout)
			{
				// The timeout kind depends on whether any data was seen during the wait:
				// TimeoutWithData means a reply started but did not satisfy the termination test,
				// TimeoutWithoutData means nothing arrived.
				if (((CheckDataReceive && !(localStartReceiveTimeout > 0)) || !(localSleepTime > 0)))
				{
					if (dataReceived)
						RaiseComException(String.Format(rsTimeout, (CheckDataReceive && !(localStartReceiveTimeout > 0) ? NextReceiveTimeout : Timeout)) + " " + rsInvalidReply, true, ComException.ComExceptionKind.TimeoutWithData);
					else
						RaiseComException(String.Format(rsTimeout, (CheckDataReceive && !(localStartReceiveTimeout > 0) ? StartReceiveTimeout : Timeout)) + " " + rsNoRespond, true, ComException.ComExceptionKind.TimeoutWithoutData);
				}
			}
			// Reached only when no exception was raised, so a successful wait leaves
			// LastRequestFailed false.
			clearLastRequestFailed();
		}
		/// <summary>
		/// Pop checked received data
		/// </summary>
		/// <returns>Last received bytes</returns>
		protected ByteBuffer popReceivedData(CancellationToken cancelToken)
		{
			dataRecvSemaphore.Wait(cancelToken);
			try
			{
				// Only the first bytesChecked bytes are handed out. Bytes added after the last
				// termination check stay in dataRecv for the next read.
				ByteBuffer result = dataRecv.GetRange(0, bytesChecked);
				dataRecv.RemoveRange(bytesChecked);
				bytesChecked = 0;
				return result;
			}
			finally
			{
				dataRecvSemaphore.Release();
			}
		}
		/// <summary>
		/// Clear LastRequestFailed flag.
		/// </summary>
		protected void clearLastRequestFailed()
		{
			_LastRequestFailed = false;
			_LastError = ComException.ComExceptionKind.Unknown;
		}
		#endregion

		#region public methods
		public virtual int GetDefaultStartReceiveTimeout(int dataLength, int replyLength)
		{
			// Start timeout = Timeout default scaled plus ReplyDelay. For example, a scale of 1.5
			// and delay 300 give 15000 + 300 = 15300 ms. The length arguments are not used here.
			return (int) (defaultTimeout * TimeoutScale) + ReplyDelay;
		}
		public virtual int GetDefaultTimeout(int dataLength, int replyLength)
		{
			// For example, a scale of 1 and delay 300 give 20300 ms.
			return (int)(20000 * TimeoutScale) + ReplyDelay;
		}
		/// <summary>
		/// Prepare selected communication channel - prepare data, clear buffers and open channel. All of these steps are performed with data received notification changed to <B>Activity</B>.
		/// </summary>
		/// <param name="message">Message to display before connect</param>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		public void Connect(string message, CancellationToken cancelToken)
		{
			try
			{
				showState(rsConnecting);
				if (String.IsNullOrEmpty(message))
					ShowProgress(rsConnecting);
				else
					ShowProgress(message); 
				setActive(true);
				try 
				{
					clearLastRequestFailed();
					PrepareReceived(cancelToken);
					openChannel(cancelToken);
					try
					{
						afterConnected(cancelToken);
					}
					catch (Exception)
					{
						closeChannel();
						throw;
					}
					// _Connected is set only after the after-connect handler succeeds.
					_Connected = true;
					ShowProgress(rsConnectedTo + " " + getParamsInfo());
					showState(rsConnectedTo + " " + getParamsInfo());
				}
				finally
				{
					setActive(false);
				}
			}
			catch (ComException)
			{
				showState(rsDisconnected);
				throw;
			}
			catch (OperationCanceledException)
			{
				showState(rsDisconnected);
				throw;
			}
			catch (Exception ex)
			{
				showState(rsDisconnected);
				RaiseComException(ex.Message, ComException.ComExceptionKind.CanNotOpenChannel, ex);
			}
		}
		/// <summary>
		/// Prepare selected communication channel - prepare data, clear buffers and open channel. All of these steps are performed with data received notification changed to <B>Activity</B>.
		/// </summary>
		public void Connect(CancellationToken cancelToken)
		{
			Connect(null, cancelToken);
		}
		/// <summary>
		/// Closes selected communication channel.
		/// </summary>
		/// <param name="message">Optional message displayed before the disconnection.</param>
		public void Disconnect(string message)
		{
			try
			{
				showState(rsDisconnecting);
				if (String.IsNullOrEmpty(message))
					ShowProgress(rsDisconnecting);
				else
					ShowProgress(message);
				bool noTerminateTestFlag = NoTerminateTest;
				// Turning off the per-cycle cancellation test lets the disconnect finish even when
				// the token has already been cancelled.
				NoTerminateTest = true;
				setActive(true);
				try
				{
					// Disconnect clears buffers with CancellationToken.None so a cancelled caller
					// cannot stop the clean-up.
					PrepareReceived(CancellationToken.None);
					string info = getParamsInfo();
					closeChannel();
					_Connected = false;
					ShowProgress(rsDisconnectedFrom + " " + info);
					showState(rsDisconnected);
				}
				finally
				{
					NoTerminateTest = noTerminateTestFlag;
					setActive(false);
				}
			}
			catch (ComException)
			{
				showState(rsConnectedTo + " " + getParamsInfo());
				throw;
			}
			catch (OperationCanceledException)
			{
				showState(rsConnectedTo + " " + getParamsInfo());
				throw;
			}
			catch (Exception ex)
			{
				showState(rsConnectedTo + " " + getParamsInfo());
				ShowProgress(ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Closes selected communication channel.
		/// </summary>
		public void Disconnect()
		{
			Disconnect(null);
		}
		/// <summary>
		/// This function is used to dispatch received bytes.
		/// </summary>
		/// <returns>True is wait complete, False if not.</returns>
		public bool Dispatch(byte[] buffer, int bytesRead, CancellationToken cancelToken)
		{
			ByteBuffer data = new ByteBuffer();
			data.Add(buffer, 0, bytesRead);
			// Display:
			addReceivedBytesToDisplay(data, cancelToken);
			// The data event is set before the termination test so waitingLoop treats any arrival
			// as activity, even when the bytes do not complete the reply.
			endDataWaiting();
			// If the wait has already ended, the bytes are still stored but not checked, and true
			// is returned.
			bool waitComplete = waitingDoneEvent.Wait(0);
			afterDataReceived(data);
			// Conversion runs after the AfterDataReceived hook, so the hook sees the bytes before
			// convertDataReceived changes them, while the termination test and stored data see the
			// converted form.
			convertDataReceived(data);
			ByteBuffer checkSource = addReceivedData(data, !waitComplete, cancelToken);
			if (!waitComplete)
			{
				if (terminateWaiting(checkSource))
				{
					endWaiting(null);
					return true;
				}
				else
					return false;
			}
			else
				return true;
		}
		/// <summary>
		/// Assigns waiting termination handler and starts waiting for data.
		/// </summary>
		/// <param name="waitingTerminateProc">The WaitingTerminateProc to assign for waiting</param>
		public void BeginWaiting(WaitingTerminateProc waitingTerminateProc)
		{
			waitingTerminate = waitingTerminateProc;
			beginWaiting();
		}
		/// <summary>
		/// Ends waiting for data with optional error message.
		/// </summary>
		public void EndWaiting(string error)
		{
			endWaiting(error);
		}
		/// <summary>
		/// Displays rest of received bytes. Called after reception of the all bytes of one message.
		/// </summary>
		public void DisplayReceivedBytes(CancellationToken cancelToken)
		{
			displayBytesReceived(true, cancelToken);
		}
		/// <summary>
		/// Returns string describing recent connection parameters.
		/// </summary>
		/// <returns></returns>
		public string GetInfo()
		{
			return getParamsInfo();
		}
		/// <summary>
		/// Returns string describing all connection parameters of the current communication channel.
		/// </summary>
		/// <returns></returns>
		public string GetDetailedInfo()
		{
			return getParamsDetailedInfo();
		}
		public void RaiseComException(string msg, bool addDescription, ComException.ComExceptionKind kind, Exception innerException)
		{
			// The failure flag and kind are recorded before the exception is thrown, so
			// LastRequestFailed and LastError reflect it even if the caller swallows the
			// exception.
			_LastRequestFailed = true;
			_LastError = kind;
			ComException ex;
			if (addDescription)
			{
				string deviceName;
				if (DeviceName == null)
					deviceName = rsUnknownDevice;
				else
					deviceName = DeviceName;
				string descr = "(" + String.Format(rsErrorDescription, deviceName, getParamsInfo()) + ")";
				ShowProgress(msg + " " + descr);
				ex = new ComException(msg + " " + descr, kind, new CommunicatorInfo(this), innerException);
			}
			else
			{
				ShowProgress(msg);
				// Without the description, the inner exception is dropped.
				ex = new ComException(msg, kind, new CommunicatorInfo(this), null);
			}
			throw ex;
		}

		public void RaiseComException(string msg, bool addDescription, ComException.ComExceptionKind kind)
		{
			RaiseComException(msg, addDescription, kind, null);
		}
		public void RaiseComException(string msg, ComException.ComExceptionKind kind, Exception innerException)
		{
			RaiseComException(msg, false, kind, innerException);
		}
		public void RaiseComException(string msg, Exception innerException)
		{
			RaiseComException(msg, false, ComException.ComExceptionKind.Unknown, innerException);
		}
		public void RaiseComException(string msg, ComException.ComExceptionKind kind)
		{
			RaiseComException(msg, false, kind, null);
		}
		public void RaiseComException(string msg)
		{
			RaiseComException(msg, false, ComException.ComExceptionKind.Unknown, null);
		}
		/// <summary>
		/// Can be used to repair consistency of the state display (e.g. if it has been overwritten by other text 
		/// or cleared)
		/// </summary>
		public void RefreshState()
		{
			if (Connected)
				showState(rsConnectedTo + " " + getParamsInfo());
			else
				showState(rsDisconnected);
		}
		/// <summary>
		/// Shows progress state using OnShowProgress delegate.
		/// </summary>
		/// <param name="msg"></param>
		public void ShowProgress(string msg)
		{
			if (OnShowProgress != null)
			{
				try
				{
					OnShowProgress(msg);
				}
				catch
				{ }
			}
		}
		public void PrepareSent(ByteBuffer data, ByteBuffer displayData)
		{
			convertDataToSend(data);
			beforeDataSend(data);
			dataSent.Clear();
			// The sent copy is what the echo removal compares against, so it has to be taken after
			// conversion and the BeforeDataSend hook.
			dataSent.Add(data);
			if (displayData != null)
				displayBytesSent(displayData);
			else
				displayBytesSent(data);
		}
		/// <summary>
		/// Clear all data received so far and <B>prepare</B> communication system to receive again. 
		/// </summary>
		public void PrepareReceived(CancellationToken cancelToken)
		{
			clearReceivedData(cancelToken);
			clearReceivedBytesToDisplay(cancelToken);
		}
		/// <summary>
		/// Send data to communicator
		/// </summary>
		/// <param name="data">Data to be sent</param>
		/// <param name="displayData">Data to be displayed or null in case that [data] should be displayed</param>
		public void Send(ByteBuffer data, ByteBuffer displayData, CancellationToken cancelToken)
		{
			bool autoConnectFlag = AutoConnect;
			// A failed auto-connect throws before the try block, so no disconnect is attempted for
			// it.
			if (autoConnectFlag && !Connected)
				performAutoConnect(cancelToken);
			try
			{
				setActive(true);
				try
				{
					PrepareSent(data, displayData);
					if (WaitBeforeSend > 0)
					{
						if (cancelToken.WaitHandle.WaitOne(WaitBeforeSend))
							cancelToken.ThrowIfCancellationRequested();
					}
					sendData(data, cancelToken);
				}
				finally
				{
					showState(rsConnectedTo + " " + getParamsInfo());
					setActive(false);
				}
			}
			finally
			{
				// With AutoConnect on, every request runs its own connect and disconnect. The flag
				// is captured first so a change made during the call cannot leave the channel
				// open.
				if (autoConnectFlag && Connected)
					Disconnect();
			}
		}

		public void Send(ByteBuffer data, CancellationToken cancelToken)
		{
			Send(data, null, cancelToken);
		}
		/// <summary>
		/// Sends data
		/// </summary>
		/// <param name="data">The data to be sent</param>
		public void Send(string data, CancellationToken cancelToken)
		{
			Send((ByteBuffer) OutputEncoding.GetBytes(data), cancelToken);
		}
		/// <summary>
		/// Wait for specified period of time.
		/// </summary>
		/// <param name="miliseconds">Time to wait in miliseconds</param>
		public void Wait(int miliseconds, CancellationToken cancelToken)
		{
			// The byte display is switched off during the pause and restored afterwards, even when
			// cancellation throws.
			var byteDisplayModeFlag = ByteDisplayMode;
			ByteDisplayMode = ByteDisplayModes.None;
			try
			{
				int localSleepTime = miliseconds;
				int time = Environment.TickCount;
				while (localSleepTime > 0)
				{
					if (!NoTerminateTest)
						cancelToken.ThrowIfCancellationRequested();
					if (cancelToken.WaitHandle.WaitOne(SleepTime))
						cancelToken.ThrowIfCancellationRequested();
					doEvents();
					int currentTime = Environment.TickCount;
					int timeDiff = currentTime - time;
					if (timeDiff < 0)
						timeDiff = -timeDiff;
					localSleepTime -= timeDiff;
					time = currentTime;
				}
			}
			finally
			{
				ByteDisplayMode = byteDisplayModeFlag;
			}
		}
		/// <summary>
		/// Sends data and replaces its content with the data received
		/// </summary>
		/// <param name="data"></param>
		/// <param name="waitingTerminateProc"></param>
		/// <param name="displayData"></param>
		public void WaitFor(ByteBuffer data, WaitingTerminateProc waitingTerminateProc, ByteBuffer displayData, CancellationToken cancelToken)
		{
			long sendTime = 0;
			long receiveByteCount = 0;
			bool autoConnectFlag = AutoConnect;
			if (autoConnectFlag && !Connected)
				performAutoConnect(cancelToken);
			try
			{
				setActive(true);
				try
				{
					waitingTerminate = waitingTerminateProc;
					PrepareSent(data, displayData);
					// Received state is cleared after the send preparation and before sending, so
					// only the reply to this request is collected.
					PrepareReceived(cancelToken);
					try
					{
						if (WaitBeforeSend > 0)
						{
							if (cancelToken.WaitHandle.WaitOne(WaitBeforeSend))
								cancelToken.ThrowIfCancellationRequested();
						}
						long queryStart = Environment.TickCount;
						sendDataAndWait(data, cancelToken);
						long queryEnd = Environment.TickCount;
						// Environment.TickCount is a signed 32-bit value that wraps, so when the
						// end reading is below the start the 2^32 span is added back. For example,
						// start 4294967000 and end 200 (as long) give 0x100000000 + 200 -
						// 4294967000 = 496 ms.
						sendTime = (queryEnd < queryStart) ? 0x100000000 + queryEnd - queryStart : queryEnd - queryStart;
						receiveByteCount = data.Count;
					}
					finally
					{
						// The termination handler is cleared and the checked reply is written back
						// into data even when the send or wait throws, so the caller's buffer
						// always holds whatever was received.
						waitingTerminate = null;
						// On success data is replaced by the reply, so the caller's request bytes
						// are gone once this returns.
						data.Clear();
						data.Add(popReceivedData(cancelToken));
					}
					if (data.Count == 0)
					{
						if (!IgnoreNoResponse)
							ShowProgress(rsNoResponse);
					}
					receiveByteCount += data.Count;
					// The read and the exchange are separate steps, so these totals are not
					// updated atomically against other callers.
					Interlocked.Exchange(ref _TotalTransferTime, _TotalTransferTime + sendTime);
					Interlocked.Exchange(ref _TotalBytesTransfered, _TotalBytesTransfered + receiveByteCount);
				}
				finally
				{
					showState(rsConnectedTo + " " + getParamsInfo());
					setActive(false);
				}
			}
			finally
			{
				if (autoConnectFlag && Connected)
					Disconnect();
			}
		}
		/// <summary>
		/// Sends data and waits for test satisfaction.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="waitingTerminateProc"></param>
		public void WaitFor(ByteBuffer data, WaitingTerminateProc waitingTerminateProc, CancellationToken canceltoken)
		{
			WaitFor(data, waitingTerminateProc, null, canceltoken);
		}
		/// <summary>
		/// Sends data and waits for test satisfaction.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="waitingTerminateProc"></param>
		public void WaitFor(ref string data, WaitingTerminateProc waitingTerminateProc, CancellationToken cancelToken)
		{
			ByteBuffer localData = (ByteBuffer) OutputEncoding.GetBytes(data);
			WaitFor(localData, waitingTerminateProc, cancelToken);
			data = InputEncoding.GetString(localData, 0, localData.Count);
		}

		/// <summary>
		/// Waits for test satisfaction.
		/// </summary>
		/// <param name="data"></param>
		public virtual void WaitForWithoutSend(ByteBuffer data, CancellationToken cancelToken)
		{
			// First, look into receiving buffer
			if (anyDataReceived(cancelToken))
				data.Add(popReceivedData(cancelToken));
			else
			{
				bool autoConnectFlag = AutoConnect;
				if (autoConnectFlag && !Connected)
					performAutoConnect(cancelToken);
				try
				{
					setActive(true);
					try
					{
						try
						{
							waitForData(cancelToken);
						}
						finally
						{
							data.Add(popReceivedData(cancelToken));
						}
						if (data.Count == 0)
						{
							if (!IgnoreNoResponse)
								ShowProgress(rsNoResponse);
						}
					}
					finally
					{
						showState(rsConnectedTo + " " + getParamsInfo());
						setActive(false);
					}
				}
				finally
				{
					if (autoConnectFlag && Connected)
						Disconnect();
				}
			}
		}
		/// <summary>
		/// Use this function to wait for reception of specified byte (one of specified array of bytes).
		/// </summary>
		/// <param name="data"></param>
		/// <param name="byteSet"></param>
		public void WaitForByte(ByteBuffer data, byte[] byteSet, CancellationToken cancelToken)
		{
			// The match settings are stored in fields shared by all waits, so two overlapping
			// waits on one instance override each other's targets.
			waitingBytes = byteSet;
			WaitFor(data, new WaitingTerminateProc(byteWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified byte.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="value"></param>
		public void WaitForByte(ByteBuffer data, byte value, CancellationToken cancelToken)
		{
			WaitForByte(data, new byte[] { value }, cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified array of bytes.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="bytes"></param>
		public void WaitForBytes(ByteBuffer data, byte[] bytes, CancellationToken cancelToken)
		{
			waitingBytes = bytes;
			WaitFor(data, new WaitingTerminateProc(bytesWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified character (one of specified array of characters). The communication is
		/// terminated as soon as one of the specified characters has been received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="charSet"></param>
		public void WaitForChar(ByteBuffer data, char[] charSet, CancellationToken cancelToken)
		{
			waitingChars = charSet;
			WaitFor(data, new WaitingTerminateProc(charWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified character (one of specified array of characters). The communication is
		/// terminated as soon as one of the specified characters has been received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="charSet"></param>
		public void WaitForChar(ref string data, char[] charSet, CancellationToken cancelToken)
		{
			waitingChars = charSet;
			WaitFor(ref data, new WaitingTerminateProc(charWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified character. The communication is
		/// terminated as soon as the specified character has been received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="value"></param>
		public void WaitForChar(ByteBuffer data, char value, CancellationToken cancelToken)
		{
			WaitForChar(data, new char[] { value }, cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified character. The communication is
		/// terminated as soon as the specified character has been received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="value"></param>
		public void WaitForChar(ref string data, char value, CancellationToken cancelToken)
		{
			WaitForChar(ref data, new char[] { value }, cancelToken);
		}
		/// <summary>
		/// Use this function to wait for any data receptioned. The communication is
		/// terminated as soon as receive first data.
		/// </summary>
		/// <param name="data"></param>
		public void WaitForAnyData(ByteBuffer data, CancellationToken cancelToken)
		{
			WaitFor(data, new WaitingTerminateProc(anyDataWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specific number of bytes. 
		/// The communication is terminated as soon as [length] bytes has been received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length"></param>
		public void WaitForLength(ByteBuffer data, int length, CancellationToken cancelToken)
		{
			waitingLength = length;
			WaitFor(data, new WaitingTerminateProc(lengthWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for reception of specified string.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="s"></param>
		public void WaitForStr(ByteBuffer data, string s, CancellationToken cancelToken)
		{
			waitingStr = s;
			WaitFor(data, new WaitingTerminateProc(strWaitingProc), cancelToken);
		}

		/// <summary>
		/// Use this function to wait for reception of specified string.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="s"></param>
		public void WaitForStr(ref string data, string s, CancellationToken cancelToken)
		{
			waitingStr = s;
			WaitFor(ref data, new WaitingTerminateProc(strWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for anyone string received. Strings are worked as list
		/// and splitted by comma
		/// </summary>
		/// <param name="data"></param>
		/// <param name="strList"></param>
		public void WaitForStrings(ByteBuffer data, string strList, CancellationToken cancelToken)
		{
			// Splitting on commas keeps spaces around items, so "OK, ERR" waits for " ERR" with a
			// leading space.
			waitingList = strList.Split(',');
			WaitFor(data, new WaitingTerminateProc(listWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for anyone string received. Strings are worked as list
		/// and splitted by comma
		/// </summary>
		/// <param name="data"></param>
		/// <param name="strList"></param>
		public void WaitForStrings(ref string data, string strList, CancellationToken cancelToken)
		{
			waitingList = strList.Split(',');
			WaitFor(ref data, new WaitingTerminateProc(listWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for anyone string received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="stringList"></param>
		public void WaitForStrings(ByteBuffer data, string[] stringList, ByteBuffer displayData, CancellationToken cancelToken)
		{
			waitingList = stringList;
			WaitFor(data, new WaitingTerminateProc(listWaitingProc), displayData, cancelToken);
		}
		/// <summary>
		/// Use this function to wait for anyone string received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="stringList"></param>
		public void WaitForStrings(ByteBuffer data, string[] stringList, CancellationToken canceltoken)
		{
			WaitForStrings(data, stringList, null, canceltoken);
		}
		/// <summary>
		/// Use this function to wait for anyone string received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="stringList"></param>
		public void WaitForStrings(ref string data, string[] stringList, CancellationToken cancelToken)
		{
			waitingList = stringList;
			WaitFor(ref data, new WaitingTerminateProc(listWaitingProc), cancelToken);
		}
		/// <summary>
		/// Use this function to wait for a specific time.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="t"></param>
		public void WaitForTime(ByteBuffer data, int t, CancellationToken cancelToken)
		{
			// Timeout is used as the fixed duration, and the termination handler never returns
			// true, so the call always runs for t ms unless endWaiting or cancellation stops it.
			// The previous settings are restored afterwards.
			int timeout = Timeout;
			bool checkTimeout = CheckTimeout;
			Timeout = t;
			CheckTimeout = false;
			try
			{
				WaitFor(data, new WaitingTerminateProc(timeWaitingProc), cancelToken);
			}
			finally
			{
				CheckTimeout = checkTimeout;
				Timeout = timeout;
			}
		}
		/// <summary>
		/// Get string describing current parameters of the communication.
		/// </summary>
		/// <returns>String containing communication parameters</returns>
		public string GetParamsInfo()
		{
			return getParamsInfo();
		}
		/// <summary>
		/// Get string describing all current parameters of the communication.
		/// </summary>
		/// <returns>String containing communication parameters</returns>
		public string GetParamsDetailedInfo()
		{
			return getParamsDetailedInfo();
		}
		/// <summary>
		/// Clear TotalBytesTransfered and TotalTransferTime fields.
		/// </summary>
		public void ClearTransferCounters()
		{
			Interlocked.Exchange(ref _TotalBytesTransfered, 0);
			Interlocked.Exchange(ref _TotalTransferTime, 0);
		}
		public DateTime GetCurrentTime()
		{
			if (OnGetCurrentTime != null)
				return OnGetCurrentTime();
			else
				return DateTime.Now;
		}
		#endregion

		#region private methods
		#region wait termination routines
		/// <summary>
		/// Function to terminate wait in case that any data were received.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool anyDataWaitingProc(ByteBuffer data)
		{
			return data.Count > 0;
		}
		/// <summary>
		/// Function to terminate wait in case that receiving of specific number 
		/// of bytes is completed.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool lengthWaitingProc(ByteBuffer data)
		{
			// Counts bytes after echo removal and conversion, and ends the wait as soon as at
			// least this many are present, not exactly this many.
			return data.Count >= waitingLength;
		}
		/// <summary>
		/// Function to terminate wait in case that receiving of any of the listed strings is completed.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool listWaitingProc(ByteBuffer data)
		{
			// The whole accumulated buffer is decoded again on every chunk, so a match can span
			// chunk boundaries.
			string localData = InputEncoding.GetString(data, 0, data.Count);
			foreach (string s in waitingList)
				if (localData.IndexOf(s) != (-1))
					return true;
			return false;
		}
		/// <summary>
		/// Function to terminate wait in case that any specific byte is received.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool byteWaitingProc(ByteBuffer data)
		{
			foreach (byte b in waitingBytes)
				if (data.IndexOf(b) != (-1))
					return true;
			return false;
		}
		/// <summary>
		/// Function to terminate wait in case that bytes are received.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool bytesWaitingProc(ByteBuffer data)
		{
			// Matches the byte sequence anywhere in the buffer, while byteWaitingProc accepts any
			// single byte from the set.
			return data.IndexOf((ByteBuffer) waitingBytes) != (-1);
		}
		/// <summary>
		/// Function to terminate wait in case that some specific character(s) is (are) received.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool charWaitingProc(ByteBuffer data)
		{
			string localData = InputEncoding.GetString(data, 0, data.Count);
			foreach (char c in waitingChars)
				if (localData.IndexOf(c) != (-1))
					return true;
			return false;
		}
		/// <summary>
		/// Function to terminate wait in case that reception of specific string is completed.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool strWaitingProc(ByteBuffer data)
		{
			string localData = InputEncoding.GetString(data, 0, data.Count);
			return localData.IndexOf(waitingStr) != (-1);
		}
		/// <summary>
		/// This function is used by function WaitForTime to terminate on time.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool timeWaitingProc(ByteBuffer data)
		{
			return false;
		}
		#endregion wait termination procedures

		#region data display and buffers handling
		private void displayBytesSent(ByteBuffer data)
		{
			if (ByteDisplayMode != ByteDisplayModes.None)
			{
				if (data.Count > 0)
				{
					ByteBuffer[] bytesToDisplay;
					if (ByteDisplayMode == ByteDisplayModes.Lines)
						bytesToDisplay = data.Split(OutputLineSeparator, true);
					else
						bytesToDisplay = data.Split(DisplayBytesLength);

					int sentBytes = 0;
					for (int i = 0; i < bytesToDisplay.Length; i++)
					{
						displayLine(ByteFlowDirection.Output, bytesToDisplay[i]);
						sentBytes += bytesToDisplay[i].Count;
					}
				}
			}
		}
		private void clearReceivedBytesToDisplay(CancellationToken cancelToken)
		{
			bytesToDisplaySemaphore.Wait(cancelToken);
			try
			{
				bytesToDisplay.Clear();
			}
			finally
			{
				bytesToDisplaySemaphore.Release();
			}
		}
		/// <summary>
		/// Adds received bytes to bytes to be displayed.
		/// </summary>
		/// <param name="data">Data to be added.</param>
		/// <param name="cancelToken">Cancellation token signalising request for operation cancellation.</param>
		protected void addReceivedBytesToDisplay(ByteBuffer data, CancellationToken cancelToken)
		{
			if (ByteDisplayMode != ByteDisplayModes.None)
			{
				bytesToDisplaySemaphore.Wait(cancelToken);
				try
				{
					bytesToDisplay.Add(data);
				}
				finally
				{
					bytesToDisplaySemaphore.Release();
				}
			}
		}
		protected void displayBytesReceived(bool all, CancellationToken cancelToken)
		{
			if (ByteDisplayMode != ByteDisplayModes.None)
			{
				ByteBuffer[] bytesToDisplayStringsArray = new ByteBuffer[0];
				// Combining value for display is locked at most limited time
				if (bytesToDisplaySemaphore.Wait(all ? (-1) : SleepTime, cancelToken))
				{
					try
					{
						if (bytesToDisplay.Count > 0)
						{
							// split lines with CR character or any other separator in lines mode
							if (ByteDisplayMode == ByteDisplayModes.Lines)
							{
								bytesToDisplayStringsArray = bytesToDisplay.Split(InputLineSeparator, true);
								if (all)
									bytesToDisplay.Clear();
								else
								{
									// keep last line for the next display
									for (int i = 0; i < bytesToDisplayStringsArray.Length - 1; i++)
										bytesToDisplay.RemoveRange(bytesToDisplayStringsArray[i].Count);
								}
							}
							else
							{
								bytesToDisplayStringsArray = bytesToDisplay.Split(DisplayBytesLength);
								// In fixed-width mode a full last chunk counts as finished.
								// Otherwise the partial tail is kept. For example, 40 bytes at
								// width 16 split into 16+16+8, and the first 32 are removed while
								// 8 stay.
								if (all || (bytesToDisplayStringsArray[bytesToDisplayStringsArray.Length - 1].Count == DisplayBytesLength))
									bytesToDisplay.Clear();
								else
									bytesToDisplay.RemoveRange((bytesToDisplayStringsArray.Length - 1) * DisplayBytesLength);
							}
						}
					}
					finally
					{
						bytesToDisplaySemaphore.Release();
					}
				}
				if (bytesToDisplayStringsArray.Length > 0)
				{
					// display all full bytes strings
					for (int i = 0; i < bytesToDisplayStringsArray.Length - 1; i++)
						displayLine(ByteFlowDirection.Input, bytesToDisplayStringsArray[i]);
					// display also rest of characters in buffer if required
					if (all || (ByteDisplayMode != ByteDisplayModes.Lines && bytesToDisplayStringsArray[bytesToDisplayStringsArray.Length - 1].Count == DisplayBytesLength))
						displayLine(ByteFlowDirection.Input, bytesToDisplayStringsArray[bytesToDisplayStringsArray.Length - 1]);
				}
			}
		}
		private void displayLine(ByteFlowDirection flowDirection, ByteBuffer line)
		{
			if (ByteDisplayMode != ByteDisplayModes.None)
			{
				string s = "";
				if ((ByteDisplayMode == ByteDisplayModes.Chars) ||
					(ByteDisplayMode == ByteDisplayModes.Lines))
				{
					Encoding encoding;
					if (flowDirection == ByteFlowDirection.Input)
						encoding = InputEncoding;
					else
						encoding = OutputEncoding;
					string ss = encoding.GetString(line, 0, line.Count);
					s = "";
					for (int i = 0; i < ss.Length; i++)
					{
						// Characters below 32 map to the control-name table by code. When
						// DisplaySystemChars is false they are left out of the display.
						if (ss[i] < 32)
						{
							if (DisplaySystemChars)
								s += "<" + controlCharacters[(int) ss[i]] + ">";
						}
						else
							s += ss[i];
					}
				}
				else if ((ByteDisplayMode == ByteDisplayModes.Hex) ||
					(ByteDisplayMode == ByteDisplayModes.Dec))
				{
					s = "";
					for (int i = 0; i < line.Count; i++)
					{
						if (s.Length > 0)
							s += "|";
						if (ByteDisplayMode == ByteDisplayModes.Hex)
							s += line[i].ToString("X2");
						else
							s += line[i].ToString().PadLeft(3, '0');
					}
				}

				if (DisplayTicks)
				{
					// TimeSpan counts 100 ns ticks, but the value given here is in milliseconds.
					TimeSpan t = new TimeSpan(Environment.TickCount - comStartTicks);
					s = t.ToString() + " " + s;
				}

				if (flowDirection == ByteFlowDirection.Input)
					s = "<< " + s;
				else
					s = ">> " + s;

				ShowProgress(s);
			}
		}
		private void endDataWaiting()
		{
			dataWaitingDoneEvent.Set();
		}
		/// <summary>
		/// Clear received data for new wait.
		/// </summary>
		private void clearReceivedData(CancellationToken cancelToken)
		{
			dataRecvSemaphore.Wait(cancelToken);
			try
			{
				bytesChecked = 0;
				dataRecv.Clear();
			}
			finally
			{
				dataRecvSemaphore.Release();
			}
		}
		/// <summary>
		/// Adds received data.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="returnRecv"></param>
		/// <returns>Received data for check or null if returnRecv is false</returns>
		private ByteBuffer addReceivedData(ByteBuffer data, bool returnRecv, CancellationToken cancelToken)
		{
			dataRecvSemaphore.Wait(cancelToken);
			try
			{
				// Add received data
				dataRecv.Add(data);
				if (ClearEcho && dataSent.Count > 0)
				{

					// Echo is stripped only when the accumulated buffer begins with the whole sent
					// block. An echo that is split across Dispatch calls is removed once the full
					// copy has been collected.
					if (dataRecv.IndexOf(dataSent) == 0)
						dataRecv.RemoveRange(dataSent.Count);
				}
				// A buffer copy is returned only while a wait is open, and bytesChecked marks how
				// many bytes the termination test has seen.
				if (returnRecv)
				{
					bytesChecked = dataRecv.Count;
					return new ByteBuffer(dataRecv);
				}
				return null;
			}
			finally
			{
				dataRecvSemaphore.Release();
			}
		}
		private ByteBuffer returnReceivedData(CancellationToken cancelToken)
		{
			dataRecvSemaphore.Wait(cancelToken);
			try
			{
				bytesChecked = dataRecv.Count;
				return new ByteBuffer(dataRecv);
			}
			finally
			{
				dataRecvSemaphore.Release();
			}
		}
		private bool anyDataReceived(CancellationToken cancelToken)
		{
			// Check received data
			ByteBuffer checkSource = returnReceivedData(cancelToken);
			if (checkSource.Count > 0)
			{
				if (terminateWaiting(checkSource))
					return true;
			}
			return false;
		}
		#endregion
		#endregion

		#region misc private methods
		private void setActive(bool active)
		{
			_Active = active;
			if (OnActivityChange != null)
			{
				try
				{
					OnActivityChange();
				}
				catch
				{ }
			}
		}
		#endregion
		#region private resources
		public enum ByteFlowDirection
		{
			Input,
			Output
		}
		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(Communicator));
		public static string rsUserTermination { get { return rm.GetString("CommunicationTerminated"); } }
		public static string rsNoResponse { get { return rm.GetString("NoResponse"); } }
		protected static string rsWaitingForAnswer { get { return rm.GetString("WaitingForAnswer"); } }
		protected static string rsReceiving { get { return rm.GetString("Receiving"); } }
		protected static string rsNoRespond { get { return rm.GetString("DeviceIsNotResponding"); } }
		protected static string rsTimeout { get { return rm.GetString("TimeoutExpired"); } }
		protected static string rsInvalidReply { get { return rm.GetString("ReplyIsInvalid"); } }
		protected static string rsStartReceiveTimeout { get { return rm.GetString("StartReceiveTimeout"); } }
		protected static string rsNextReceiveTimeout { get { return rm.GetString("NextReceiveTimeout"); } }
		protected static string rsResponseTimeout { get { return rm.GetString("ResponseTimeout"); } }
		protected static string rsAutoConnect { get { return rm.GetString("AutoConnect"); } }
		protected static string rsAutoConnectRepeatCount { get { return rm.GetString("AutoConnectRepeatCount"); } }
		protected static string rsClearEcho { get { return rm.GetString("ClearEcho"); } }
		private static string rsConnecting { get { return rm.GetString("Connecting"); } }
		private static string rsConnectingAttempt { get { return rm.GetString("ConnectingAttempt"); } }
		private static string rsDisconnecting { get { return rm.GetString("Disconnecting"); } }
		private static string rsDisconnected { get { return rm.GetString("Disconnected"); } }
		private static string rsConnectedTo { get { return rm.GetString("ConnectedTo"); } }
		private static string rsDisconnectedFrom { get { return rm.GetString("DisconnectedFrom"); } }
		private static string rsUnknownDevice { get { return rm.GetString("Unknown"); } }
		private static string rsErrorDescription { get { return rm.GetString("CurrentSetup"); } }
		#endregion
	}
}
