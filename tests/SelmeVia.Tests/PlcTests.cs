using System.Diagnostics;
using System.Text;
using MeterStandIn;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Plc;
using Xunit;

namespace SelmeVia.Tests
{
	/// <summary>A PRIME base node stand-in with two meters and a plain node, and a PlcListener started against it.</summary>
	public sealed class PlcNetwork : IDisposable
	{
		/// <summary>
		/// EUI-48 addresses that match the entries in the base node's node string. The third entry
		/// has no 4-32 address or serial, so that node gets no MeterID.
		/// </summary>
		public const ulong Meter1 = 0x0A0B0C000001, Meter2 = 0x0A0B0C000002, PlainNode = 0x0A0B0C000003;
		// The base node reports beaconing every 200 ms: the manager reads its management port 10 s
		// at a time and serves its pending requests when a message comes.
		public readonly PrimeBaseNode BaseNode = new PrimeBaseNode("0A0B0C000001:261:SMV0001,0A0B0C000002:262:SMV0002,0A0B0C000003", 0, 0, 200);
		public readonly PlcListener Listener = new PlcListener { Name = "Prime" };
		/// <summary>
		/// The listener callbacks add to these lists from its own threads. Every access, here and
		/// in the tests, locks the list itself.
		/// </summary>
		public readonly List<string> Connected = new List<string>(), Disconnected = new List<string>();

		public PlcNetwork()
		{
			Listener.ListenerParams["DriverIp"] = "127.0.0.1";
			Listener.ListenerParams["DriverMgmPort"] = BaseNode.MgmPort.ToString();
			Listener.ListenerParams["DriverDatPort"] = BaseNode.DataPort.ToString();
			// Records the serial and 4-32 address, as in "SMV0002@262", which the tests search
			// for.
			Listener.OnConnected = (meter, source) => { lock (Connected) Connected.Add(meter + "@" + source["Address432"]); };
			Listener.OnDisconnected = (meter, source) => { lock (Disconnected) Disconnected.Add(meter); };
			Listener.Start();
		}

		public PlcManagerPrimeTi Manager => (PlcManagerPrimeTi) Listener.Manager;

		/// <summary>Until the manager has read the node table (its only source for the nodes registered before it started).</summary>
		public void WaitForTopology()
		{
			// Both conditions must hold. A node-table read must have happened and the three nodes
			// in the base node string must be known, or lookups by serial can still fail.
			WaitUntil(() => BaseNode.TopologyReads > 0 && Listener.Manager.GetMeters().Length >= 3);
		}

		/// <summary>
		/// Polls every 50 ms and fails the test through Assert once timeout milliseconds have
		/// passed, 20 s by default.
		/// </summary>
		public static void WaitUntil(Func<bool> condition, int timeout = 20000)
		{
			var sw = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(sw.ElapsedMilliseconds < timeout, "timed out");
				Thread.Sleep(50);
			}
		}

