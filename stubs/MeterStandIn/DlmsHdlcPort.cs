// Stand-in for a device: the HDLC port of the DLMS/COSEM meter stand-in; one DLMS session per link
// (SNRM). Frames 7E | A0+S+length (2) | destination | source | control | HCS | [information | FCS] | 7E,
// HCS/FCS = CRC-16/X.25 low byte first. SNRM -> UA with negotiated parameters, I-frames with N(S)/N(R)
// (window 1), segmented I-frames both ways acknowledged by RR, DISC -> UA (DM when not connected),
// information = LLC E6 E6 00 (request) / E6 E7 00 (reply) + APDU. Any server address is answered.
using System.Net.Sockets;

namespace MeterStandIn
{
	public sealed class DlmsHdlcPort : LoopbackServer
	{
		private readonly DlmsMeter meter;

		public DlmsHdlcPort(DlmsMeter meter, int port) : base(port)
		{
			this.meter = meter;
			Start();
		}

		public static ushort Crc(IEnumerable<byte> data)
		{
			int crc = 0xFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
			}
			return (ushort) (crc ^ 0xFFFF);
		}

		private static bool CrcOk(byte[] f, int end) => Crc(f.Take(end)) == (f[end] | (f[end + 1] << 8));

		protected override void Serve(NetworkStream stream, CancellationToken stopToken)
		{
			List<byte> input = new List<byte>();
			byte[] chunk = new byte[4096];
			Link link = new Link { Meter = meter, Stream = stream };
			int n;
			while ((n = stream.ReadAsync(chunk, stopToken).AsTask().GetAwaiter().GetResult()) > 0)
			{
				input.AddRange(chunk.Take(n));
				while (true)
				{
					int start = input.IndexOf(0x7E);
					if (start < 0)
						input.Clear();
					else
						input.RemoveRange(0, start);
					while (input.Count > 1 && input[1] == 0x7E)
						input.RemoveAt(0);
					if (input.Count < 3)
						break;
					int length = ((input[1] & 0x07) << 8) | input[2];
					if ((input[1] >> 4) != 0x0A || length < 7)
					{
						input.RemoveAt(0);
						continue;
					}
					if (input.Count < length + 2)
						break;
					if (input[length + 1] != 0x7E)
					{
						input.RemoveAt(0);
						continue;
					}
					byte[] frame = input.Skip(1).Take(length).ToArray();
					input.RemoveRange(0, length + 1);	// the closing flag may open the next frame
					link.Handle(frame);
				}
			}
		}

		private sealed class Link
		{
			public DlmsMeter Meter;
			public NetworkStream Stream;
			DlmsMeterSession session;
			bool connected;
			int vs, vr, maxTransmit = 128;
			byte[] server, client, lastSent;
			readonly List<byte> received = new List<byte>();
			readonly Queue<byte[]> segments = new Queue<byte[]>();

			static byte[] Address(byte[] f, ref int i)
			{
				int start = i;
				while ((f[i] & 1) == 0 && i - start < 4)
					i++;
				return f.Skip(start).Take(++i - start).ToArray();
			}

