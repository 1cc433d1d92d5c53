using System.Collections;
using MeterStandIn;
using SelmeVia;
using SelmeVia.Communication.Tcp;
using SelmeVia.Protocols.Flag1;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	/// <summary>IEC 62056-21 readout, programming mode and mode E over TCP against the Flag meter stand-in, then the rules they rest on.</summary>
	public class FlagProtocolTests
	{
		/// <summary>
		/// Every call passes this token, so no test cancels an exchange; a silent meter ends in a
		/// timeout instead.
		/// </summary>
		private static readonly CancellationToken None = CancellationToken.None;

		/// <summary>
		/// The 10000 goes to LoopbackTcp as the timeout, as in TcpCommunicatorTests, which leaves
		/// room for a cold first exchange.
		/// </summary>
		private static TcpCommunicator Connect(FlagMeter meter)
		{
			var com = LoopbackTcp(meter.Port, 10000);
			com.Connect(None);
			return com;
		}

		/// <summary>
		/// mode is ref: the caller passes ByMeterReply to let the identification decide, and gets
		/// back the mode actually used. counters starts empty and is filled with CounterResult
		/// items. raw may be null; when given, it collects the received bytes, which the first test
		/// checks.
		/// </summary>
		private static ArrayList Read(FlagProtocol flag, ref FlagMode mode, out FlagIdentification identification, ByteBuffer raw)
		{
			var counters = new ArrayList();
			// The negotiated rate comes back here but is dropped; the tests that check it call
			// EnterProgramLoop or EnterHdlcMode instead.
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;
			flag.ReadMeter("", 300, ref mode, ref baudRate, out identification, counters, raw, None);
			return counters;
		}

		// The baud rate character of the identification picks mode C (ack, then readout), A (readout with the
		// identification) or B (switch, then readout). Mode B drops bytes read together with the identification (on a line they
		// come at the old baud rate); over TCP a cold first read can catch both, so mode B runs last.
		[Fact]
		public void ReadsOutTheMeterInModesCAB()
		{
			foreach (var (identification, expectedMode, expectedBauds) in new[] { ("SVM4\\2FLAG100", FlagMode.C, new[] { 4800 }), ("SVM-FLAG100", FlagMode.A, new int[0]), ("SVMCFLAG100", FlagMode.B, new[] { 2400 }) })
			{
				using var meter = new FlagMeter(0) { Identification = identification };
				using var com = Connect(meter);
				var bauds = new List<int>();
				// A line that changes its baud rate but not its other parameters: ChangeComParams would add a 0.
				var flag = new FlagProtocol { Com = com, ChangeBaudrate = (baud, _) => { bauds.Add(baud); return true; },
					ComParamsChangeSupported = false, ChangeComParams = (_, _, _, _, _) => bauds.Add(0) };
				FlagMode mode = FlagMode.ByMeterReply;
				var raw = new ByteBuffer();

				ArrayList counters = Read(flag, ref mode, out FlagIdentification ident, raw);

				Assert.Equal(expectedMode, (char) mode);
				// With ComParamsChangeSupported false, only ChangeBaudrate may be called. A stray
				// ChangeComParams call would put a 0 in this list and fail the comparison.
				Assert.Equal(expectedBauds, bauds);
				Assert.Equal(("SVM", "FLAG100"), (ident.Manufacturer, ident.MeterType));
				Assert.Equal(new[] { "F.F=00000000/", "1.8.0=001234.5/kWh", "2.8.0=000042.0/kWh" },
					counters.Cast<CounterResult>().Select(c => c.Register + "=" + c.Value + "/" + c.Unit));
				// raw starts with the identification line, then STX and the first data item:
				// identification and readout land in one buffer.
				Assert.StartsWith("/" + identification + "\r\n\u0002F.F(00000000)\r\n", raw.ToString());
				// The last byte is cut off because it is the BCC. What comes before it must end
				// with the "!" line and ETX.
				Assert.EndsWith("!\r\n\x03", raw.GetRange(0, raw.Count - 1).ToString());
				Assert.Equal(raw.ToString().IndexOf("F.F("), raw.ToString().LastIndexOf("F.F(")); // mode A: identification and readout in one write, each byte once
			}
		}

		[Fact]
		public void ReadoutWithAChangedByteFailsTheBccCheck()
		{
			using var meter = new FlagMeter(0);
			using var com = Connect(meter);
			// The handler only touches a received chunk that contains STX. Taking the readout
			// "F.F(00000000)" from the first test, STX+5 is the first '0', which becomes '1'.
			// Flipping one bit makes the XOR block check character disagree.
			com.AfterDataReceived += data =>
			{
				int stx = data.IndexOf((byte) 2);
				if (stx >= 0)
					data[stx + 5] ^= 1;
			};
			// Keeping the start rate means no ChangeBaudrate callback is needed.
			var flag = new FlagProtocol { Com = com, BaudrateChangeSupported = false };
			FlagMode mode = FlagMode.ByMeterReply;

			var e = Assert.Throws<FlagException>(() => Read(flag, ref mode, out _, null));
			Assert.Equal(FlagExceptionKind.InvalidBCC, e.Kind);
		}

		// Programming mode through GetPassword(seed), R1, W1, SendCommand, then B0 (which has no reply).
		[Fact]
		public void ProgrammingModeReadsWritesAndBreaks()
		{
			using var meter = new FlagMeter(0);
			using var com = Connect(meter);
			// GetPassword parses the seed as hex, XORs it with 0x12345678 and formats 8 hex
			// digits. For example, seed "00000001" gives "12345679". It also stores the seed, so
			// the test can compare it with the out value.
			string seenSeed = null;
			var flag = new FlagProtocol
			{
				Com = com,
				BaudrateChangeSupported = false,
				GetPassword = s => (Convert.ToUInt32(seenSeed = s, 16) ^ 0x12345678).ToString("X8")
			};
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;

			flag.EnterProgramLoop("12345678", 300, FlagPasswordMode.SecurityResult, null, ref baudRate, out _, out string seed, None);
			Assert.Equal(seed, seenSeed);
			Assert.Equal(8, seed.Length);
			Assert.Equal(9600, (int) baudRate);

			DataSet[] read = flag.ExecuteCommand("R1", "1.8.0", "", None);
			Assert.Equal(("1.8.0", "001234.5", "kWh"), (read.Single().Address, read[0].Value, read[0].Unit));

			flag.ExecuteCommandWithAck("W1", "2.8.0", "000050.0", None);
			// The meter keeps value and unit joined by '*', although the write sent only the
			// value.
			Assert.Equal("000050.0*kWh", meter.Registers["2.8.0"]);
			Assert.True(flag.SendCommand("W1", "F.F(00000001)", None));
			Assert.Equal("00000001", meter.Registers["F.F"]);
			// An unknown register is reported as false here, not as an exception.
			Assert.False(flag.SendCommand("W1", "9.9.9(1)", None));
			// A split write keeps each data set within the limit, the '*' before the unit counted.
			Assert.All(DataSet.Create("1.8.0", "5", "kWh", 9), set => Assert.True(set.GetLength() <= 9));

			// The break ends the session; the test sends nothing after it.
			flag.ExecuteB0(None);
		}

		[Fact]
		public void FreePasswordIsSentAsGivenAndAWrongOneFails()
		{
			using var meter = new FlagMeter(0);
			using var com = Connect(meter);
			// A throwing GetPassword proves that free-password mode never asks for a computed
			// password.
			var flag = new FlagProtocol { Com = com, BaudrateChangeSupported = false, GetPassword = s => throw new InvalidOperationException() };
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;

			var e = Assert.Throws<FlagException>(() => flag.EnterProgramLoop("", 300, FlagPasswordMode.FreePassword, "wrong", ref baudRate, out _, None));
			Assert.Equal(FlagExceptionKind.CommandFailed, e.Kind);
			// The failed entry is not fatal to the session: P1 with the right password still
			// succeeds, and then R1 reads a register.
			Assert.True(flag.SendCommand("P1", "(12345678)", None));
			Assert.Equal("000042.0", flag.ExecuteCommand("R1", "2.8.0", "", None).Single().Value);
		}

		// Wake-up, then mode E: the identification offers "\2", the option select is sent and the line
		// switches to 8 data bits, no parity.
		[Fact]
		public void WakesUpAndSwitchesToHdlc()
		{
			using var meter = new FlagMeter(0);
			using var com = Connect(meter);
			var comParams = new List<string>();
			var flag = new FlagProtocol
			{
				Com = com,
				BaudrateChangeSupported = false,
				ChangeComParams = (baud, parity, dataBits, stopBits, _) => comParams.Add(baud + " " + parity + " " + dataBits + " " + stopBits)
			};
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;

			flag.Wakeup(None);
			flag.EnterHdlcMode("", 300, ref baudRate, out FlagIdentification ident, None);

			Assert.Equal(EModeIdentification.HDLCBinaryMode, ident.EMode);
			Assert.Equal(9600, (int) baudRate);
			// Two 7E1 settings at 300 baud come before the switch to 8 data bits with no parity.
			// In that last call, baud and stop bits print as empty.
			Assert.Equal(new[] { "300 Even 7 One", "300 Even 7 One", " None 8 " }, comParams);
		}

		[Fact]
		public void HdlcModeIsRefusedWithoutBackslash2InTheIdentification()
		{
			// This identification has no "\2", so mode E is not offered and EnterHdlcMode must
			// throw.
			using var meter = new FlagMeter(0) { Identification = "SVM5FLAG100" };
			using var com = Connect(meter);
			var flag = new FlagProtocol { Com = com, BaudrateChangeSupported = false };
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;

			Assert.Throws<FlagException>(() => flag.EnterHdlcMode("", 300, ref baudRate, out _, None));
		}

		[Fact]
		public void IdentificationGivesModeBaudRateAndHdlcOffer()
		{
			// Baud character '6' gives mode C at 19200, "\2" offers HDLC, and the trailing spaces
			// and CRLF are not part of the meter type.
			var ident = new FlagIdentification("/SVM6\\2FLAG100  \r\n");
			Assert.Equal((FlagMode.C, 19200, EModeIdentification.HDLCBinaryMode, "FLAG100"),
				((char) ident.FlagMode, (int) ident.OperBaudRate, ident.EMode, ident.MeterType));
			Assert.Equal(('B', 19200), ((char) FlagIdentification.GetFlagMode('F'), (int) FlagIdentification.GetOperBaudRate('F')));
			// An identification cut off before its baud rate character is rejected as
			// WrongDataFormat.
			Assert.Equal(FlagExceptionKind.WrongDataFormat, Assert.Throws<FlagException>(() => new FlagIdentification("/SVM")).Kind);
		}

		[Fact]
		public void ReadoutItemsParseWithAndWithoutUnitAndTimestamp()
		{
			var counters = new ArrayList();
			// The items cover, in order: a value with unit; a storage number after '*' with a
			// compact timestamp; a bare value; and a value with a separated date and time.
			FlagFrame.GetCounters("\x02" + "1.8.0(001234.5*kWh)\r\n1.8.0*12(000999.0)(2401151230)\r\n0.9.1(123456)\r\n"
				+ "1.6.0(00.512*kW)(24-01-15 12:45)\r\n!\r\n", counters);

			Assert.Equal(new[] { "1.8.0=001234.5/kWh", "1.8.0*12=000999.0/kWh", "0.9.1=123456/", "1.6.0=00.512/kW" },
				counters.Cast<CounterResult>().Select(c => c.Register + "=" + c.Value + "/" + c.Unit));
			var stored = (CounterResult) counters[1];
			Assert.Equal((12, new DateTime(2024, 1, 15, 12, 30, 0)), (stored.StorageNumber, stored.TimeStamp));
			Assert.Equal(new DateTime(2024, 1, 15, 12, 45, 0), ((CounterResult) counters[3]).TimeStamp);
			// With no timestamp given, the item keeps DateTime.MinValue.
			Assert.Equal(DateTime.MinValue, ((CounterResult) counters[2]).TimeStamp);

			// "no date" in the second bracket cannot be parsed as a timestamp, so the whole
			// readout fails.
			var e = Assert.Throws<FlagException>(() => FlagFrame.GetCounters("\x02" + "0.9.1(1)\r\n1.8.0(5)(no date)\r\n!\r\n", new ArrayList()));
			Assert.Equal(FlagExceptionKind.DataParsingFailed, e.Kind);
			Assert.EndsWith(": 1", e.Message);
		}

		[Fact]
		public void CommandReplyDataSetsParseWithAndWithoutUnitAndTellTheLastBlock()
		{
			int index = 0;
			// index is ref: parsing starts there and leaves it past the message. EOT marks a block
			// with more to follow, so isLast is false. The trailing byte fills the place after the
			// end character.
			DataSet[] sets = FlagFrame.ParseDataMessage(new ByteBuffer("\x02" + "1.8.0(5*kWh)\r\n2.8.0(7)\x04\x00"), ref index, out bool isLast);
			Assert.False(isLast);
			Assert.Equal(new[] { "1.8.0=5/kWh", "2.8.0=7/" }, sets.Select(s => s.Address + "=" + s.Value + "/" + s.Unit));

			index = 0;
			// ETX ends the last block, so isLast turns true.
			FlagFrame.ParseDataMessage(new ByteBuffer("\x02(1)\x03\x00"), ref index, out isLast);
			Assert.True(isLast);
		}
	}
}
