using System.Net;
using MeterStandIn;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Dlms;
using SelmeVia.Communication.Hdlc;
using SelmeVia.Communication.Plc;
using SelmeVia.Communication.Tcp;
using SelmeVia.Protocols.DLMS;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	/// <summary>DlmsProtocol as a caller joins it, against the DLMS meter stand-in (wrapper port unless named otherwise).</summary>
	public class DlmsProtocolTests
	{
		/// <summary>
		/// Every call in these tests passes a token that is never cancelled; the short name keeps
		/// the calls readable.
		/// </summary>
		private static readonly CancellationToken None = CancellationToken.None;

		/// <summary>
		/// Turns dotted OBIS text such as "1.0.1.8.0.255" into the octet string used as a logical
		/// name. It is internal so that DlmsOverPlcTests can reuse it.
		/// </summary>
		internal static DlmsTypeOctetString Ln(string obis) => new DlmsTypeOctetString(DlmsTypeOctetString.ParseValueObis(obis));

		private static TcpCommunicator Tcp(int port)
		{
			// The connection goes to the given loopback port, with 10000 passed as LoopbackTcp's
			// second argument.
			var tcp = LoopbackTcp(port, 10000);
			// A small SleepTime, as in the HDLC helper, keeps the many loopback exchanges quick.
			tcp.SleepTime = 5;
			// The TCP link is connected here, before any upper layer wraps it, so the wrapper's
			// Connect finds it already open.
			tcp.Connect(None);
			return tcp;
		}

		/// <summary>TCP + DLMS wrapper to server wrapper port 1 (the default 127 is broadcast).</summary>
		private static DlmsProtocol Wrapper(int port)
		{
			// The wrapper only adds its header around APDUs and relies on InnerCommunicator for
			// transport.
			var wrapper = new DlmsWrapperCommunicator { InnerCommunicator = Tcp(port) };
			wrapper.ConnectionParams["ServerPort"] = "1";
			// Connecting the wrapper does not associate; each test still calls CreateAssociation
			// on the returned protocol.
			wrapper.Connect(None);
			return new DlmsProtocol { Com = wrapper };
		}

		private static DlmsProtocol Wrapper(DlmsMeter meter) => Wrapper(new DlmsWrapperPort(meter, 0).Port);

		/// <summary>
		/// Returns the exception so the test can check its Kind. Assert.Throws fails the test if
		/// any other exception type, or none, comes out.
		/// </summary>
		private static DlmsException Fails(Action call) => Assert.Throws<DlmsException>(call);

		[Fact]
		public void AssociationReadsAttributesValuesTimeAndDisconnectorThenReleases()
		{
			var meter = new DlmsMeter();
			var noon = new DateTime(2030, 5, 6, 12, 0, 0, DateTimeKind.Utc);
			// The offset moves the meter's clock to noon of the fixed date. It is measured against
			// UtcNow, so the meter's clock keeps running from noon.
			meter.ClockOffset = noon - DateTime.UtcNow;
			// Adds a class 4 extended register whose value, scaler_unit, status and capture_time
			// attributes (2 to 5) are checked after ReadValueExtended below.
			meter.Add(4, 0, "1.0.1.6.0.255", 0x0800, 1, (2, Ax.U32(5000), false), (3, Ax.Struct(Ax.I8(0), Ax.Enum(27)), false),
				(4, Ax.U8(3), false), (5, Ax.Oct(DlmsMeter.TimeBytes(noon)), false));
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			Assert.Equal(1024, p.NegotiatedParameters.MaxPduSize);

			var clock = new DlmsClock(Ln("0.0.1.0.0.255"));
			p.ReadTime(clock, null, None);
			// Only the date is compared, because the meter's clock has moved on by the time of the
			// read.
			Assert.Equal(noon.Date, clock.Time.ValueAsDateTime.Date);

			// Two attributes in one GET-Request-With-List.
			var register = new DlmsRegister(Ln("1.0.1.8.0.255"));
			// Both attributes are filled on the register object by the one call, as value and
			// scaler_unit.
			p.ReadAttributes(register, new[] { new DlmsAttributeInfo(2, "value"), new DlmsAttributeInfo(3, "scaler_unit") }, null, None);
			Assert.Equal("112000", register.Value.ValueAsString);
			Assert.Equal("Wh", register.ScalerUnit.Unit.ValueAsString);

			var data = new DlmsData(Ln("0.0.96.1.0.255"));
			p.ReadValue(data, null, None);
			// Value is held as the general DLMS type, so a cast is needed to read it as ASCII.
			Assert.Equal("MSI00000001", ((DlmsTypeOctetString) data.Value).ValueAsASCIIString);
			var extended = new DlmsExtendedRegister(Ln("1.0.1.6.0.255"));
			p.ReadValueExtended(extended, null, None);
			// Value, status and capture time are compared as one tuple, so a mismatch shows all
			// three.
			Assert.Equal(("5000", "3", noon), (extended.Value.ValueAsString, extended.Status.ValueAsString, extended.CaptureTime.ValueAsDateTime));
			var disconnector = new DlmsDisconnectControl(Ln("0.0.96.3.10.255"));
			p.ReadDisconnector(disconnector, null, None);
			Assert.True(disconnector.OutputState.Value);

			// What the meter refuses (an object it does not have) is a data access error.
			Assert.Equal(DlmsExceptionKind.DATA_ACCESS_ERROR, Fails(() => p.ReadValue(new DlmsRegister(Ln("1.0.2.8.0.255")), null, None)).Kind);

			p.ReleaseApplicationAssociation(None);
			// After release, the same read that worked above is refused on the client side with an
			// argument error.
			Assert.Equal(DlmsExceptionKind.ARGUMENT_ERROR, Fails(() => p.ReadValue(data, null, None)).Kind);
		}

		[Fact]
		public void WritesAndMethodsAreSeenWhenReadBack()
		{
			var meter = new DlmsMeter();
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var data = new DlmsData(Ln("0.0.96.1.0.255"));
			// Writes attribute 2 of the data object by logical name; reading it back below proves
			// the meter stored it.
			p.WriteAttribute(data, DlmsData.VALUE_ATTR_ID, new DlmsTypeOctetString("written"), None);
			p.ReadValue(data, null, None);
			Assert.Equal("written", ((DlmsTypeOctetString) data.Value).ValueAsASCIIString);

			// SET-Request-With-List; a value the meter refuses fails the call.
			var clock = new DlmsClock(Ln("0.0.1.0.0.255"));
			// The values are paired with the attributes by position: a long for time_zone and an
			// integer for the daylight savings deviation.
			p.WriteAttributes(clock, new[] { new DlmsAttributeInfo(3, "time_zone"), new DlmsAttributeInfo(7, "daylight_savings_deviation") },
				new DlmsType[] { new DlmsTypeLong(-60), new DlmsTypeInteger(30) }, None);
			Assert.Equal(Ax.I16(-60).Encode(), meter.GetAttribute(8, "0.0.1.0.0.255", 3));
			Assert.Equal(Ax.I8(30).Encode(), meter.GetAttribute(8, "0.0.1.0.0.255", 7));
			var disconnector = new DlmsDisconnectControl(Ln("0.0.96.3.10.255"));
			// The meter does not accept a write to output_state; its refusal comes back as
			// DATA_ACCESS_ERROR rather than as a return value.
			Assert.Equal(DlmsExceptionKind.DATA_ACCESS_ERROR,
				Fails(() => p.WriteAttribute(disconnector, DlmsDisconnectControl.OUTPUT_STATE_ATTR_ID, new DlmsTypeBoolean(false), None)).Kind);

			// The action result 0 counts as success, and the read that follows shows the output
			// switched off.
			p.InvokeMethod(disconnector, DlmsDisconnectControl.METHOD_REMOTE_DISCONNECT, "remote_disconnect", new DlmsTypeInteger(0), out DlmsActionResponse result, None);
			Assert.Equal(0, result.ActionResult.Value);
			p.ReadDisconnector(disconnector, null, None);
			Assert.False(disconnector.OutputState.Value);

			// ACTION-Request-With-List: the fit check leaves the method collection where the calls start.
			p.InvokeMethods(disconnector, new[] {
				new DlmsMethodInfo(DlmsDisconnectControl.METHOD_REMOTE_DISCONNECT, "remote_disconnect", new DlmsTypeInteger(0)),
				new DlmsMethodInfo(DlmsDisconnectControl.METHOD_REMOTE_RECONNECT, "remote_reconnect", new DlmsTypeInteger(0)) }, out DlmsActionResponse[] results, None);
			// Each method gets one response. Because reconnect runs after disconnect, the output
			// reads as on again.
			Assert.Equal(2, results.Length);
			p.ReadDisconnector(disconnector, null, None);
			Assert.True(disconnector.OutputState.Value);

			// Without multiple references each method goes in a request of its own.
			p = Wrapper(ScriptedPeer(Aare.Replace("7E1F", "7C1F"), "C701C10000", "C701C10000"));
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			p.InvokeMethods(disconnector, new[] {
				new DlmsMethodInfo(DlmsDisconnectControl.METHOD_REMOTE_DISCONNECT, "remote_disconnect", new DlmsTypeInteger(0)),
				new DlmsMethodInfo(DlmsDisconnectControl.METHOD_REMOTE_RECONNECT, "remote_reconnect", new DlmsTypeInteger(0)) }, out results, None);
			Assert.Equal(2, results.Length);
		}

		[Fact]
		public void ShortNamesReadWriteAndListObjects()
		{
			var meter = new DlmsMeter();
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.SHORT_NAME, false, None);
			// In short-name referencing the object is addressed by its base name 0x0100; the
			// logical name rides along.
			var data = new DlmsData(new DlmsTypeLong(0x0100), Ln("0.0.96.1.0.255"));
			p.WriteAttribute(data, DlmsData.VALUE_ATTR_ID, new DlmsTypeOctetString("by name"), None);
			// The empty attribute name is accepted; the attribute id is enough to address the
			// read.
			p.ReadAttribute(data, DlmsData.VALUE_ATTR_ID, "", null, None);
			Assert.Equal("by name", ((DlmsTypeOctetString) data.Value).ValueAsASCIIString);
			var register = new DlmsRegister(new DlmsTypeLong(0x0300), Ln("1.0.1.8.0.255"));
			p.ReadValue(register, null, None);
			Assert.Equal("112000", register.Value.ValueAsString);

			// object_list of the SN association sits at FA00 + 8.
			p.ReadObjectList(out DlmsObject[] objects, null, null, None);
			Assert.Equal(new[] { "DlmsAssociationSN", "DlmsData", "DlmsClock", "DlmsRegister", "DlmsDisconnectControl", "DlmsProfileGeneric", "DlmsSecuritySetup", "DlmsImageTransfer" },
				objects.Select(o => o.GetType().Name));
			// The third object is the clock, listed under base name 0x0200, the same base name the
			// short-name clock uses further down.
			Assert.Equal(0x0200, objects[2].BaseName.Value);
			p.ReleaseApplicationAssociation(None);
		}

		private static void Keys(DlmsDataSecuritySettings s, DlmsSecurityType level, string secret)
		{
			s.DataAccessSecurityLevel = level;
			s.LLSPassword = secret;
			s.ClientSysTitleHex = Hex("4142430000000001");
			s.EKglobal = Hex("000102030405060708090A0B0C0D0E0F");
			s.AK = Hex("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
			s.CtoS = "ClientChallenge1";
		}

		private static void Cipher(DlmsDataSecuritySettings s, bool encrypt, CipheringType type)
		{
			s.AuthentizeRequest = s.AuthentizeResponse = true;
			s.EncryptRequest = s.EncryptResponse = encrypt;
			s.CipheringType = type;
			s.EKdedicated = Hex("A0A1A2A3A4A5A6A7A8A9AAABACADAEAF");
		}

		/// <summary>Associates as set up, reads the register and runs a method (both ciphered when the context is).</summary>
		private static void ReadAndAct(DlmsMeter meter, bool ciphered, Action<DlmsDataSecuritySettings> setUp)
		{
			// Each call opens a fresh wrapper connection to the same meter, so a failed
			// association does not affect the next run.
			var p = Wrapper(meter);
			// setUp must run before CreateAssociation, so that the association is made with those
			// settings.
			setUp(p.SecuritySettings);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, ciphered, None);
			var register = new DlmsRegister(Ln("1.0.1.8.0.255"));
			p.ReadValue(register, null, None);
			Assert.Equal("112000", register.Value.ValueAsString);
			// The action is sent after the read, so both service types are exercised under
			// whatever ciphering the context has.
			p.InvokeMethod(new DlmsDisconnectControl(Ln("0.0.96.3.10.255")), DlmsDisconnectControl.METHOD_REMOTE_RECONNECT, "remote_reconnect", new DlmsTypeInteger(0), out _, None);
			p.ReleaseApplicationAssociation(None);
		}

		[Fact]
		public void PasswordsHlsCipheringAndKeyTransfer()
		{
			var meter = new DlmsMeter();
			// The runs go from plain LLS and HLS to ciphered contexts. Each one reuses the meter,
			// so that state, such as its keys, carries over.
			ReadAndAct(meter, false, s => Keys(s, DlmsSecurityType.LowLevelSecurity, "12345678"));
			ReadAndAct(meter, false, s => Keys(s, DlmsSecurityType.HighLevelSecurityGMAC, ""));
			ReadAndAct(meter, false, s => Keys(s, DlmsSecurityType.HighLevelSecuritySHA256, "HlsSecret0123456"));
			ReadAndAct(meter, true, s => { Keys(s, DlmsSecurityType.HighLevelSecurityGMAC, ""); Cipher(s, true, CipheringType.WithGlobalKey); });
			ReadAndAct(meter, true, s => { Keys(s, DlmsSecurityType.LowLevelSecurity, "12345678"); Cipher(s, true, CipheringType.WithDedicatedKey); });
			// A ciphered context with no authentication sends the calling-AP-title the meter deciphers with.
			ReadAndAct(meter, true, s => { Keys(s, DlmsSecurityType.None, ""); Cipher(s, true, CipheringType.WithGlobalKey); });
			// An authenticated-only ded- reply is checked with the dedicated key.
			ReadAndAct(meter, true, s => { Keys(s, DlmsSecurityType.HighLevelSecurityGMAC, ""); Cipher(s, false, CipheringType.WithDedicatedKey); });

			// A wrong LLS password fails inside CreateAssociation with AuthenticationFailure, and
			// the exception passes out of ReadAndAct.
			Assert.Equal(DlmsExceptionKind.AuthenticationFailure,
				Fails(() => ReadAndAct(meter, false, s => Keys(s, DlmsSecurityType.LowLevelSecurity, "1234"))).Kind);
			// A wrong HLS secret, or below a wrong global key under GMAC, fails the challenge
			// check as NOT_AUTHENTIZED instead.
			Assert.Equal(DlmsExceptionKind.NOT_AUTHENTIZED,
				Fails(() => ReadAndAct(meter, false, s => Keys(s, DlmsSecurityType.HighLevelSecuritySHA256, "wrong"))).Kind);
			Assert.Equal(DlmsExceptionKind.NOT_AUTHENTIZED,
				Fails(() => ReadAndAct(meter, false, s => { Keys(s, DlmsSecurityType.HighLevelSecurityGMAC, ""); s.EKglobal = Hex("FF0102030405060708090A0B0C0D0E0F"); })).Kind);

			var p = Wrapper(meter);
			Keys(p.SecuritySettings, DlmsSecurityType.HighLevelSecurityGMAC, "");
			Cipher(p.SecuritySettings, true, CipheringType.WithGlobalKey);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, true, None);
			// TransferKeys needs a ciphered association. It returns true here, and key id 0 is
			// sent with the two keys.
			Assert.True(p.TransferKeys(new DlmsSecuritySetup(Ln("0.0.43.0.0.255")), 0, Hex("00112233445566778899AABBCCDDEEFF"),
				Hex("202122232425262728292A2B2C2D2E2F"), null, null, null, None));
			// The meter now holds the second key passed as its global unicast key.
			Assert.Equal(Hex("202122232425262728292A2B2C2D2E2F"), (ByteBuffer) meter.GlobalUnicastKey);
			// A new association ciphered with that key succeeds, which proves the meter switched
			// keys.
			ReadAndAct(meter, true, s => { Keys(s, DlmsSecurityType.HighLevelSecurityGMAC, ""); Cipher(s, true, CipheringType.WithGlobalKey); s.EKglobal = Hex("202122232425262728292A2B2C2D2E2F"); });
		}

		[Fact]
		public void ProfileRangeInBlocksAndObjectListWithAndWithoutClassFilter()
		{
			// A 256-byte PDU limit makes the profile reply too long for one PDU, so the protocol
			// has to gather blocks.
			var meter = new DlmsMeter { MaxPduSize = 256 };
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var profile = new DlmsProfileGeneric(Ln("1.0.99.1.0.255"));
			// 01:00 to 06:00 holds 21 quarter-hour rows, about 500 bytes: more than one 256-byte PDU.
			p.ReadProfile(profile, DlmsMeter.ProfileStart.AddHours(1).ToLocalTime(), DlmsMeter.ProfileStart.AddHours(6).ToLocalTime(),
				new DlmsTypeObjectDefinition(8, Ln("0.0.1.0.0.255"), 2, 0), new DlmsTypeObjectDefinitionList(), false, false, null, None);
			Assert.Equal(21, profile.Buffer.Count);
			// Column 1 of each row holds the register value: 101000 at the first row and 106000 at
			// the twenty-first.
			Assert.Equal("101000", ((DlmsTypeComplex) profile.Buffer[0])[1].ValueAsString);
			Assert.Equal("106000", ((DlmsTypeComplex) profile.Buffer[20])[1].ValueAsString);

			p.ReadObjectList(out DlmsObject[] objects, null, DlmsProtocol.CURRENT_ASSOCIATION_OBIS_CODE, None);
			// Without a class filter, all eight objects of the current association come back.
			Assert.Equal(8, objects.Length);
			// The class filter goes out as selector 1 (class_list).
			p.ReadObjectList(out objects, new ushort[] { 3, 8 }, null, DlmsProtocol.CURRENT_ASSOCIATION_OBIS_CODE, None);
			// Only the classes asked for (3 and 8) are returned, as a register and a clock.
			Assert.Equal(new[] { typeof(DlmsClock), typeof(DlmsRegister) }, objects.Select(o => o.GetType()));
		}

		/// <summary>
		/// Records the step counts and the log messages that TransferImage reports, for the
		/// asserts.
		/// </summary>
		private sealed class Progress : DlmsProtocol.ITransferImageProgess
		{
			public long All, Done;
			public readonly List<string> Log = new List<string>();
			public void SetAllSteps(long count) => All = count;
			public void SetFinishedSteps(long count) => Done = count;
			public void LogStatus(string message) => Log.Add(message);
		}

		private static byte[] TransferImage(DlmsMeter meter, int blockSize, Progress progress)
		{
			// Attribute 2 of the image transfer object is set to the block size before
			// association, so the transfer reads that size.
			meter.SetAttribute(18, "0.0.44.0.0.255", 2, Ax.U32(blockSize).Encode());
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			// Builds a 1000-byte image; the byte cast wraps i*7, so for example i = 37 gives 259,
			// stored as 3.
			var image = Enumerable.Range(0, 1000).Select(i => (byte) (i * 7)).ToArray();
			// The image goes in under the identifier "IMAGE-1" with the given progress sink; the
			// caller compares the returned bytes with the meter's active image.
			p.TransferImage(new DlmsImageTransfer(Ln("0.0.44.0.0.255")), new MemoryStream(image), "IMAGE-1", false, true, true, None, progress);
			return image;
		}

		[Fact]
		public void ImageTransferVerifyAndActivateReportProgress()
		{
			var meter = new DlmsMeter();
			var progress = new Progress();
			var image = TransferImage(meter, 128, progress);
			Assert.Equal(image, meter.ActiveImage);
			// 1000 bytes in 128-byte blocks take 8 blocks (seven full blocks and one of 104
			// bytes), so both counts end at 8.
			Assert.Equal((8, 8), (progress.All, progress.Done));
			Assert.Equal(7, progress.Log.Count);
			// After verify and activate, attribute 6 of the image transfer object holds enum 6.
			Assert.Equal(Ax.Enum(6).Encode(), meter.GetAttribute(18, "0.0.44.0.0.255", 6));

			// An error that comes before any action result (here no association) is raised as it is.
			var idle = Wrapper(meter);
			var transfer = new DlmsImageTransfer(Ln("0.0.44.0.0.255"));
			Fails(() => idle.VerifyImage(transfer, None));
			Fails(() => idle.ActivateImage(transfer, None));
		}

		[Fact]
		public void DlmsOverHdlc()
		{
			var meter = new DlmsMeter();
			var hdlc = new HdlcCommunicator1 { InnerCommunicator = Tcp(new DlmsHdlcPort(meter, 0).Port) };
			hdlc.Connect(None);
			var p = new DlmsProtocol { Com = hdlc };
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var register = new DlmsRegister(Ln("1.0.1.8.0.255"));
			p.ReadAttributes(register, new[] { new DlmsAttributeInfo(2, "value"), new DlmsAttributeInfo(3, "scaler_unit") }, null, None);
			// Value and unit are checked together in one string.
			Assert.Equal("112000 Wh", register.Value.ValueAsString + " " + register.ScalerUnit.Unit.ValueAsString);
			// The whole buffer takes GET blocks, each in segmented HDLC frames of 128 bytes.
			var profile = new DlmsProfileGeneric(Ln("1.0.99.1.0.255"));
			p.ReadAttribute(profile, DlmsProfileGeneric.BUFFER_ATTR_ID, "", null, None);
			Assert.Equal(DlmsMeter.ProfileRows, profile.Buffer.Count);
			p.ReleaseApplicationAssociation(None);
			// Release comes first, ending the association; Disconnect then closes the HDLC link.
			hdlc.Disconnect();
		}

		[Fact]
		public void PushedEventAndDataNotifications()
		{
			// This date-time is what ParseIpEvent returns further down as 1 January 2024, 12:00.
			const string time = "07E80101010C0000000000 00";
			// event-notification-request: time, class 7 / 0.0.99.98.0.255 / attribute 2, one buffer row
			var ev = Hex("C2 01 0C" + time + "0007 0000636200FF 02 0101 0202 090C" + time + "1105");
			// from wrapper port 0x0201 (logical SAP 1, physical address 2) to the client port 16
			var wpdu = Hex("0001 0201 0010" + ev.Count.ToString("X4")) + ev;
			var log = new List<string>();
			// A truncated WPDU (only 20 of its bytes) is not dispatched, and the out values are
			// ignored.
			Assert.False(DlmsProtocol.DispatchTcpEvent(wpdu.GetRange(0, 20), log.Add, out _, out _, out _));
			Assert.True(DlmsProtocol.DispatchTcpEvent(wpdu, log.Add, out byte meterAddress, out byte sap, out DlmsProfileGeneric events));
			// The meter address and SAP come from the wrapper source port 0x0201, and the event
			// carries a single row.
			Assert.Equal((2, 1, 1), (meterAddress, sap, events.Buffer.Count));
			Assert.Equal("5", ((DlmsTypeComplex) events.Buffer[0])[1].ValueAsString);
			// A dispatched event adds one line to the log.
			Assert.Single(log);

			// data-notification: long invoke id, date-time, a structure; followed by the event
			var dn = Hex("0F 00000001 0C" + time + "0202 0906 0100010800FF 06 0001B580");
			// A data notification and the event share one buffer, each with its own wrapper
			// header.
			var both = Hex("0001 0201 0010" + dn.Count.ToString("X4")) + dn + wpdu;
			// ParseIpEvent skips past the data notification to the event that follows it.
			var e = DlmsProtocol.ParseIpEvent(both);
			Assert.Equal((2, 1, new DateTime(2024, 1, 1, 12, 0, 0), 1), (e.MeterAddress, e.SapAddress, e.Dt, e.Events.Buffer.Count));
			var n = DlmsProtocol.ParseIpNotification(both);
			Assert.Equal((2, 1, "112000"), (n.MeterAddress, n.SapAddress, n.Data[1].ValueAsString));
			// With no data notification in the buffer, ParseIpNotification returns null.
			Assert.Null(DlmsProtocol.ParseIpNotification(wpdu));

			// over PLC: DSAP, LSAP, destination, source 4-32 address 0x0105, length, APDU, 0
			var plc = Hex("10 01 0000 0105" + ev.Count.ToString("X4")) + ev + Hex("00");
			// The PLC source address 0x0105 is taken as the meter address, and the LSAP as the
			// SAP.
			Assert.True(DlmsProtocol.DispatchPlcEvent(plc, log.Add, out ushort plcMeter, out byte plcSap, out events));
			Assert.Equal((0x0105, 1, 1), (plcMeter, plcSap, events.Buffer.Count));
			// This APDU is a get-response and not an event notification, so it is not dispatched.
			Assert.False(DlmsProtocol.DispatchPlcEvent(Hex("10 01 0000 0105 0003 C40100 00"), log.Add, out _, out _, out _));
		}

		[Fact]
		public void PduSizeLimitsOfBothSides()
		{
			var meter = new DlmsMeter { MaxPduSize = 256 };
			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			// The client offered more than the meter's 256 bytes, and the smaller of the two was
			// negotiated.
			Assert.Equal(256, p.NegotiatedParameters.MaxPduSize);
			var request = new ByteBuffer(new byte[257]);
			// A 257-byte request is one byte over the negotiated size, so it is refused with an
			// argument error.
			Assert.Equal(DlmsExceptionKind.ARGUMENT_ERROR, Fails(() => p.DoDlmsComunication(request, false, None)).Kind);

			// A client PDU size below 12 is refused by the meter with a confirmed-service-error.
			p = Wrapper(meter);
			// The size is set before CreateAssociation, so the AARQ offers 11 bytes and the
			// meter's refusal comes back as a ServiceError.
			p.InitialMaxPduSize = 11;
			Assert.Equal(DlmsExceptionKind.ServiceError, Fails(() => p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None)).Kind);
		}

		/// <summary>A wrapper peer on loopback that answers the n-th request with the n-th APDU (a reply that starts
		/// with "WPDU " goes out as it is) and keeps each request it reads in requests.</summary>
		private static int ScriptedPeer(List<byte[]> requests, params string[] replies)
		{
			// Port 0 lets the system pick a free port, and LocalEndpoint reports which one was
			// picked.
			var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			server.Start();
			new Thread(() =>
			{
				using var client = server.AcceptTcpClient();
				// The listener stops after the first client, so each scripted peer serves exactly
				// one connection.
				server.Stop();
				var stream = client.GetStream();
				foreach (string reply in replies)
				{
					// Each request is read as an 8-byte wrapper header plus the body length held
					// in bytes 6 and 7.
					var head = new byte[8];
					// Read can return fewer bytes than asked for, so the loop runs until all 8
					// bytes are in.
					for (int done = 0; done < 8; )
						done += stream.Read(head, done, 8 - done);
					// Bytes 6 and 7 hold the length, high byte first; for example 00 0E gives a
					// 14-byte body.
					var body = new byte[(head[6] << 8) | head[7]];
					for (int done = 0; done < body.Length; )
						done += stream.Read(body, done, body.Length - done);
					if (requests != null)
						lock (requests)
							requests.Add(head.Concat(body).ToArray());
					if (reply.StartsWith("WPDU "))
					{
						stream.Write((byte[]) Hex(reply.Substring(5)));
						continue;
					}
					var apdu = (byte[]) Hex(reply);
					// Each plain reply goes out from wrapper port 1 to client port 16, under a
					// wrapper header carrying its length.
					stream.Write((byte[]) (Hex("0001 0001 0010" + apdu.Length.ToString("X4")) + apdu));
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint) server.LocalEndpoint).Port;
		}

		private static int ScriptedPeer(params string[] replies) => ScriptedPeer(null, replies);

		/// <summary>
		/// The canned AARE that opens each scripted session, answering the association request with
		/// acceptance.
		/// </summary>
		private const string Aare = "6129 A109060760857405080101 A203020100 A305A103020100 BE10040E 0800065F1F0400007E1F 0400 0007";

		[Fact]
		public void BlockNumbersAndConfirmedServiceErrorsEndTheRequest()
		{
			// After the AARE, the peer sends the first data block, then a last block whose number
			// is not the one expected next, then a confirmed-service-error.
			var p = Wrapper(ScriptedPeer(Aare, "C402C1 00 00000001 00 03 010203", "C402C1 01 00000003 00 02 0405", "0E 02 0600"));
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var register = new DlmsRegister(Ln("1.0.1.8.0.255"));
			var e = Fails(() => p.ReadValue(register, null, None));
			Assert.Equal(DlmsExceptionKind.COMMUNICATION_FAULT, e.Kind);
			// The fault message names block 2, the block that should have come next.
			Assert.Contains("2", e.Message);
			// The protocol is still usable after the fault: the next read gets the service error
			// as a CONFIRMED_SERVICE_ERROR.
			Assert.Equal(DlmsExceptionKind.CONFIRMED_SERVICE_ERROR, Fails(() => p.ReadValue(register, null, None)).Kind);
		}

		[Fact]
		public void AReplyThatDoesNotUnwrapIsAskedForAgainWithTheSameRequest()
		{
			// The first reply is a WPDU of version 2, which the wrapper refuses and repeats its request.
			var requests = new List<byte[]>();
			// The peer answers the first request with a WPDU whose version is 2, then with the
			// AARE.
			var p = Wrapper(ScriptedPeer(requests, "WPDU 0002 0001 0010 0002 0E01", Aare));
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			// The peer thread fills the list, so it is read under the same lock.
			lock (requests)
				Assert.Equal(requests[0], requests[1]);
		}

		[Fact]
		public void AttributeListsAreSplitWithinTheMeterPduSize()
		{
			// Each GET or READ of the meter's nine clock attributes fits the PDU size the meter gave.
			var all = Enumerable.Range(1, 9).Select(id => new DlmsAttributeInfo((sbyte) id, "")).ToArray();
			var p = Wrapper(new DlmsMeter { MaxPduSize = 64 });
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var clock = new DlmsClock(Ln("0.0.1.0.0.255"));
			p.ReadAttributes(clock, all, null, None);
			// The deviation is the last attribute read, so its value of 60 shows that every split
			// request was answered.
			Assert.Equal(60, clock.DaylightSavingsDeviation.Value);
			// Under short names the limit is lower still, at 20 bytes, so each READ holds fewer
			// attributes.
			p = Wrapper(new DlmsMeter { MaxPduSize = 20 });
			p.CreateAssociation(DlmsReferencingType.SHORT_NAME, false, None);
			clock = new DlmsClock(new DlmsTypeLong(0x0200), Ln("0.0.1.0.0.255"));
			p.ReadAttributes(clock, all, null, None);
			Assert.Equal(60, clock.DaylightSavingsDeviation.Value);
		}

		[Fact]
		public void BroadcastAssociationsMustMatchTheOpenOne()
		{
			var p = Wrapper(new DlmsMeter());
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			// With the broadcast flag set, a request whose referencing type or ciphering differs
			// from the open association is refused with ARGUMENT_ERROR.
			Assert.Equal(DlmsExceptionKind.ARGUMENT_ERROR, Fails(() => p.CreateAssociation(DlmsReferencingType.SHORT_NAME, false, None, true)).Kind);
			Assert.Equal(DlmsExceptionKind.ARGUMENT_ERROR, Fails(() => p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, true, None, true)).Kind);
			// The refused ones leave the open association as it was; a matching one is made.
			var register = new DlmsRegister(Ln("1.0.1.8.0.255"));
			p.ReadValue(register, null, None);
			// Here referencing and ciphering match the open association, so the broadcast
			// association is accepted and reads still work.
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None, true);
			p.ReadValue(register, null, None);
			Assert.Equal("112000", register.Value.ValueAsString);
		}

		[Fact]
		public void FrameCounterStartsFromTheSettingsAndCountsEveryRequest()
		{
			var meter = new DlmsMeter();
			var p = Wrapper(meter);
			var s = p.SecuritySettings;
			Keys(s, DlmsSecurityType.LowLevelSecurity, "12345678");
			Cipher(s, true, CipheringType.WithGlobalKey);
			// The counter advances by one for each ciphered request: the AARQ and the GET take it
			// from 100 to 102, and the release takes it to 103.
			s.FrameCounterValue = 100;
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, true, None);
			p.ReadValue(new DlmsRegister(Ln("1.0.1.8.0.255")), null, None);
			Assert.Equal(102u, s.FrameCounterValue);
			p.ReleaseApplicationAssociation(None);
			Assert.Equal(103u, s.FrameCounterValue);
		}

		[Fact]
		public void LongActionParametersGoInPblocks()
		{
			// The first pblock goes as first-pblock, its size is measured without the parameters, a
			// list names them once, and the final result is not taken for a block number.
			var meter = new DlmsMeter { MaxPduSize = 256 };
			// Blocks of 400 bytes do not fit the 256-byte PDU, so every image_block_transfer goes
			// in pblocks.
			var image = TransferImage(meter, 400, new Progress());
			Assert.Equal(image, meter.ActiveImage);

			var p = Wrapper(meter);
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, None);
			var transfer = new DlmsImageTransfer(Ln("0.0.44.0.0.255"));
			// Starts a second transfer of 800 bytes, so the two 400-byte blocks below complete it.
			p.InvokeMethod(transfer, DlmsImageTransfer.METHOD_IMAGE_TRANSFER_INITIATE, "image_transfer_initiate",
				new DlmsTypeStructure(new DlmsType[] { new DlmsTypeOctetString("IMAGE-2"), new DlmsTypeDoubleLongUnsigned(800) }), out _, None);
			DlmsMethodInfo Block(uint n) => new DlmsMethodInfo(DlmsImageTransfer.METHOD_IMAGE_BLOCK_TRANSFER, "image_block_transfer",
				new DlmsTypeStructure(new DlmsType[] { new DlmsTypeDoubleLongUnsigned(n), new DlmsTypeOctetString(new string('x', 400)) }));
			p.InvokeMethods(transfer, new[] { Block(0), Block(1) }, out DlmsActionResponse[] results, None);
			Assert.Equal(2, results.Length);
			// After blocks 0 and 1, attribute 4 of the image transfer object reads 2.
			Assert.Equal(Ax.U32(2).Encode(), meter.GetAttribute(18, "0.0.44.0.0.255", 4));
		}

		[Fact]
		public void ShortNameReadOfALongBufferAsksForTheNextBlocks()
		{
			// The next-block READ carries the block-number-access choice.
			var p = Wrapper(new DlmsMeter { MaxPduSize = 256 });
			p.CreateAssociation(DlmsReferencingType.SHORT_NAME, false, None);
			// The profile is reached by its base name 0x0500; with a 256-byte PDU the full buffer
			// needs several READ blocks.
			var profile = new DlmsProfileGeneric(new DlmsTypeLong(0x0500), Ln("1.0.99.1.0.255"));
			p.ReadAttribute(profile, DlmsProfileGeneric.BUFFER_ATTR_ID, "", null, None);
			Assert.Equal(DlmsMeter.ProfileRows, profile.Buffer.Count);
		}
	}

	/// <summary>The base node manager keeps its state in static fields: one network at a time, so this runs alone.</summary>
	[CollectionDefinition(nameof(DlmsOverPlcTests), DisableParallelization = true)]
	public class DlmsOverPlcCollection
	{
	}

	/// <summary>DLMS through the PRIME base node stand-in, replies routed back by the PlcListener.</summary>
	[Collection(nameof(DlmsOverPlcTests))]
	public class DlmsOverPlcTests : IClassFixture<PlcNetwork>
	{
		/// <summary>
		/// A single PlcNetwork is shared by the class fixture, and the collection keeps these tests
		/// from running alongside others.
		/// </summary>
		private readonly PlcNetwork net;

		public DlmsOverPlcTests(PlcNetwork net)
		{
			this.net = net;
		}

		[Fact]
		public void DlmsOverPlc()
		{
			// The test waits for the network topology before it connects.
			net.WaitForTopology();
			// The manager rejects time-outs of 10 s or less.
			var plc = new PlcCommunicator { Manager = net.Listener.Manager, StartReceiveTimeout = 15000, NextReceiveTimeout = 15000, Timeout = 20000 };
			plc.Connect(CancellationToken.None);
			var wrapper = new PlcWrapperCommunicator { InnerCommunicator = plc };
			// 261 is 0x0105 in hex.
			wrapper.ConnectionParams["ServerAddress"] = "261";
			wrapper.ConnectionParams["SerialNo"] = "SMV0001";
			wrapper.Connect(CancellationToken.None);
			// Setting ProtocolListener to the network's listener is how replies find their way
			// back to this protocol.
			var p = new DlmsProtocol { Com = wrapper, ProtocolListener = net.Listener };
			p.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, CancellationToken.None);
			var register = new DlmsRegister(DlmsProtocolTests.Ln("1.0.1.8.0.255"));
			p.ReadValue(register, null, CancellationToken.None);
			Assert.Equal("112000", register.Value.ValueAsString);
			p.ReleaseApplicationAssociation(CancellationToken.None);
		}
	}
}
