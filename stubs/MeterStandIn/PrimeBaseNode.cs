// Stand-in for a device: a PRIME base node (the PLC modem of a data concentrator) with its node
// table, as the PLC manager talks to it over two loopback ports. Management port: standard
// (PRIME), event subscription, the active node list, events (beacon, nodes joining and leaving,
// firmware upgrade session start), unicast firmware upgrade (cancel, start, status). Data port: 4-32 SAP binding and data requests; a request to a
// node is answered by that node's DLMS meter session (APDU in, APDU out, no LLC).
// Every message: type, flags, payload length (2, big-endian), then TLVs type (2) length (2) value.
// No reference to the library.
using System.Net.Sockets;
using System.Text;

namespace MeterStandIn
{
	/// <summary>One node of the PRIME network; a meter when it has a 4-32 address and a serial number.</summary>
	public sealed class PrimeNetworkNode
	{
		public ulong Eui48;
		public ushort Lnid, Sid, Lsid = 0xFFFF, Level;
		public ushort Address432;
		public string Serial;
		public DlmsMeterSession Session;
		public bool IsMeter => Serial != null;
	}

	public sealed class PrimeBaseNode : IDisposable
	{
		public const byte GetDcStd = 0x40, ShowActiveNodes = 0x41, StartUcFup = 0x44, CancelFup = 0x51, GetUcFupStatus = 0x52,
			Event = 0x55, EnableEvent = 0x5C, DataReq = 0x10, DataCnfrm = 0x11, DataInd = 0x12, BroadcastReq = 0x19, BindSap = 0x20, BindSapCnfrm = 0x21;
		public const ushort EvtBeaconing = 0x100, EvtNodeReg = 0x101, EvtNodeDereg = 0x102, Evt432DevReg = 0x103, Evt432DevDereg = 0x104, EvtUcFupStart = 0x10B;
		/// <summary>Milliseconds the stand-in takes to send one firmware page to a node.</summary>
		public const int MsPerPage = 20;

		private readonly List<PrimeNetworkNode> nodes;
		private readonly PrimePort mgm;
		private readonly PrimePort data;
		private readonly ManualResetEventSlim stopped = new ManualResetEventSlim();
		private readonly List<MgmClient> clients = new List<MgmClient>();
		private uint eventNr;
		private FupSession fup;

		/// <summary>Times the node list was asked for.</summary>
		public int TopologyReads;
		/// <summary>Event enablings the base node leaves unanswered before it answers them, as one that is still starting.</summary>
		public int UnansweredEventEnables;
		public int MgmPort => mgm.Port;
		public int DataPort => data.Port;

		/// <summary>table: "EUI48[:ADDR432:SERIAL],..." (EUI-48 as 12 hex digits, 4-32 address decimal), the nodes registered
		/// before anyone subscribed to events; each gets the next LNID under the base node (SID 0, level 0). With beaconMs above
		/// 0 the base node reports beaconing (event 0x100, no details) every beaconMs: the manager reads its management port
		/// up to 10 s at a time and serves its pending requests after each message it gets.</summary>
		public PrimeBaseNode(string table, int mgmPort, int dataPort, int beaconMs)
		{
			nodes = new List<PrimeNetworkNode>();
			foreach (string entry in table.Split(',', StringSplitOptions.RemoveEmptyEntries))
				Add(entry);
			mgm = new PrimePort(ServeMgm, mgmPort);
			data = new PrimePort(ServeData, dataPort);
			if (beaconMs > 0)
				new Thread(() =>
				{
					while (!stopped.Wait(beaconMs))
						Push(EvtBeaconing, null);
				}) { IsBackground = true }.Start();
		}

		private PrimeNetworkNode Add(string entry)
		{
			string[] f = entry.Split(':');
			PrimeNetworkNode node = new PrimeNetworkNode
			{
				Eui48 = Convert.ToUInt64(f[0], 16), Address432 = f.Length > 2 ? ushort.Parse(f[1]) : (ushort) 0, Serial = f.Length > 2 ? f[2] : null,
				Session = new DlmsMeterSession(new DlmsMeter())
			};
			lock (nodes)
			{
				node.Lnid = (ushort) (nodes.Select(n => (int) n.Lnid).DefaultIfEmpty(0).Max() + 1);
				nodes.Add(node);
			}
			return node;
		}

