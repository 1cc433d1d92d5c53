/*
 * Checks the listener side of the library. A TcpListener accepts connections that push data and
 * hands the accumulated bytes to AdditionalDispatch, which decides whether to keep waiting, reply
 * or fail. It forwards the data to a registered TcpCommunicator and writes a daily log, read back
 * with LoadLog and ParseLogMessageLine. The last two tests store listeners to XML and load them
 * back by concrete type, and check how received bytes turn into log lines. Push plays the meter:
 * it sends parts with pauses and returns everything the listener sent before closing.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Plc;
using SelmeVia.Communication.Tcp;
using Xunit;
using TcpListener = SelmeVia.Communication.Tcp.TcpListener;

namespace SelmeVia.Tests
{
	public class ListenerTests
	{
		/// <summary>
		/// Asks the OS for a free loopback port, then releases it so the listener can bind it
		/// afterwards.
		/// </summary>
		private static int FreePort()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>A meter that connects, pushes its parts and reads until the listener closes.</summary>
		private static string Push(int port, params string[] parts)
		{
			using var client = new TcpClient("127.0.0.1", port);
			var stream = client.GetStream();
			foreach (var part in parts)
			{
				stream.Write(Encoding.ASCII.GetBytes(part));
				// The pause makes each part arrive as a separate reception, so the dispatch sees
				// the data grow step by step.
				Thread.Sleep(150);
			}
			var reply = new MemoryStream();
			// CopyTo returns only once the listener closes the connection, so the result is the
			// whole reply.
			stream.CopyTo(reply);
			return Encoding.ASCII.GetString(reply.ToArray());
		}

		[Fact]
		public void TcpListenerDispatchesPushedDataRepliesAndKeepsADailyLog()
		{
			// A fixed clock through OnGetCurrentTime makes the log timestamps and the file name,
			// "Push20240506.log", predictable.
			var now = new DateTime(2024, 5, 6, 7, 8, 9, 10);
			string dir = Directory.CreateTempSubdirectory().FullName;
			using var listener = new TcpListener { ID = 3, Name = "Push", Address = "127.0.0.1", Port = FreePort(), LogDir = dir, OnGetCurrentTime = () => now };
			listener.AdditionalDispatch = (DispatchDataParams p, out bool keep, CancellationToken ct) =>
			{
				string text = p.Data.ToString();
				// A thrown exception becomes an 'E' log line and closes the connection without a
				// reply, so Push returns "".
				if (text.StartsWith("BAD"))
					throw new InvalidDataException("not a frame");
				// keep true means the dispatch has no reply yet, so it returns null.
				keep = !text.EndsWith("\n"); // a frame ends with LF: until then the connection stays and its data grows
				if (keep)
					return null;
				// Lines added through AddLogLine show up with prefix 'P' in the log.
				p.AddLogLine("frame " + text.Trim() + " from " + p.SourceParams["Address"]);
				return new ByteBuffer("ACK " + text);
			};
			var connected = new List<string>();
			listener.OnConnected = (client, source) => { lock (connected) connected.Add(client); };
			using var com = new TcpCommunicator();
			com.ConnectionParams["Address"] = "127.0.0.1";
			string seen = null;
			// The predicate runs on each arrival and records the text seen so far. It ends the
			// wait at the first LF, so seen holds the whole frame.
			com.BeginWaiting(d => (seen = d.ToString()).EndsWith("\n"));
			listener.RegisterCommunicator(com, CancellationToken.None);

			listener.Start();
			Assert.True(listener.Active);
			Assert.Equal("ACK PART1PART2\n", Push(listener.Port, "PART1", "PART2\n"));
			Assert.Equal("", Push(listener.Port, "BAD\n"));
			listener.ShutDown();
			Assert.False(listener.Active);

			// The two parts reach the communicator once each and in sending order.
			Assert.Equal("PART1PART2\n", seen); // each piece once, in order
			Assert.Equal(2, connected.Count);
			Assert.All(connected, c => Assert.StartsWith("127.0.0.1:", c));
			// Every line must parse and carry the fixed time, which also shows that all lines went
			// into the day's file.
			var lines = listener.LoadLog(now.Date).Select(l =>
			{
				Assert.True(Listener.ParseLogMessageLine(l, out DateTime t, out string message, out char prefix));
				Assert.Equal(now, t);
				return (prefix, message);
			}).ToList();
			Assert.True(File.Exists(Path.Combine(dir, "Push20240506.log")));
			Assert.Contains(('P', "frame PART1PART2 from 127.0.0.1"), lines);
			Assert.Contains(lines, l => l.prefix == 'E' && l.message.EndsWith("not a frame"));
			Assert.Contains(lines, l => l.prefix == 'C');
		}

		[Fact]
		public void ListenersComeBackFromTheirXmlFile()
		{
			string file = Path.GetTempFileName();
			new TcpListener
			{
				ID = 4, Name = "Meters", Address = "127.0.0.1", Port = 4059, Debug = true, ActiveOnStartup = false,
				ByteDisplayMode = Communicator.ByteDisplayModes.Lines, DisplayBytesLength = 32,
				InputLineSeparator = new ByteBuffer(new byte[] { 3 }), OutputEncoding = Encoding.UTF8
			}.Store(file);
			// The display mode is stored by its enum name, not its number.
			Assert.Contains("<ByteDisplayMode>Lines</ByteDisplayMode>", File.ReadAllText(file));
			// Load gives back the concrete listener type written to the file, so the cast checks
			// that the type was stored too.
			var tcp = Assert.IsType<TcpListener>(Listener.Load(file));
			Assert.Equal((4, "Meters", "127.0.0.1", 4059, true, false), (tcp.ID, tcp.Name, tcp.Address, tcp.Port, tcp.Debug, tcp.ActiveOnStartup));
			Assert.Equal((Communicator.ByteDisplayModes.Lines, 32, "03", Encoding.UTF8.CodePage),
				(tcp.ByteDisplayMode, tcp.DisplayBytesLength, tcp.InputLineSeparator.AsHexStringLSB, tcp.OutputEncoding.CodePage));
			// A TcpListener stores no listener parameters, so none come back.
			Assert.Empty(tcp.ListenerParams);

			var plc = new PlcListener { Name = "Prime" };
			plc.ListenerParams["DriverMgmPort"] = "4063";
			plc.Store(file);
			var loaded = Assert.IsType<PlcListener>(Listener.Load(file));
			// The keys are compared in order with their values, so the loaded collection must keep
			// both.
			Assert.Equal(plc.ListenerParams.AllKeys.Select(k => k + "=" + plc.ListenerParams[k]), loaded.ListenerParams.AllKeys.Select(k => k + "=" + loaded.ListenerParams[k]));
			File.Delete(file);
		}

		[Fact]
		public void LogLinesAreWrittenAndParsedBack()
		{
			using var listener = new TcpListener { DisplayBytesLength = 4 };
			var data = new ByteBuffer("AB\r\nCD");
			listener.ByteDisplayMode = Communicator.ByteDisplayModes.Hex;
			// Hex cuts the 6 bytes into lines of DisplayBytesLength 4 bytes each. Input lines
			// start with ">>", output lines with "<<".
			Assert.Equal(new[] { ">> 41|42|0D|0A", ">> 43|44" }, listener.CreateLogDataLines(Communicator.ByteFlowDirection.Input, data));
			listener.ByteDisplayMode = Communicator.ByteDisplayModes.Dec;
			Assert.Equal(new[] { "<< 065|066|013|010", "<< 067|068" }, listener.CreateLogDataLines(Communicator.ByteFlowDirection.Output, data));
			listener.ByteDisplayMode = Communicator.ByteDisplayModes.Chars; // cut by DisplayBytesLength
			Assert.Equal(new[] { ">> AB#0D#0A", ">> CD" }, listener.CreateLogDataLines(Communicator.ByteFlowDirection.Input, data));
			listener.ByteDisplayMode = Communicator.ByteDisplayModes.Lines; // cut at the line separator
			listener.DisplayBytesLength = 1;
			// With DisplayBytesLength 1, the cut after CRLF shows that Lines mode splits at the
			// separator and not by length.
			Assert.Equal(new[] { ">> AB#0D#0A", ">> CD" }, listener.CreateLogDataLines(Communicator.ByteFlowDirection.Input, data));
			listener.ByteDisplayMode = Communicator.ByteDisplayModes.None;
			Assert.Empty(listener.CreateLogDataLines(Communicator.ByteFlowDirection.Input, data));

			// A log line is a prefix, a date and time with milliseconds, and a colon; the message
			// after it is trimmed at both ends.
			Assert.True(Listener.ParseLogMessageLine("P 2024-05-06 07:08:09.010:  frame 1 ", out DateTime t, out string message, out char prefix));
			Assert.Equal((new DateTime(2024, 5, 6, 7, 8, 9, 10), "frame 1", 'P'), (t, message, prefix));
			// A line too short to hold a time fails, yet the prefix is still set.
			Assert.False(Listener.ParseLogMessageLine("E 2024-05-06", out _, out _, out prefix));
			Assert.Equal('E', prefix);
			// Month 99 fails the date parse, so the whole line is rejected.
			Assert.False(Listener.ParseLogMessageLine("C 2024-99-06 07:08:09.010: x", out _, out _, out _));
		}
	}
}
