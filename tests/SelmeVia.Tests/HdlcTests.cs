using System.Net;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Hdlc;
using SelmeVia.Communication.Tcp;
using SelmeVia.Protocols.Hdlc;
using MeterStandIn;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	public class HdlcTests
	{
		private static HdlcAddress Address(ushort upper) => new HdlcAddress(HdlcAddressingScheme.OneByte, upper, 0);

		// TCP -> HDLC to the stand-in's HDLC port: SNRM/UA negotiating 32-byte frames, an AARQ sent in
		// two segments and its AARE, the association's object list reassembled from many segments (the
		// sequence numbers wrap), DISC/UA.
		[Fact]
		public void HdlcLinkCarriesLlcPdusToTheMeterStandIn()
		{
			var meter = new DlmsMeter();
			using var port = new DlmsHdlcPort(meter, 0);
			using var hdlc = Connect(port.Port, "32", "2");
			var aarq = Hex("601DA109060760857405080101BE10040E01000000065F1F0400007E1FFFFF");
			var get = Hex("C001C1000F0000280000FF0200");

			var data = Hex("E6E600") + aarq;
			hdlc.WaitFor(data, hdlc.HdlcWaitingProc, CancellationToken.None);
			Assert.Equal(Hex("E6E70061"), data.GetRange(0, 4));
			Assert.NotEqual(-1, data.IndexOf(Hex("A203020100")));

			data = Hex("E6E600") + get;
			hdlc.WaitFor(data, hdlc.HdlcWaitingProc, CancellationToken.None);
			var session = new DlmsMeterSession(meter);
			session.HandleApdu(aarq);
			Assert.Equal(Hex("E6E700") + (ByteBuffer) session.HandleApdu(get), data);
			Assert.True(data.Count > 8 * 32);

			hdlc.Disconnect();
			Assert.False(hdlc.Connected || hdlc.InnerCommunicator.Connected);
		}

		[Fact]
		public void CheckSumsOfKnownFrames()
		{
			Assert.Equal(Hex("6E90"), HdlcCheckSum.Compute(new ByteBuffer("123456789")));
			var client = Address(16);
			var server = Address(1);
			Assert.Equal(Hex("7EA0070321930F017E"), HdlcFrame.Create_SRNM(server, client, null));

			// An I-frame with an AARQ: HCS after the header, FCS at the end; a checked span that
			// includes its own check sequence gives the CRC-16/X.25 residue 0x0F47.
			var aarq = Hex("E6E600 601DA109060760857405080101BE10040E01000000065F1F0400007E1FFFFF");
			var frame = HdlcFrame.Create_I(server, client, aarq, false, true, 0, 0);
			Assert.Equal(Hex("7EA02B032110FBAF"), frame.GetRange(0, 8));
			Assert.Equal(Hex("470F"), HdlcCheckSum.Compute(frame.GetRange(1, 7)));
			Assert.Equal(Hex("470F"), HdlcCheckSum.Compute(frame.GetRange(1, frame.Count - 2)));
			// An empty information field adds no FCS, as the length in the format field says.
			var empty = HdlcFrame.Create_I(server, client, new ByteBuffer(), false, true, 0, 0);
			Assert.Equal(empty.Count - 2, empty[2]);
		}

		[Fact]
		public void AddressesInOneTwoAndFourBytes()
		{
			Assert.Equal(Hex("03"), HdlcAddress.Create(HdlcAddressingScheme.OneByte, 1, 17));
			Assert.Equal(Hex("0223"), HdlcAddress.Create(HdlcAddressingScheme.TwoByte, 1, 17));
			Assert.Equal(Hex("02024869"), HdlcAddress.Create(HdlcAddressingScheme.FourByte, 0x81, 0x1234));

			// A frame's addresses are read up to the byte with bit 0 set, and parsed back.
			var address = new HdlcAddress(HdlcAddress.GetNextAddress(Hex("02024869 21")));
			Assert.Equal((HdlcAddressingScheme.FourByte, 0x81, 0x1234), (address.Scheme, (int) address.UpperAddress, (int) address.LowerAddress));
			Assert.True(new HdlcAddress(Hex("0223")).Equals(new HdlcAddress(HdlcAddressingScheme.TwoByte, 1, 17)));
			Assert.Throws<HdlcException>(() => HdlcAddress.GetNextAddress(Hex("020203")));
			Assert.Throws<HdlcException>(() => HdlcAddress.GetNextAddress(Hex("0202")));
		}

		[Fact]
		public void ControlFieldSequenceNumbersWrapAtEight()
		{
			Assert.Equal(0xFE, HdlcControlField.Create_I(7, true, 7));
			Assert.Equal(HdlcControlField.Create_I(0, false, 1), HdlcControlField.Create_I(8, false, 9));
			HdlcControlField.Parse_I(0x54, out byte receiveNo, out bool final, out byte sendNo);
			Assert.Equal((2, true, 2), (receiveNo, final, sendNo));
			Assert.Equal(0x11, HdlcControlField.Create_RR(8, true));
			Assert.Equal("RR(7)", HdlcControlField.DisplayFrameType(0xF1));
			Assert.Equal("UA", HdlcControlField.DisplayFrameType(0x73));
			Assert.Throws<HdlcException>(() => HdlcControlField.Parse_I(0x73, out receiveNo, out final, out sendNo));
		}

		[Fact]
		public void ParameterNegotiationRequestAndResponse()
		{
			Assert.Equal(Hex("818012 050180 060180 070400000001 080400000001"), HdlcParameters.CreateNegotiationRequest(128, 128, 1, 1));
			// A size above 255 sends both sizes in two bytes.
			Assert.Equal(Hex("818014 05020100 06020080 070400000007 080400000001"), HdlcParameters.CreateNegotiationRequest(256, 128, 7, 1));

			// Omitted or too short values keep the defaults (128 bytes, window 1).
			var parameters = new HdlcParameters(Hex("81800B 050120 0602 0100 070201FF"));
			Assert.Equal(new HdlcParameters(32, 256, 1, 1), parameters);
			Assert.Throws<HdlcException>(() => HdlcParameters.ParseNegotiationResponse(Hex("8180"), out _, out _, out _, out _));
		}

		/// <summary>HDLC over TCP to a loopback port; small waits keep the many exchanges quick.</summary>
		private static HdlcCommunicator1 Connect(int port, string maxInfoLength, string serverAddressSize = "1")
		{
			var tcp = LoopbackTcp(port, 5000);
			tcp.SleepTime = 5;
			var hdlc = new HdlcCommunicator1 { InnerCommunicator = tcp, AutoConnectInnerLayer = true };
			hdlc.ConnectionParams["MaxInfoLengthTx"] = maxInfoLength;
			hdlc.ConnectionParams["MaxInfoLengthRx"] = maxInfoLength;
			hdlc.ConnectionParams["ServerAddressSize"] = serverAddressSize;
			hdlc.ConnectionParams["ServerPhysicalAddress"] = "17";
			hdlc.Connect(CancellationToken.None);
			return hdlc;
		}

		/// <summary>A frame from server 1 to client 16, built by hand as a meter would.</summary>
		private static ByteBuffer ServerFrame(byte control, ByteBuffer info, bool segmented = false)
		{
			var f = HdlcFrameFormatField.Create_Type3(segmented, HdlcAddressingScheme.OneByte, HdlcAddressingScheme.OneByte, info);
			f.Add(0x21);
			f.Add(0x03);
			f.Add(control);
			f.Add(HdlcCheckSum.Compute(f));
			if (info != null)
			{
				f.Add(info);
				f.Add(HdlcCheckSum.Compute(f));
			}
			f.Insert(0, 0x7E);
			f.Add(0x7E);
			return f;
		}

		/// <summary>A loopback peer (on its own thread) that answers each whole frame it gets with answer(frame) and logs the frames.</summary>
		private static int StartPeer(Func<ByteBuffer, ByteBuffer> answer, List<ByteBuffer> log)
		{
			var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			server.Start();
			new Thread(() =>
			{
				using var client = server.AcceptTcpClient();
				var stream = client.GetStream();
				var buffer = new byte[256];
				var data = new ByteBuffer();
				int n;
				while ((n = stream.Read(buffer)) > 0)
				{
					data.Add(buffer, 0, n);
					ByteBuffer frame;
					while ((frame = HdlcFrame.GetNext(data)) != null)
					{
						data.RemoveRange(frame.Count);
						log.Add(frame);
						stream.Write((byte[]) answer(frame));
					}
				}
				server.Stop();
			}) { IsBackground = true }.Start();
			return ((IPEndPoint) server.LocalEndpoint).Port;
		}

		[Fact]
		public void SegmentsGoByTheNegotiatedLengthAndBadReplyFramesAreRejected()
		{
			// The UA says the server receives at most 10 bytes per frame and sends at most 128.
			var ua = ServerFrame(0x73, HdlcParameters.CreateNegotiationRequest(128, 10, 1, 1));
			var segment1 = ServerFrame(HdlcControlField.Create_I(3, true, 0), Hex("E6E700C401C100"), true);
			var segment2 = ServerFrame(HdlcControlField.Create_I(3, true, 1), Hex("0906AABBCC"));
			var corrupted = new ByteBuffer(segment2);
			corrupted[corrupted.Count - 3] ^= 0xFF;
			var outOfSequence = ServerFrame(HdlcControlField.Create_I(4, true, 0), Hex("E6E700C401C100"));
			int rr = 0;
			var log = new List<ByteBuffer>();
			int port = StartPeer(frame =>
			{
				byte control = frame[5];
				if (HdlcControlField.Check_SRNM(control) || HdlcControlField.Check_DISC(control))
					return ua;
				if (HdlcControlField.Check_RR(control))
					return (rr++ == 0) ? corrupted : segment2;
				if ((frame[1] & 0x08) != 0)
					return ServerFrame(HdlcControlField.Create_RR((byte) (((control >> 1) + 1) & 7), true), null);
				return (control >> 1 & 7) == 2 ? segment1 : outOfSequence;
			}, log);
			using var hdlc = Connect(port, "128");

			// 25 bytes go as 10 + 10 + 5 with send numbers 0, 1, 2; the reply comes in two segments,
			// the second one asked for again after its FCS failed.
			var data = Hex("E6E600" + "C001C10008000001000000FF0200" + "0102030405060708");
			hdlc.WaitFor(data, hdlc.HdlcWaitingProc, CancellationToken.None);
			Assert.Equal(Hex("E6E700C401C1000906AABBCC"), data);
			Assert.True(hdlc.HdlcWaitingProc(data));
			Assert.Equal(new[] { 10, 10, 5 }, log.Skip(1).Take(3).Select(f => f.Count - 11));
			Assert.Equal(new byte[] { 0x10, 0x12, 0x14, 0x31, 0x31 }, log.Skip(1).Take(5).Select(f => f[5]));

			// The next request (send number 3) gets a reply whose send number repeats 0.
			data = Hex("E6E600C001C10008000001000000FF0200");
			var e = Assert.Throws<ComException>(() => hdlc.WaitFor(data, hdlc.HdlcWaitingProc, CancellationToken.None));
			Assert.Contains("sequence", e.Message);
			hdlc.Disconnect();
			Assert.Equal(0x53, log.Last()[5]);
		}
	}
}