		/// <summary>A node joins (entry as in the node table): node registration, then 4-32 device registration for a meter.</summary>
		public void Join(string entry)
		{
			PrimeNetworkNode node = Add(entry);
			Push(EvtNodeReg, NodeRegInfo(node));
			if (node.IsMeter)
				Push(Evt432DevReg, Dev432Info(node));
		}

		/// <summary>A node leaves: 4-32 device deregistration for a meter, then node deregistration.</summary>
		public void Leave(ulong eui48)
		{
			PrimeNetworkNode node;
			lock (nodes)
			{
				node = nodes.First(n => n.Eui48 == eui48);
				nodes.Remove(node);
			}
			if (node.IsMeter)
				Push(Evt432DevDereg, Dev432Info(node));
			Push(EvtNodeDereg, Tlv(0x603, Be(node.Eui48, 6)));
		}

		private PrimeNetworkNode[] Snapshot()
		{
			lock (nodes)
				return nodes.ToArray();
		}

		public void Dispose()
		{
			stopped.Set();
			mgm.Dispose();
			data.Dispose();
		}

		// ---- management port ----

		private sealed class MgmClient
		{
			public NetworkStream Stream;
			public readonly HashSet<ushort> Events = new HashSet<ushort>();
		}

		private sealed class FupSession
		{
			public PrimeNetworkNode Node;
			public ulong Eui48;
			public ushort PageSize;
			public string FileName;
			public byte[] Image;
			public DateTime Started;
		}

		internal void ServeMgm(NetworkStream stream)
		{
			MgmClient client = new MgmClient { Stream = stream };
			lock (clients)
				clients.Add(client);
			try
			{
				byte[] msg;
				while ((msg = ReadMessage(stream)) != null)
				{
					Dictionary<ushort, byte[]> tlv = Tlvs(msg, 4, msg.Length - 4);
					switch (msg[0])
					{
						case GetDcStd:
							Send(client, Message(GetDcStd, 0x00)); // flags bit 0x20 clear: PRIME
							break;
						case EnableEvent:
							if (UnansweredEventEnables > 0)
							{
								UnansweredEventEnables--;
								break;
							}
							ushort id = tlv.TryGetValue(0x901, out byte[] v) && v.Length == 2 ? U16(v, 0) : (ushort) 0;
							lock (client.Events)
								client.Events.Add(id);
							Send(client, Message(EnableEvent, 0x00, Tlv(0x620, Be(0, 2))));
							break;
						case ShowActiveNodes:
							Interlocked.Increment(ref TopologyReads);
							Send(client, Message(ShowActiveNodes, 0x00, Tlv(0x400, Snapshot().Select(ActiveNodeInfo).ToArray())));
							break;
						case CancelFup:
							fup = null;
							Send(client, Message(CancelFup, 0x00));
							break;
						case StartUcFup:
							FupSession session = StartFup(tlv.TryGetValue(0x440, out byte[] p) ? Tlvs(p, 0, p.Length) : new Dictionary<ushort, byte[]>());
							Send(client, Message(StartUcFup, 0x00));
							if (session.Node != null)
								Push(EvtUcFupStart, Tlv(0x440, Tlv(0x603, Be(session.Eui48, 6)), Tlv(0x608, Be(session.PageSize, 2)), Tlv(0x609, Encoding.ASCII.GetBytes(session.FileName))));
							break;
						case GetUcFupStatus:
							Send(client, Message(GetUcFupStatus, 0x00, Tlv(0x460, FupStatus(fup))));
							break;
					}
				}
			}
			finally
			{
				lock (clients)
					clients.Remove(client);
			}
		}

		private FupSession StartFup(Dictionary<ushort, byte[]> p)
		{
			FupSession session = new FupSession { Started = DateTime.UtcNow };
			session.Eui48 = p.TryGetValue(0x603, out byte[] eui) && eui.Length == 6 ? (ulong) Be(eui) : 0;
			session.PageSize = p.TryGetValue(0x608, out byte[] size) && size.Length == 2 ? U16(size, 0) : (ushort) 0;
			session.FileName = p.TryGetValue(0x609, out byte[] name) ? Encoding.ASCII.GetString(name) : "";
			session.Node = Snapshot().FirstOrDefault(n => n.Eui48 == session.Eui48);
			session.Image = session.FileName.Length > 0 && File.Exists(session.FileName) ? File.ReadAllBytes(session.FileName) : null;
			fup = session;
			return session;
		}

