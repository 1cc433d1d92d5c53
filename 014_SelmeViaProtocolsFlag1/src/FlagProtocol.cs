/*
 * Drives one side of a serial meter conversation: it wakes the line, reads a meter readout in mode
 * A, B, C or E, enters a password-protected programming session, and sends commands that expect an
 * ACK or data reply. Every exchange goes through the inherited Com object, with predicate methods
 * telling it when a reply is complete. Baud rate and frame changes go through caller-supplied
 * delegates, so the caller must set ChangeBaudrate before any operation while
 * BaudrateChangeSupported is true. ReadMeter and EnterProgramLoop reset the shared readingIdent
 * and readingData flags, which the predicates use to show each status message only once per
 * operation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SelmeVia;
using SelmeVia.Communication;

namespace SelmeVia.Protocols.Flag1
{
	/// <summary>
	/// Represents a method that changes the baudrate.
	/// </summary>
	public delegate bool ChangeBaudrateProc(int baud, CancellationToken cancelToken);

	/// <summary>
	/// Represents a method that changes the communication parameters.
	// "null"-value of parameter  indicates that parameter is unchanged
	/// </summary>
	public delegate void ChangeComParamsProc(int? baud, string parity, int? dataBitsCount, string stopBits, CancellationToken cancelToken);

	/// <summary>
	/// Represents a method that gives the result for a challenge.
	/// </summary>
	public delegate string GetPasswordProc(string aSeed);

	/// <summary>
	/// The numeric value becomes the digit after 'P' in the password command sent by
	/// EnterProgramLoop, so SecurityOperand sends "P0", FreePassword "P1" and SecurityResult "P2".
	/// </summary>
	public enum FlagPasswordMode { SecurityOperand = 0, FreePassword = 1, SecurityResult = 2 }

	/// <summary>
	/// Shares one Com channel across calls, so operations on one instance must not overlap: they
	/// temporarily change Com settings and the readingIdent and readingData fields.
	/// </summary>
	public class FlagProtocol : Protocol
	{
		/// <summary>
		/// A procedure that changes the baudrate.
		/// </summary>
		public ChangeBaudrateProc ChangeBaudrate;

		/// <summary>
		/// A procedure that changes the communication parameters.
		/// </summary>
		public ChangeComParamsProc ChangeComParams;

		/// <summary>
		/// A procedure that gives a result for a challenge.
		/// </summary>
		public GetPasswordProc GetPassword;

		/// <summary>
		/// Indicates if checking block check characters should be ignored.
		/// </summary>
		public bool IgnoreBCC;

		public FlagProtocol() : base() { }

		/// <summary>
		/// When false, changeBaudrate does nothing; when true, a missing ChangeBaudrate delegate
		/// throws NullReferenceException.
		/// </summary>
		public bool BaudrateChangeSupported = true;
		/// <summary>
		/// When false, or when ChangeComParams is null, frame changes are skipped without error.
		/// </summary>
		public bool ComParamsChangeSupported = true;

		/// <summary>
		/// Reset at the start of ReadMeter and EnterProgramLoop, then set by the first wait
		/// predicate that runs, so the matching status message is shown once per operation.
		/// </summary>
		private bool readingIdent, readingData;

		/// <summary>
		/// Opens the line at the starting rate, then sends a 41-byte buffer and waits a fixed 3000
		/// ms, without reading any reply.
		/// </summary>
		public void Wakeup(CancellationToken cancelToken, int startingBaudrate = 300, bool keepComParameters = false)
		{
			showStatus(rsWakeup);
			ByteBuffer buf = new byte[41];

			// With keepComParameters only the baud rate changes; otherwise the frame is set to 7
			// data bits, even parity and one stop bit.
			if (keepComParameters)
				changeBaudrate(startingBaudrate, cancelToken);
			else
				changeComParams(startingBaudrate,
					"Even",
					7,
					"One", cancelToken);

			Communicator.ByteDisplayModes oldByteDisplayMode = Com.ByteDisplayMode;
			Com.ByteDisplayMode = Communicator.ByteDisplayModes.Chars;
			// Lets the fixed-time wait end without a reply being treated as an error.
			Com.IgnoreNoResponse = true;

			try
			{
				Com.WaitForTime(buf, 3000, cancelToken);
			}
			finally
			{
				Com.ByteDisplayMode = oldByteDisplayMode;
				// Resets to false rather than to its earlier value.
				Com.IgnoreNoResponse = false;
			}
		}

		/// <summary>
		/// Reads data from a meter using the Flag protocol.
		/// </summary>
		/// <param name="address">The meter's address.</param>
		/// <param name="mode">Selected flag mode. If left as 0 then identification is detected automatically.</param>
		/// <param name="identification">Returns flag meter identification, if the operation was successful; otherwiese returns null.</param>
		/// <param name="counters">Returns counter values, if the operation was successful; otherwiese returns null.</param>
		public void ReadMeter(string address, int startingBaudRate, ref FlagMode mode, ref OperBaudRate operBaudRate, out FlagIdentification identification, ArrayList counterList, ByteBuffer rawData, CancellationToken cancelToken, bool keepComParameters = false, char customReadingIdentificationModeC = '0')
		{
			// Uses "/?" as the default request.
			ReadMeter("/?", address, startingBaudRate, ref mode, ref operBaudRate, out identification, counterList, rawData, cancelToken, keepComParameters, customReadingIdentificationModeC);
		}

		/// <summary>
		/// Reads data from a meter using the Flag protocol.
		/// </summary>
		/// <param name="request">Request message.</param>
		/// <param name="address">The meter's address.</param>
		/// <param name="mode">Selected flag mode. If left as 0 then identification is detected automatically.</param>
		/// <param name="identification">Returns flag meter identification, if the operation was successful; otherwiese returns null.</param>
		/// <param name="counters">Returns counter values, if the operation was successful; otherwiese returns null.</param>
		public void ReadMeter(string request, string address, int startingBaudRate, ref FlagMode mode, ref OperBaudRate operBaudRate, out FlagIdentification identification, ArrayList counterList, ByteBuffer rawData, CancellationToken cancelToken, bool keepComParameters = false, char customReadingIdentificationModeC = '0')
		{
			// An empty identification is returned if the read fails before the meter's reply is
			// parsed.
			identification = new FlagIdentification();
			counterList.Clear();
			readingIdent = false;
			readingData = false;

			if (keepComParameters)
				changeBaudrate(startingBaudRate, cancelToken);
			else
				changeComParams(startingBaudRate,
					"Even",
					7,
					"One", cancelToken);

			checkTermination(cancelToken);

			// Masks every received byte to 7 bits while reading; the finally block removes the
			// handler so later operations get raw bytes.
			Com.AfterDataReceived += clearMostSignificantBit;
			try
			{

				ByteBuffer data = FlagFrame.ReadingRequest(request, address);

				showStatus(rsSendingAppeal);
				// After the wait, data holds the received bytes up to the first CRLF, and
				// waitForEndOfReadout is then armed for the following reads.
				Com.WaitFor(data, waitForIdent, cancelToken);
				Com.BeginWaiting(waitForEndOfReadout);

				// Drops any bytes received before the '/' that starts the identification; pos 0
				// and a missing '/' leave data unchanged.
				int pos = data.IndexOf('/');
				if (pos > 0) data = data.GetRange(pos, data.Count - pos);

				byte[] buf = new ByteBuffer(data);
				if (rawData != null)
					rawData.Add(buf);

				// At least five bytes are needed because the byte at index 4 gives the mode and
				// baud rate; for example "/ABC5..." gives '5'.
				if (buf.Length < 5)
					throw new FlagException(FlagExceptionKind.WrongDataFormat, FlagFrame.rsWrongDataFormat);

				identification = new FlagIdentification(System.Text.Encoding.ASCII.GetString(buf, 0, buf.Length));

				if (mode == 0)
					mode = FlagIdentification.GetFlagMode((char)buf[4]);

				// Mode A
				if (mode == FlagMode.A)
				{
					showStatus(rsDetectedModeA);
					// dating
					pos = data.IndexOf(FlagFrame.bCRLF) + 2;
					if (pos <= buf.Length) // there is dating data in data10 - time and date
					{
						// The identification and rawData keep only the identification line; the readout
						// read with it is added to rawData below.
						rawData?.RemoveRange(rawData.Count - buf.Length + pos, buf.Length - pos);
						buf = data.GetRange(0, pos);
						identification = new FlagIdentification(System.Text.Encoding.ASCII.GetString(buf, 0, buf.Length));
					}
					// data now starts at the readout, so the mode-specific branches and the common
					// parsing below work on readout bytes only.
					data.RemoveRange(0, pos);

					// Reads more without sending when nothing followed the identification or when
					// the ETX and BCC have not yet arrived.
					if (data.Count == 0 || !waitForETXBCC(data)) // if no more data then read the next part of readout
					{
						ByteBuffer data3 = new ByteBuffer();
						Com.WaitForWithoutSend(data3, cancelToken);
						data.Add(data3);
					}
				}
				// Mode B
				else if (mode == FlagMode.B)
				{
					showStatus(rsDetectedModeB);
					data.Clear();
					// Mode B switches straight to the rate coded in the identification and sends
					// no acknowledgement before reading.
					changeBaudrate((int)FlagIdentification.GetOperBaudRate((char)buf[4]), cancelToken); // changing baudrate
					Com.WaitForWithoutSend(data, cancelToken);
				}
				// Mode C
				else if (mode == FlagMode.C)
				{
					showStatus(rsDetectedModeC);
					// ByMeterReply is replaced by the rate the meter offered, and the chosen rate
					// is returned to the caller through the ref parameter.
					if (operBaudRate == OperBaudRate.ByMeterReply)
						operBaudRate = FlagIdentification.GetOperBaudRate((char)buf[4]);
					data = FlagFrame.ACK(operBaudRate, customReadingIdentificationModeC);
					// OperBaudRate values are used directly as baud numbers, so the rate is
					// switched after the ACK only when it differs from the starting rate.
					sendWithWaitAndChangeBaudrate(data, waitForEndOfReadout, (int)operBaudRate, operBaudRate != (OperBaudRate)startingBaudRate, cancelToken);
				}
				else if ((int)mode == (int)FlagMode.E)
				{
					showStatus(rsChosenModeE);

					int idx = data.IndexOf('\\');
					// Requires a backslash in the identification; if a byte follows it, that byte
					// must be one of the two accepted values, else mode E is refused.
					if (idx == -1 || (data.Count > (idx + 1) && data[idx + 1] != 0x32 && data[idx + 1] != 0x40) )
						throw new FlagException(rsModeENotSupported);

					if (operBaudRate == OperBaudRate.ByMeterReply)
						operBaudRate = FlagIdentification.GetOperBaudRate((char)buf[4]);
					ByteBuffer ack = FlagFrame.HdlcRequest(operBaudRate);

					int oldTimeout = Com.Timeout;
					// A shorter 1500 ms timeout is used, and a timeout is ignored, so the switch
					// to HDLC proceeds even if the meter sends no CRLF; other errors still
					// propagate.
					Com.Timeout = 1500;
					try
					{
						try
						{
							sendWithWaitAndChangeBaudrate(ack, waitForHdlcEnterCRLF, (int)operBaudRate, operBaudRate != (OperBaudRate)startingBaudRate, cancelToken);
						}
						catch (ComException x)
						{
							if (!x.TimedOut) throw;
						}
					}
					finally
					{
						Com.Timeout = oldTimeout;
					}

					// Null keeps the baud rate and stop bits; only parity and data bits change, to
					// the 8-bit frame used after entering HDLC.
					changeComParams(null, "None", 8, null, cancelToken);
				}

				// Mode E has no readout to parse, so identification is its only result.
				if (mode != FlagMode.E)
				{
					pos = data.IndexOf(FlagFrame.bReadoutTerminator);
					// Keeps the terminator plus the single byte after it, which is the BCC; with
					// the terminator at p and length L, bytes 0 to p+L are kept.
					int pos2 = pos + FlagFrame.bReadoutTerminator.Count + 1; // 1 is end-of-readout character position
					if (pos2 < data.Count)
						data = data.GetRange(0, pos2);
					if (rawData != null)
						rawData.Add(data);
					// The BCC is checked before the last byte is trimmed, and the readout is
					// already in rawData if this throws.
					if (!IgnoreBCC && !FlagFrame.CheckBCC(data))
						throw new FlagException(FlagExceptionKind.InvalidBCC, rsInvalidBCC);

					// Removes the BCC byte so only readout text reaches the counter parser.
					if (pos2 - 1 < data.Count)
						data = data.GetRange(0, pos2 - 1);
					if (data.Count > 0)
						FlagFrame.GetCounters(System.Text.Encoding.ASCII.GetString(data, 0, data.Count), counterList);
				}
			}
			finally
			{
				Com.AfterDataReceived -= clearMostSignificantBit;
			}
		}

		public void EnterProgramLoop(string aAddress, int startingBaudRate, FlagPasswordMode aPasswordMode, string aPassword, ref OperBaudRate aOperBaudRate, out FlagIdentification aIdentification, CancellationToken cancelToken, bool keepComParameters = false)
		{
			string seed;
			EnterProgramLoop(aAddress, startingBaudRate, aPasswordMode, aPassword, ref aOperBaudRate, out aIdentification, out seed, cancelToken, keepComParameters);
		}

		public void EnterProgramLoop(string aAddress, int startingBaudRate, FlagPasswordMode aPasswordMode, string aPassword, ref OperBaudRate aOperBaudRate, out FlagIdentification aIdentification, out string seed, CancellationToken cancelToken, bool keepComParameters = false)
		{
			seed = "";
			aIdentification = new FlagIdentification();
			readingIdent = false;
			readingData = false;

			// set default communication parameters
			if (keepComParameters)
				changeBaudrate(startingBaudRate, cancelToken);
			else
				changeComParams(startingBaudRate,
					"Even",
					7,
					"One", cancelToken);

			checkTermination(cancelToken);

			ByteBuffer data = FlagFrame.RequestMessage(aAddress);

			showStatus(rsSendingAppeal);
			// The request is sent at the starting rate, with the rate set again to that same value
			// before the identification is read.
			sendWithWaitAndChangeBaudrate(data, waitForIdent, startingBaudRate, true, cancelToken);

			int pos = data.IndexOf('/');
			if (pos > 0)
				data = data.GetRange(pos, data.Count - pos);

			byte[] buf = new ByteBuffer(data);

			if (buf.Length < 5)
				throw new FlagException(FlagExceptionKind.WrongDataFormat, FlagFrame.rsWrongDataFormat);

			aIdentification = new FlagIdentification(System.Text.Encoding.ASCII.GetString(buf, 0, buf.Length));

			showStatus(rsSwitchToProgramLoop);

			if (aOperBaudRate == OperBaudRate.ByMeterReply)
				aOperBaudRate = FlagIdentification.GetOperBaudRate((char)buf[4]);
			// The ACK is built with its second argument true, and the reply is read until ETX or
			// EOT plus one trailing byte, or a leading ACK or NAK.
			data = FlagFrame.ACK(aOperBaudRate, true);
			// sending ACK
			sendWithWaitAndChangeBaudrate(data, waitForETXBCC, (int)aOperBaudRate, aOperBaudRate != (OperBaudRate)startingBaudRate, cancelToken);

			// A reply of fewer than five bytes ends the method without sending any password.
			if (data.Count < 5)
				return;

			// A seed is extracted unless a non-empty free password was given, and the callback's
			// result replaces aPassword.
			if (aPasswordMode != FlagPasswordMode.FreePassword || string.IsNullOrEmpty(aPassword))
			{
				// calculating response
				// data contains challenge here
				int idx1 = 4;
				if (data[idx1] == '(')
					idx1++;
				// Skips the first four bytes and the last two, plus any enclosing parentheses; for
				// a 12-byte reply with '(' at 4 and ')' at 9, the seed is bytes 5 to 8.
				int idx2 = data.Count - 3;
				if (data[idx2] != ')')
					idx2++;

				seed = data.ToString().Substring(idx1, idx2 - idx1);
				aPassword = DoGetPassword(seed);
			}
			if (aPassword == null)
				aPassword = "";

			// Throws FlagException if the meter does not reply with ACK.
			SendCommandExc("P" + ((char)(((uint)'0') + (uint)aPasswordMode)).ToString(), "(" + aPassword + ")",cancelToken);
		}

		public bool SendCommand(string aCommand, CancellationToken cancelToken)
		{
			ByteBuffer answer = new ByteBuffer();
			answer.Add(FlagFrame.bSOH);
			answer.Add(aCommand);
			answer.Add(FlagFrame.bETX);
			answer.Add(FlagFrame.GetBCC(answer));

			// Waits for ASCII ACK (6) or NAK (0x15); the same buffer then holds the reply, and
			// only an ACK in it counts as success.
			Com.WaitForByte(answer, new byte[] { 6, 0x15 }, cancelToken);
			return answer.IndexOf(6) >= 0;
		}

		public bool SendCommand(string aCommand, string aData, CancellationToken cancelToken)
		{
			ByteBuffer answer = new ByteBuffer();
			answer.Add(FlagFrame.bSOH);
			answer.Add(aCommand);
			answer.Add(FlagFrame.bSTX);
			answer.Add(aData);
			answer.Add(FlagFrame.bETX);
			answer.Add(FlagFrame.GetBCC(answer));
			Com.WaitForByte(answer, new byte[] { 6, 0x15 }, cancelToken);
			return answer.IndexOf(6) >= 0;
		}

		public DataSet[] ExecuteCommand(string cmdIdentifier, string address, string value, CancellationToken cancelToken, string unit = "", int maxMsqLength = int.MaxValue)
		{
			List<DataSet> lstDataSet = new List<DataSet>();

			ByteBuffer[] cmds = FlagFrame.CreateCommands(cmdIdentifier, address, value, unit, maxMsqLength);
			for (int i = 0; i < cmds.Length; i++)
			{
				cancelToken.ThrowIfCancellationRequested();
				ByteBuffer data = cmds[i];

				// Every command before the last must be acknowledged with ACK; only the last one
				// is answered with data.
				if (i == cmds.Length - 1)
				{
					bool dataComplete = false;
					// Keeps reading data messages until ParseDataMessage reports completion,
					// appending the data sets from each message.
					while (!dataComplete)
					{
						cancelToken.ThrowIfCancellationRequested();
						Com.WaitFor(data, FlagFrame.IsCompleteDataMessage, cancelToken);

						int j = 0;
						while (j < data.Count && data[j] != FlagFrame.bSTX) j++;
						lstDataSet.AddRange(FlagFrame.ParseDataMessage(data, ref j, out dataComplete));
						// Cleared so the next round parses only the newly received message.
						data.Clear();
					}
				}
				else
				{
					Com.WaitForByte(data, new byte[] { 6 }, cancelToken);
				}
			}

			return lstDataSet.ToArray();
		}

		public void ExecuteCommandWithAck(string cmdIdentifier, string address, string value, CancellationToken cancelToken, string unit = "", int maxMsqLength = int.MaxValue)
		{
			ByteBuffer[] cmds = FlagFrame.CreateCommands(cmdIdentifier, address, value, unit, maxMsqLength);
			for (int i = 0; i < cmds.Length; i++)
			{
				cancelToken.ThrowIfCancellationRequested();
				Com.WaitForByte(cmds[i], new byte[] { 6 }, cancelToken);
			}
		}

		public void ExecuteB0(CancellationToken cancelToken)
		{
			ByteBuffer[] cmds = FlagFrame.CreateCommands("B0", "", "", "", int.MaxValue);
			for (int i = 0; i < cmds.Length; i++)
			{
				cancelToken.ThrowIfCancellationRequested();
				// Each part gets a fixed 1000 ms wait and no reply check.
				Com.WaitForTime(cmds[i], 1000, cancelToken);
			}
		}

		public void SendCommandExc(string aCommand, string aData, CancellationToken cancelToken)
		{
			if (!SendCommand(aCommand, aData, cancelToken))
				throw new FlagException(FlagExceptionKind.CommandFailed, rsCommandFailed);
		}
		protected string DoGetPassword(string aSeed)
		{
			string result = "";

			// Returns an empty string when no callback is set; a null from the callback is turned
			// into "" at the call site in EnterProgramLoop.
			if (GetPassword != null)
				result = GetPassword(aSeed);

			return result;
		}

		/// <summary>
		/// Tries to enter Hdlc mode.
		/// </summary>
		/// <param name="address"></param>
		/// <param name="startingBaudRate"></param>
		public void EnterHdlcMode(string address, int startingBaudRate, ref OperBaudRate operBaudRate, out FlagIdentification identification, CancellationToken cancelToken)
		{
			identification = null;
			// Makes up to three forced mode-E reads: cancellation is rethrown at once, any other
			// error is retried, and the error from the third attempt is thrown.
			for (int i = 0; i < 3; i++)
			{
				cancelToken.ThrowIfCancellationRequested();
				try
				{
					FlagMode mode = FlagMode.E;
					ArrayList counterList = new ArrayList();
					ByteBuffer rawData = new ByteBuffer();
					ReadMeter(address, startingBaudRate, ref mode, ref operBaudRate, out identification, counterList, rawData, cancelToken);
				}
				catch (OperationCanceledException)
				{
					throw;
				}
				catch (Exception)
				{
					if (i >= (3 - 1))
						throw;
					else
						continue;
				}

				break;
			}
		}

		protected void checkTermination(CancellationToken cancelToken)
		{
			cancelToken.ThrowIfCancellationRequested();
		}
		/// <summary>
		/// Checks for the identification code.
		/// </summary>
		/// <returns></returns>
		protected bool waitForIdent(ByteBuffer data)
		{
			if (!readingIdent)
			{
				readingIdent = true;
				showStatus(rsReadingIdent);
			}

			// Complete once CRLF appears after at least one byte.
			int pos = data.IndexOf(FlagFrame.bCRLF);
			return pos > 0;
		}
		/// <summary>
		/// Checks for ETX or EOT character - end of data set or data item.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		protected bool waitForETXBCC(ByteBuffer data)
		{
			if (!readingData)
			{
				readingData = true;
				showStatus(rsReadingData);
			}

			if (data.Count == 0)
				return false;

			// A leading ACK or NAK byte completes the reply at once.
			if (data[0] == 6 || data[0] == 21)
				return true;

			// ETX or EOT counts only when it is not the first byte and at least one byte (the BCC)
			// follows; a 10-byte buffer ending in ETX waits for an 11th byte.
			int pos = data.IndexOf(3);
			if (pos > 0 && pos < data.Count - 1)
				return true;

			pos = data.IndexOf(4);
			return pos > 0 && (pos < data.Count - 1) ;
		}
		protected bool waitForEndOfReadout(ByteBuffer data)
		{
			if(!readingData)
			{
				readingData = true;
				showStatus(rsReadingData);
			}

			int pos = data.IndexOf(FlagFrame.bReadoutTerminator);
			// True only when the terminator is past index 0 and at least one more byte, the BCC,
			// has arrived after it.
			bool result = pos > 0 && pos < data.Count - FlagFrame.bReadoutTerminator.Count;
			return result;
		}
		protected bool waitForCRLF(ByteBuffer data)
		{
			if (!readingData)
			{
				readingData = true;
				showStatus(rsWaitingForAck);
			}

			int pos = data.IndexOf(FlagFrame.crlfTerminator);
			return pos > 0 && pos < data.Count - FlagFrame.crlfTerminator.Count;
		}

		protected bool waitForHdlcEnterCRLF(ByteBuffer data)
		{
			int pos = data.IndexOf(FlagFrame.crlfTerminator);
			// Unlike the other predicates, a CRLF at index 0 counts and no byte after it is
			// needed.
			return pos > -1;
		}

		protected void changeComParams(int? baud, string parity, int? dataBitsCount, string stopBits, CancellationToken cancelToken)
		{
			if (ComParamsChangeSupported && ChangeComParams != null)
				ChangeComParams(baud, parity, dataBitsCount, stopBits, cancelToken);
		}
		protected void sendWithWaitAndChangeBaudrate(ByteBuffer data, WaitingTerminateProc termitateProc, int baudrateAfterSend, bool changeBaudrateEnabled, CancellationToken canceltoken)
		{
			// The rate is switched after sending but before reading, so the reply is read at the
			// new rate; data is cleared so it ends up holding only the reply.
			Com.Send(data, canceltoken);
			if (changeBaudrateEnabled)
				changeBaudrate(baudrateAfterSend, canceltoken);
			data.Clear();
			Com.WaitFor(data, termitateProc, canceltoken);
		}

		private void changeBaudrate(int baud, CancellationToken cancelToken)
		{
			if (BaudrateChangeSupported)
			{
				if (ChangeBaudrate == null)
					throw new NullReferenceException("ChangeBaudrate procedure is not set.");
				ChangeBaudrate(baud, cancelToken);
			}
		}
		// read modulus 128 and converting to ordinal format
		private void clearMostSignificantBit(ByteBuffer data)
		{
			// Keeps the low 7 bits of each byte to match the 7-bit frame, so 0xB0 becomes 0x30.
			for (int i = 0; i < data.Count; i++)
				data[i] = (byte)((uint)data[i] & 0x7f);
		}

		/// <summary>
		/// Each status and error property looks up its text in this resource manager whenever it is
		/// read.
		/// </summary>
		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(FlagProtocol));
		private static string rsSendingAppeal { get { return rm.GetString("SendingAppeal"); } }
		private static string rsReadingIdent { get { return rm.GetString("ReadingIdent"); } }
		private static string rsReadingData { get { return rm.GetString("ReadingData"); } }
		private static string rsWaitingForAck { get { return rm.GetString("WaitingForAck"); } }
		private static string rsDetectedModeA { get { return rm.GetString("DetectedModeA"); } }
		private static string rsDetectedModeB { get { return rm.GetString("DetectedModeB"); } }
		private static string rsDetectedModeC { get { return rm.GetString("DetectedModeC"); } }
		private static string rsChosenModeE { get { return rm.GetString("ChosenModeE"); } }
		private static string rsInvalidBCC { get { return rm.GetString("InvalidBCC"); } }
		private static string rsWakeup { get { return rm.GetString("Wakeup"); } }
		private static string rsModeENotSupported { get { return rm.GetString("ModeENotSupported"); } }
		private static string rsSwitchToProgramLoop { get { return rm.GetString("SwitchToProgramLoop"); } }
		private static string rsCommandFailed { get { return rm.GetString("CommandFailed"); } }
	}
}
