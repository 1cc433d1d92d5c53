/*
 * Tests DLMS frame building and parsing against fixed hex vectors: association requests for each
 * security level, association responses that give negotiated parameters or typed failures, wrapper
 * and PLC frame length checks, pushed notifications, and a ciphering round trip. Each test builds
 * its input with the Hex helper from TestHelpers and compares the library's output as hex, or
 * expects a DlmsException. No state is shared between tests except the LN context id, which both
 * building and parsing use so that requests and responses agree on the context.
 */
using SelmeVia;
using SelmeVia.Protocols.DLMS;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	/// <summary>Association frames, wrappers, pushed notifications and ciphering.</summary>
	public class DlmsFrameTests
	{
		/// <summary>
		/// The same context id goes to CreateAARQ and Parse_AARE; the last AARE case sends a
		/// different context and expects DifferentApplicationNameContextId.
		/// </summary>
		static readonly DlmsApplicationNameContextId LN = new DlmsApplicationNameContextId(DlmsReferencingType.LOGICAL_NAME, false);
		/// <summary>
		/// Every expected AARQ ends with this block, so the five cases differ only in the bytes
		/// before it.
		/// </summary>
		const string InitiateRequest = "BE10040E01000000065F1F0400007E1FFFFF";

		[Theory]
		[InlineData(DlmsSecurityType.None, "601DA109060760857405080101" + InitiateRequest)]
		[InlineData(DlmsSecurityType.LowLevelSecurity, "6036A1090607608574050801018A0207808B0760857405080201AC0A80083132333435363738" + InitiateRequest)]
		[InlineData(DlmsSecurityType.HighLevelSecurity, "603EA1090607608574050801018A0207808B0760857405080202AC1280104142434445464748494A4B4C4D4E4F50" + InitiateRequest)]
		[InlineData(DlmsSecurityType.HighLevelSecurityGMAC, "604AA109060760857405080101A60A040841424344454647488A0207808B0760857405080205AC1280104142434445464748494A4B4C4D4E4F50" + InitiateRequest)]
		[InlineData(DlmsSecurityType.HighLevelSecuritySHA256, "604AA109060760857405080101A60A040841424344454647488A0207808B0760857405080206AC1280104142434445464748494A4B4C4D4E4F50" + InitiateRequest)]
		public void AarqCarriesMechanismAndAuthenticationValueOfEachLevel(DlmsSecurityType level, string expected)
		{
			// Every credential is set in every case, so the test checks that the level alone
			// decides which mechanism and authentication value the AARQ carries.
			var settings = new DlmsDataSecuritySettings { DataAccessSecurityLevel = level, LLSPassword = "12345678", CtoS = "ABCDEFGHIJKLMNOP", ClientSysTitleHex = Hex("4142434445464748") };
			var parameters = new DlmsParameters(DlmsTypeConformanceBlock.CreateDefaultLNConformanceBlock(), 0xFFFF, 6);
			Assert.Equal(expected, DlmsFrame.CreateAARQ(settings, parameters, LN).AsHexStringLSB);
		}

		/// <summary>
		/// Starts parsing at index 0 and discards the certificate, which none of these responses is
		/// checked for.
		/// </summary>
		static void ParseAare(string hex, DlmsDataSecurity security, out DlmsParameters negotiated, out ByteBuffer serverTitle, out string sToC)
		{
			int index = 0;
			DlmsFrame.Parse_AARE(Hex(hex), ref index, LN, security, out negotiated, out serverTitle, out sToC, out ByteBuffer certificate);
		}

		[Fact]
		public void AareGivesNegotiatedParametersOrTheDiagnosticsKind()
		{
			const string initiateResponse = "BE10040E0800065F1F040000501F01F40007";
			// Max PDU size 500 and DLMS version 6 are read from the initiate response that ends
			// the AARE.
			ParseAare("6129A109060760857405080101A203020100A305A103020100" + initiateResponse, new DlmsDataSecurity(), out DlmsParameters negotiated, out _, out _);
			Assert.Equal(500, negotiated.MaxPduSize);
			Assert.Equal(6, negotiated.DlmsVersion);

			var hls = new DlmsDataSecurity();
			hls.Settings.DataAccessSecurityLevel = DlmsSecurityType.HighLevelSecurityGMAC;
			// With an HLS-GMAC security setting, the server system title comes back as an out
			// value, while the test reads the server challenge from hls.Settings.StoC rather than
			// from the out argument.
			ParseAare("6142A109060760857405080101A203020100A305A10302010EA40A0408515253545556575888020780890760857405080205AA0A80083132333435363738"
				+ initiateResponse, hls, out _, out ByteBuffer serverTitle, out string sToC);
			Assert.Equal("5152535455565758", serverTitle.AsHexStringLSB);
			Assert.Equal("12345678", hls.Settings.StoC);

			var lls = new DlmsDataSecurity();
			lls.Settings.DataAccessSecurityLevel = DlmsSecurityType.LowLevelSecurity;
			// The two rejections differ only in their diagnostic byte and must map to different
			// exception kinds; the first also fixes the message text.
			var e = Assert.Throws<DlmsException>(() => ParseAare("611FA109060760857405080101A203020101A305A10302010DBE0604040E010600", lls, out _, out _, out _));
			Assert.Equal(DlmsExceptionKind.AuthenticationFailure, e.Kind);
			Assert.Equal("Association not accepted: authentication failure.", e.Message);
			e = Assert.Throws<DlmsException>(() => ParseAare("611FA109060760857405080101A203020101A305A10302010BBE0604040E010600", lls, out _, out _, out _));
			Assert.Equal(DlmsExceptionKind.AssociationError, e.Kind);
			e = Assert.Throws<DlmsException>(() => ParseAare("6129A109060760857405080102A203020100A305A103020100" + initiateResponse, lls, out _, out _, out _));
			Assert.Equal(DlmsExceptionKind.DifferentApplicationNameContextId, e.Kind);
		}

		[Fact]
		public void WrappersCheckTheLengthOfWhatTheyUnwrap()
		{
			ByteBuffer apdu = Hex("C0010000080000010000FF0200");
			// Sender 0x10 and receiver 1 come back from UnWrap01 as "16 1", so the order of the
			// wrapper's address fields is checked both ways.
			ByteBuffer wpdu = DlmsFrameWrapper.Wrap01(0x10, 1, apdu);
			Assert.Equal("00010010000100 0D".Replace(" ", "") + apdu.AsHexStringLSB, wpdu.AsHexStringLSB);
			Assert.Equal(apdu.AsHexStringLSB, DlmsFrameWrapper.UnWrap01(wpdu, out ushort sender, out ushort receiver).AsHexStringLSB);
			Assert.Equal("16 1", $"{sender} {receiver}");
			// One byte too many and one byte too few must both throw, not be cut or padded.
			Assert.Throws<DlmsException>(() => DlmsFrameWrapper.UnWrap01(wpdu + new byte[] { 0 }, out _, out _));
			Assert.Throws<DlmsException>(() => DlmsFrameWrapper.UnWrap01(wpdu.GetRange(0, wpdu.Count - 1), out _, out _));

			// From a PLC base node: dest SAP, local SAP, dest address, source address, length, APDU, one trailing byte.
			ByteBuffer plc = Hex("01 10 0001 0203 0009 C401C1000600000010 00");
			Assert.Equal("C401C1000600000010", PlcFrameWrapper.UnWrap(plc, out byte destSap, out byte localSap, out ushort destAddress, out ushort sourceAddress).AsHexStringLSB);
			Assert.Equal("1 16 1 515", $"{destSap} {localSap} {destAddress} {sourceAddress}");
			// Dropping the trailing byte makes UnWrap throw, and IsPduComplete reports the same
			// buffer as incomplete.
			Assert.Throws<DlmsException>(() => PlcFrameWrapper.UnWrap(plc.GetRange(0, plc.Count - 1), out _, out _, out _, out _));
			Assert.False(PlcFrameWrapper.IsPduComplete(plc.GetRange(0, plc.Count - 1)));
		}

		[Fact]
		public void PushedNotificationsParseAsMetersSendThem()
		{
			// An event notification with its time, carried in a wrapper frame: the clock's time attribute.
			ByteBuffer wpdu = DlmsFrameWrapper.Wrap01(1, 0x10, Hex("C2 01 0C 07E8030F050A141E00FFC480 0008 0000010000FF 02 09 0C 07E8030F050A141E00FFC480"));
			// The wrapped frame is recognised as an event notification before it is unwrapped and
			// parsed.
			Assert.True(DlmsFrameWrapper.IsEventNotificationRequest(wpdu));
			DlmsFrame.Parse_EventNotificationRequest(DlmsFrameWrapper.UnWrap01(wpdu, out _, out _), out DateTime time, out DlmsObject obj);
			Assert.Equal(new DateTime(2024, 3, 15, 10, 20, 30), time);
			var clock = Assert.IsType<DlmsClock>(obj);
			Assert.Equal("0-0:1.0.0.255", clock.LogicalName.ValueObis);
			Assert.Equal(-60, clock.Time.Deviation);

			// From a PLC base node, without a time: a register value.
			ByteBuffer plc = PlcFrameWrapper.ExtractEventNotification(Hex("01 10 0001 0203 0002 C401 00 01 10 0001 0203 0010 C2 00 0003 0100010800FF 02 06 00000010 00"));
			DlmsFrame.Parse_EventNotificationRequest(PlcFrameWrapper.UnWrap(plc, out _, out _, out _, out _), out _, out obj);
			Assert.Equal(16.0, Assert.IsType<DlmsRegister>(obj).Value.ValueAsDouble);

			// Data notifications: the date-time is an untagged octet string, or 00 when absent.
			DlmsFrame.Parse_DataNotificationRequest(Hex("0F 00000001 0C 07E8030F050A141E00FFC480 02 02 11 05 06 00000010"), out time, out DlmsType data);
			Assert.Equal(new DateTime(2024, 3, 15, 10, 20, 30), time);
			Assert.Equal("5, 16", data.ValueAsString);
			// The 00 in place of the date-time must still leave the data after it parseable.
			DlmsFrame.Parse_DataNotificationRequest(Hex("0F 00000002 00 11 07"), out _, out data);
			Assert.Equal(7.0, data.ValueAsDouble);
		}

		static DlmsDataSecurity Security(bool server)
		{
			// Both sides get the same keys.
			var security = new DlmsDataSecurity();
			security.Settings.EKglobal = Hex("000102030405060708090A0B0C0D0E0F");
			security.Settings.AK = Hex("D0D1D2D3D4D5D6D7D8D9DADBDCDDDEDF");
			// One system title is stored as the client's on the protecting side and as the
			// server's on the extracting side, so both ends of the round trip hold the same title.
			if (server)
				security.Settings.ServerSysTitle = Hex("4D4D4D0000BC614E");
			else
				security.Settings.ClientSysTitleHex = Hex("4D4D4D0000BC614E");
			return security;
		}

		[Theory]
		[InlineData(true, true, "C81E3001234567")]
		[InlineData(true, false, "C8122001234567")]
		[InlineData(false, true, "C81E1001234567")]
		public void CipheringRoundTripCarriesTheFrameCounter(bool encrypt, bool authenticate, string header)
		{
			DlmsDataSecurity client = Security(false);
			client.Settings.EncryptRequest = encrypt;
			client.Settings.AuthentizeRequest = authenticate;
			// The header checked below ends with this counter value.
			client.FrameCounter.CounterVaule = 0x01234567;
			const string apdu = "C001C100080000010000FF0200";
			ByteBuffer request = Hex(apdu);
			ByteBuffer protectedApdu = client.Protect(request);
			Assert.StartsWith(header, protectedApdu.AsHexStringLSB);
			// Protect must leave the request buffer unchanged.
			Assert.Equal(apdu, request.AsHexStringLSB);
			Assert.Equal(apdu, Security(true).Extract(protectedApdu).AsHexStringLSB);
			// For any encrypt and authenticate combination, the protected length of 20 bytes must
			// convert back to 20.
			Assert.Equal(20, DlmsFramesLength.GetUnprotectedDataLength(DlmsFramesLength.GetProtectedDataLength(20, encrypt, authenticate), encrypt, authenticate));

			if (authenticate)
			{
				// Flips a bit in the last byte of the frame counter carried in the header, and the
				// test expects authenticated extraction of the altered APDU to throw.
				protectedApdu[6] ^= 1;
				Assert.Throws<DlmsException>(() => Security(true).Extract(protectedApdu));
			}
		}
	}
}