		private static byte[][] FupStatus(FupSession s)
		{
			if (s == null)
				return new byte[0][];
			uint size = (uint) (s.Image?.Length ?? 0);
			uint pages = s.PageSize > 0 ? (size + s.PageSize - 1) / s.PageSize : 0;
			uint sent = s.Image == null || s.Node == null ? 0 : (uint) Math.Min(pages, (DateTime.UtcNow - s.Started).TotalMilliseconds / MsPerPage);
			string upgrade = s.Image == null || s.Node == null || pages == 0 ? "Failed" : sent < pages ? "Transferring" : "Completed";
			return new[]
			{
				Tlv(0x609, Encoding.ASCII.GetBytes(s.FileName)), Tlv(0x603, Be(s.Eui48, 6)), Tlv(0x614, Be(Crc32(s.Image ?? new byte[0]), 4)),
				Tlv(0x608, Be(s.PageSize, 2)), Tlv(0x613, Be(size, 4)), Tlv(0x615, Be(pages, 4)), Tlv(0x623, Be(sent, 4)),
				Tlv(0x617, Encoding.ASCII.GetBytes(s.Node != null ? "Connected" : "Node unknown")), Tlv(0x616, Encoding.ASCII.GetBytes(upgrade))
			};
		}

		private static byte[] ActiveNodeInfo(PrimeNetworkNode n)
		{
			List<byte[]> info = new List<byte[]>
			{
				Tlv(0x600, Be(n.Lnid, 2)), Tlv(0x601, Be(n.Sid, 2)), Tlv(0x602, Be(n.Lsid, 2)), Tlv(0x603, Be(n.Eui48, 6)), Tlv(0x60C, Be(n.Level, 2))
			};
			if (n.IsMeter)
				info.AddRange(new[] { Tlv(0x611, Be(n.Address432, 2)), Tlv(0x605, Encoding.ASCII.GetBytes(n.Serial)) });
			return Tlv(0x401, info.ToArray());
		}

		private static byte[] NodeRegInfo(PrimeNetworkNode n) =>
			Concat(Tlv(0x603, Be(n.Eui48, 6)), Tlv(0x600, Be(n.Lnid, 2)), Tlv(0x601, Be(n.Sid, 2)), Tlv(0x60C, Be(n.Level, 2)));

		private static byte[] Dev432Info(PrimeNetworkNode n) =>
			Concat(Tlv(0x603, Be(n.Eui48, 6)), Tlv(0x611, Be(n.Address432, 2)), Tlv(0x605, Encoding.ASCII.GetBytes(n.Serial)));

		/// <summary>Sends event id (with details unless null) to every client that enabled it.</summary>
		private void Push(ushort id, byte[] details)
		{
			MgmClient[] targets;
			lock (clients)
				targets = clients.ToArray();
			foreach (MgmClient client in targets)
			{
				lock (client.Events)
					if (!client.Events.Contains(id))
						continue;
				byte[] evt = Message(Event, 0x40, Tlv(0x900, Tlv(0x902, Be(Interlocked.Increment(ref eventNr), 4)),
					Tlv(0x61A, Be((ulong) DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 4)), Tlv(0x901, Be(id, 2)), details == null ? new byte[0] : Tlv(0x903, details)));
				try
				{
					Send(client, evt);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException)
				{
				}
			}
		}

		private static void Send(MgmClient client, byte[] msg)
		{
			lock (client)
				client.Stream.Write(msg, 0, msg.Length);
		}

		// ---- data port ----