		public void Dispose()
		{
			// The listener is shut down and disposed before the base node whose ports it connects
			// to.
			Listener.ShutDown();
			Listener.Dispose();
			BaseNode.Dispose();
		}
	}

	public class PlcTests : IClassFixture<PlcNetwork>
	{
		private readonly PlcNetwork net;

		public PlcTests(PlcNetwork net)
		{
			this.net = net;
		}

		/// <summary>A 4-32 data frame as PlcFrameWrapper makes it: DSAP, LSAP, destination (2), length (2), data, 0.</summary>
		private static ByteBuffer Frame432(ushort address, byte[] apdu)
		{
			// Big-endian address and length. For address 261 and the 31-byte Aarq the header is 1,
			// 16, 1, 5, 0, 31, giving a 38-byte frame.
			var frame = new ByteBuffer(new byte[] { 1, 16, (byte) (address >> 8), (byte) address, (byte) (apdu.Length >> 8), (byte) apdu.Length });
			frame.Add(apdu);
			frame.Add(0);
			return frame;
		}

		/// <summary>
		/// A reply has 8 header bytes and one trailing byte around its data, with the data length
		/// in bytes 6 and 7. A length of 20 therefore needs at least 29 bytes before the frame
		/// counts as complete.
		/// </summary>
		private static bool FrameComplete(ByteBuffer d) => d.Count >= 9 && d.Count >= ((d[6] << 8) | d[7]) + 9;

		// AARQ, logical name referencing, no security
		private static readonly byte[] Aarq =
		{
			0x60, 0x1D, 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, 0x01,
			0xBE, 0x10, 0x04, 0x0E, 0x01, 0x00, 0x00, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00, 0x00, 0x7E, 0x1F, 0x04, 0xB0
		};

		[Fact]
		public void PlcListenerReadsTheNodeTableAndRoutesADataRequestToItsCommunicator()
		{
			net.WaitForTopology();
			var manager = net.Listener.Manager;
			var meters = manager.GetMeters().ToDictionary(m => m.PrimeParams.Eui48);
			Assert.Equal(3, meters.Count);
			var m1 = meters[PlcNetwork.Meter1];
			// The first meter is reported with LNID 1, SID 0, LSID 0xFFFF and level 0.
			Assert.Equal(("SMV0001", (ushort) 261, (ushort) 1, (ushort) 0, (ushort) 0xFFFF, (byte) 0),
				(m1.Connection.MeterID, m1.Connection.Address432, m1.PrimeParams.LNID, m1.PrimeParams.SID, m1.PrimeParams.LSID, m1.PrimeParams.Level));
			Assert.Equal(("SMV0002", (ushort) 262, (ushort) 2), (meters[PlcNetwork.Meter2].Connection.MeterID, meters[PlcNetwork.Meter2].Connection.Address432, meters[PlcNetwork.Meter2].PrimeParams.LNID));
			Assert.Null(meters[PlcNetwork.PlainNode].Connection.MeterID);
			lock (net.Connected)
				Assert.Contains("SMV0002@262", net.Connected);
			Assert.Equal((ushort) 261, manager.Get432Address("SMV0001"));
			Assert.Equal("SMV0002", manager.GetSerialNo(262));

			using var com = new PlcCommunicator { Manager = manager, StartReceiveTimeout = 15000, NextReceiveTimeout = 15000, Timeout = 20000 };
			com.ConnectionParams["ProcessID"] = "7";
			net.Listener.RegisterCommunicator(com, CancellationToken.None);
			com.Connect(CancellationToken.None);
			var data = Frame432(261, Aarq);
			// WaitFor sends the buffer and leaves the reply in it, which is why the asserts below
			// read data.
			com.WaitFor(data, FrameComplete, CancellationToken.None);
			// 16 <- 1, to 4-32 address 0 from 261, an AARE
			Assert.Equal(new byte[] { 16, 1, 0, 0, 1, 5 }, data.GetRange(0, 6).ToArray());
			Assert.Equal(0x61, data[8]);
			// The answered request leaves no request outstanding.
			Assert.Equal(0, manager.GetRequestsWithoutResponse());

			// Address 999 is not in the node table. The request fails with NodeMissing and is
			// counted as a request without a response.
			data = Frame432(999, Aarq);
			var e = Assert.Throws<ComException>(() => com.WaitFor(data, FrameComplete, CancellationToken.None));
			Assert.Contains(nameof(TxResult.NodeMissing), e.Message);
			Assert.Equal(1, manager.GetRequestsWithoutResponse());
			// Unregistering the communicator does not raise OnDisconnected.
			net.Listener.UnregisterCommunicator(com);
			lock (net.Disconnected)
				Assert.Empty(net.Disconnected);
		}

		// Two processes' requests outstanding at once: each confirm names the process that sent the request.
		[Fact]
		public void EachDataConfirmReachesTheProcessThatSentTheRequest()
		{
			net.WaitForTopology();
			string dir = Directory.CreateTempSubdirectory().FullName;
			net.Listener.LogDir = dir;
			net.Listener.Debug = true;
			try
			{
				// The data requests go straight to the manager under process IDs 21 and 22, with
				// no communicator. Their confirms are only visible in the debug logs.
				net.Manager.DataRequest(21, Frame432(261, Aarq), 15000);
				net.Manager.DataRequest(22, Frame432(262, Aarq), 15000);
				string[] confirms = null;
				// Only lines ending in ": DataOk." are kept, and they are sorted. The result then
				// matches whatever order the two confirms arrived in.
				PlcNetwork.WaitUntil(() => (confirms = Directory.GetFiles(dir, "*.debug.log").SelectMany(File.ReadAllLines).Where(l => l.EndsWith(": DataOk.")).Order().ToArray()).Length >= 2);
				Assert.Equal(new[] { "Process 21: data request to 4-32 address 261: DataOk.", "Process 22: data request to 4-32 address 262: DataOk." }, confirms);
			}
			finally
			{
				// The fixture is shared, so logging is turned off again for the other tests.
				net.Listener.Debug = false;
				net.Listener.LogDir = null;
			}
		}

		[Fact]
		public void UnicastFirmwareUpgradeStartsAndReportsItsState()
		{
			net.WaitForTopology();
			string image = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			// A 1000-byte image with 64-byte pages gives 16 pages, since 1000 / 64 is 15.6,
			// rounded up.
			File.WriteAllBytes(image, Enumerable.Range(0, 1000).Select(i => (byte) i).ToArray());
			var sw = Stopwatch.StartNew();
			Assert.True(net.Manager.StartUnicastFup(new FupInfo { Eui48 = PlcNetwork.Meter1, PageSize = 64, FileName = image }));
			// StartUnicastFup must return within 8 s instead of waiting for the transfer.
			Assert.True(sw.ElapsedMilliseconds < 8000, "StartUnicastFup waited " + sw.ElapsedMilliseconds + " ms");

			var status = net.Manager.GettUnicastFupStatus();
			Assert.Equal((PlcNetwork.Meter1, image, (ushort) 64, 1000u, 16u, "Connected"),
				(status.Eui48, status.FileName, status.PageSize, status.ImageSize, status.PageCount, status.CommunicationState));
			// The transfer may still be running or may have finished, so the page count and state
			// allow both.
			Assert.InRange(status.PageSentCount, 0u, 16u);
			Assert.Contains(status.UpgradeState, new[] { "Transferring", "Completed" });
			Assert.NotEqual(0u, status.Crc);
			Assert.True(net.Listener.Active);
			File.Delete(image);
		}

		[Fact]
		public void NodesJoiningAndLeavingAreReportedByEvents()
		{
			net.WaitForTopology();
			var manager = net.Listener.Manager;
			// Uses the same "EUI:address:serial" form as the fixture's node string. The new node
			// is given LNID 4.
			net.BaseNode.Join("0A0B0C000004:263:SMV0004");
			PlcNetwork.WaitUntil(() => { lock (net.Connected) return net.Connected.Contains("SMV0004@263"); });
			Assert.Equal((ushort) 263, manager.Get432Address("SMV0004"));
			Assert.Equal((ushort) 4, manager.GetMeters().Single(m => m.PrimeParams.Eui48 == 0x0A0B0C000004).PrimeParams.LNID);

			net.BaseNode.Leave(0x0A0B0C000004);
			// The Disconnected check runs only after the manager has dropped the node.
			PlcNetwork.WaitUntil(() => manager.GetMeters().All(m => m.PrimeParams.Eui48 != 0x0A0B0C000004));
			lock (net.Disconnected)
			{
				Assert.Equal(new[] { "SMV0004" }, net.Disconnected);
				// Clearing the list keeps the first test's assertion that nothing disconnected
				// true, whatever order the tests run in.
				net.Disconnected.Clear();
			}
			Assert.Null(manager.Get432Address("SMV0004"));
		}

		[Fact]
		public void SerialNumbersAndAddressesMapBothWays()
		{
			// A TableManager with a fresh, unstarted listener, fed nodes directly through Update.
			var table = new TableManager(new PlcListener(), null);
			// "SMV1" and "SMV10", and the two long serials that differ only in their last
			// character, check that lookups match whole serials. Node 3 has an empty serial and
			// address 0xFFFF.
			foreach (var (eui, serial, address) in new[] { (1UL, "SMV1", (ushort) 0x105), (2UL, "SMV10", (ushort) 0x106), (3UL, "", (ushort) 0xFFFF),
				(4UL, "SMV00000000000001", (ushort) 0x107), (5UL, "SMV00000000000002", (ushort) 0x108) })
			{
				// serNrLen sets how many bytes of SerNum make up the serial.
				var node = new SelmeVia.Communication.Plc.PrimeNode { Eui48 = eui, LNID = (ushort) eui, SID = 0, cl432Adr = address, serNrLen = (ushort) serial.Length };
				Encoding.ASCII.GetBytes(serial).CopyTo(node.SerNum, 0);
				table.Update(node);
			}
			Assert.Equal((ushort) 0x105, table.Get432Address("SMV1"));
			Assert.Equal((ushort) 0x106, table.Get432Address("SMV10"));
			Assert.Null(table.Get432Address("SMV2"));
			// An empty serial is not found, even though node 3 was stored with one.
			Assert.Null(table.Get432Address(""));
			Assert.Equal("SMV1", table.GetSerialNo(0x105));
			Assert.Equal("SMV10", table.GetSerialNo(0x106));
			Assert.Equal((ushort) 0x108, table.Get432Address("SMV00000000000002"));
			Assert.Null(table.GetSerialNo(0x109));

			// A node that comes back with the same LNID and SID under a new MAC is found by the new one.
			table.Update(new SelmeVia.Communication.Plc.PrimeNode { Eui48 = 6, LNID = 1, SID = 0 });
			// The node with MAC 6 takes the place of node 1 and keeps its 4-32 address 0x105.
			Assert.Equal((ushort) 0x105, table.GetNodeFromMac(6)?.cl432Adr);
		}
	}

	/// <summary>Its own base node, so it runs alone as DLMS over PLC does.</summary>
	[Collection(nameof(DlmsOverPlcTests))]
	public class PlcStartTests
	{
		[Fact]
		public void ManagerStartsOverOnItsConnectionWhenTheBaseNodeMissesEventEnabling()
		{
			// Five unanswered enablings of one event fail the start; the manager's next try goes on the same connection.
			using var baseNode = new PrimeBaseNode("0A0B0C000001:261:SMV0001", 0, 0, 200) { UnansweredEventEnables = 5 };
			using var listener = new PlcListener { Name = "Prime" };
			listener.ListenerParams["DriverIp"] = "127.0.0.1";
			listener.ListenerParams["DriverMgmPort"] = baseNode.MgmPort.ToString();
			listener.ListenerParams["DriverDatPort"] = baseNode.DataPort.ToString();
			listener.Start();
			try
			{
				// The longer 40 s timeout leaves room for the failed start and the manager's
				// second try.
				PlcNetwork.WaitUntil(() => listener.Manager.Get432Address("SMV0001") != null, 40000);
			}
			finally
			{
				// Shut down in finally, so the listener stops even when the wait times out, before
				// both objects are disposed.
				listener.ShutDown();
			}
		}
	}
}