			public void Handle(byte[] f)
			{
				int i = 2;
				byte[] destination = Address(f, ref i), source = Address(f, ref i);
				if (source.Length != 1 || i + 3 > f.Length || !CrcOk(f, i + 1))
					return;
				byte control = f[i];
				byte[] info = null;
				if (f.Length > i + 3)
				{
					if (f.Length < i + 6 || !CrcOk(f, f.Length - 2))
						return;
					info = f.Skip(i + 3).Take(f.Length - i - 5).ToArray();
				}
				server = destination;
				client = source;
				bool segmented = (f[0] & 0x08) != 0;
				// The P/F bit is masked off and never read, and every reply carries F set, whereas
				// in ISO 13239 normal response mode the secondary sets F in answer to a frame that
				// has P set.
				if ((control & 0xEF) == 0x83)			// SNRM
				{
					int clientTransmit = 128, clientReceive = 128;
					for (int k = 3; info != null && k + 1 < info.Length && info[0] == 0x81 && info[1] == 0x80; k += 2 + info[k + 1])
					{
						int v = 0;
						for (int m = 0; m < info[k + 1]; m++)
							v = (v << 8) | info[k + 2 + m];
						if (info[k] == 0x05)
							clientTransmit = v;
						else if (info[k] == 0x06)
							clientReceive = v;
					}
					maxTransmit = Math.Min(Meter.HdlcMaxInformationLength, clientReceive);
					int maxReceive = Math.Min(Meter.HdlcMaxInformationLength, clientTransmit);
					List<byte> p = new List<byte>();
					p.AddRange(Parameter(0x05, maxTransmit, maxTransmit > 0xFF || maxReceive > 0xFF ? 2 : 1));
					p.AddRange(Parameter(0x06, maxReceive, maxTransmit > 0xFF || maxReceive > 0xFF ? 2 : 1));
					p.AddRange(Parameter(0x07, 1, 4));
					p.AddRange(Parameter(0x08, 1, 4));
					connected = true;
					vs = vr = 0;
					received.Clear();
					segments.Clear();
					lastSent = null;
					session = new DlmsMeterSession(Meter);
					Send(0x73, new byte[] { 0x81, 0x80, (byte) p.Count }.Concat(p).ToArray(), false);
				}
				else if ((control & 0xEF) == 0x43)		// DISC
				{
					Send((byte) (connected ? 0x73 : 0x1F), null, false);
					connected = false;
				}
				else if (!connected)
					Send(0x1F, null, false);				// DM
				else if ((control & 0x01) == 0)			// I-frame
				{
					// Only N(S) of an I-frame is checked and its N(R) is never compared with vs,
					// whereas in ISO 13239 the N(R) of each I-frame acknowledges the frames sent
					// before it.
					if (((control >> 1) & 7) != vr)
					{
						Resend();
						return;
					}
					vr = (vr + 1) & 7;
					segments.Clear();
					received.AddRange(info ?? new byte[0]);
					if (segmented)
					{
						Send((byte) (0x11 | (vr << 5)), null, false);	// RR: next segment please
						return;
					}
					byte[] apdu = received.ToArray();
					received.Clear();
					byte[] reply = apdu.Length > 3 && apdu[0] == 0xE6 && apdu[1] == 0xE6 && apdu[2] == 0x00 ? session.HandleApdu(apdu.Skip(3).ToArray()) : null;
					if (reply == null)
					{
						Send((byte) (0x11 | (vr << 5)), null, false);
						return;
					}
					byte[] data = new byte[] { 0xE6, 0xE7, 0x00 }.Concat(reply).ToArray();
					for (int k = 0; k < data.Length; k += maxTransmit)
						segments.Enqueue(data.Skip(k).Take(maxTransmit).ToArray());
					SendSegment();
				}
				else if ((control & 0x0F) == 0x01)		// RR
				{
					if ((control >> 5) != vs)
						Resend();
					else if (segments.Count > 0)
						SendSegment();
					else
						Send((byte) (0x11 | (vr << 5)), null, false);
				}
				else									// FRMR: control field undefined
					Send(0x97, new byte[] { control, (byte) ((vr << 5) | (vs << 1)), 0x01 }, false);
			}

			static byte[] Parameter(byte id, int value, int size) => new[] { id, (byte) size }.Concat(Ax.Be(value, size)).ToArray();

			void SendSegment()
			{
				byte[] segment = segments.Dequeue();
				Send((byte) ((vr << 5) | 0x10 | (vs << 1)), segment, segments.Count > 0);
				vs = (vs + 1) & 7;
			}

			void Resend()
			{
				if (lastSent != null)
					Stream.Write(lastSent, 0, lastSent.Length);
				else
					Send((byte) (0x11 | (vr << 5)), null, false);
			}

			void Send(byte control, byte[] info, bool segmented)
			{
				int length = 2 + client.Length + server.Length + 3 + (info != null && info.Length > 0 ? info.Length + 2 : 0);
				List<byte> f = new List<byte> { (byte) (0xA0 | (segmented ? 0x08 : 0) | ((length >> 8) & 0x07)), (byte) length };
				f.AddRange(client);
				f.AddRange(server);
				f.Add(control);
				ushort crc = Crc(f);
				f.AddRange(new[] { (byte) crc, (byte) (crc >> 8) });
				if (info != null && info.Length > 0)
				{
					f.AddRange(info);
					crc = Crc(f);
					f.AddRange(new[] { (byte) crc, (byte) (crc >> 8) });
				}
				byte[] frame = new byte[] { 0x7E }.Concat(f).Concat(new byte[] { 0x7E }).ToArray();
				if ((control & 0x01) == 0)
					lastSent = frame;
				Stream.Write(frame, 0, frame.Length);
			}
		}
	}
}