		internal void ServeData(NetworkStream stream)
		{
			byte[] msg;
			while ((msg = ReadMessage(stream)) != null)
			{
				Dictionary<ushort, byte[]> tlv = Tlvs(msg, 4, msg.Length - 4);
				Dictionary<ushort, byte[]> p = tlv.TryGetValue(0x280, out byte[] v) ? Tlvs(v, 0, v.Length) : new Dictionary<ushort, byte[]>();
				if (msg[0] == BindSap)
				{
					ushort sap = p.TryGetValue(0x202, out byte[] s) && s.Length == 2 ? U16(s, 0) : (ushort) 0;
					ushort bound = sap == 1 || sap == 2 || sap == 3 || sap == 16 ? sap : (ushort) 0;
					Write(stream, Message(BindSapCnfrm, 0x00, Tlv(0x280, Tlv(0x202, Be(bound, 2)))));
				}
				else if (msg[0] == DataReq || msg[0] == BroadcastReq)
				{
					if (!(p.TryGetValue(0x201, out byte[] ssap) && p.TryGetValue(0x200, out byte[] dsap) && p.TryGetValue(0x210, out byte[] daddr)
						&& p.TryGetValue(0x270, out byte[] trx) && p.TryGetValue(0x220, out byte[] sdu)))
						continue;
					ushort address = U16(daddr, 0);
					PrimeNetworkNode[] targets = Snapshot().Where(n => n.IsMeter && (msg[0] == BroadcastReq || n.Address432 == address)).ToArray();
					Write(stream, Message(DataCnfrm, 0x00, Tlv(0x280, Tlv(0x201, ssap), Tlv(0x200, dsap), Tlv(0x210, daddr), Tlv(0x270, trx),
						Tlv(0x240, Be(targets.Length > 0 ? 0u : 2u, 2))))); // 0 completed, 2 transmission failed
					foreach (PrimeNetworkNode node in targets)
					{
						byte[] reply;
						lock (node)
							reply = node.Session.HandleApdu(sdu);
						if (reply != null) // from the node (source SAP = the request's destination SAP) to the base node (4-32 address 0)
							Write(stream, Message(DataInd, 0x00, Tlv(0x280, Tlv(0x201, dsap), Tlv(0x200, ssap), Tlv(0x210, Be(0, 2)),
								Tlv(0x211, Be(node.Address432, 2)), Tlv(0x220, reply))));
					}
				}
			}
		}

		private static void Write(NetworkStream stream, byte[] msg) => stream.Write(msg, 0, msg.Length);

		// ---- message format ----

		/// <summary>One whole message (header and payload), or null when the peer has closed.</summary>
		private static byte[] ReadMessage(NetworkStream stream)
		{
			byte[] head = new byte[4];
			if (stream.ReadAtLeast(head, 4, false) < 4)
				return null;
			byte[] msg = new byte[4 + ((head[2] << 8) | head[3])];
			head.CopyTo(msg, 0);
			return stream.ReadAtLeast(msg.AsSpan(4), msg.Length - 4, false) < msg.Length - 4 ? null : msg;
		}

		private static byte[] Message(byte type, byte flags, params byte[][] tlvs)
		{
			byte[] payload = Concat(tlvs);
			return Concat(new byte[] { type, flags }, Be((ulong) payload.Length, 2), payload);
		}

		private static byte[] Tlv(ushort type, params byte[][] values)
		{
			byte[] value = Concat(values);
			return Concat(Be(type, 2), Be((ulong) value.Length, 2), value);
		}

		/// <summary>The TLVs at one level (first of each type); a length past the end stops the walk.</summary>
		private static Dictionary<ushort, byte[]> Tlvs(byte[] buf, int offset, int length)
		{
			Dictionary<ushort, byte[]> result = new Dictionary<ushort, byte[]>();
			int end = offset + length;
			while (offset + 4 <= end)
			{
				int len = U16(buf, offset + 2);
				if (offset + 4 + len > end)
					break;
				result.TryAdd(U16(buf, offset), buf.Skip(offset + 4).Take(len).ToArray());
				offset += 4 + len;
			}
			return result;
		}

		private static byte[] Be(ulong value, int size) => Enumerable.Range(0, size).Select(i => (byte) (value >> (8 * (size - 1 - i)))).ToArray();
		private static ulong Be(byte[] b) => b.Aggregate(0UL, (v, x) => (v << 8) | x);
		private static ushort U16(byte[] b, int i) => (ushort) ((b[i] << 8) | b[i + 1]);
		private static byte[] Concat(params byte[][] parts) => parts.SelectMany(x => x).ToArray();

		private static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}

	/// <summary>One of the base node's ports (management or data), served by the given method of the node.</summary>
	public sealed class PrimePort : LoopbackServer
	{
		private readonly Action<NetworkStream> serve;

		public PrimePort(Action<NetworkStream> serve, int port) : base(port)
		{
			this.serve = serve;
			Start();
		}

		protected override void Serve(NetworkStream stream, CancellationToken stopToken)
		{
			using (stopToken.Register(stream.Close))
				serve(stream);
		}
	}
}
