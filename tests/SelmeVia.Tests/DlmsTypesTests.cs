/*
 * Checks A-XDR encoding and decoding of DLMS data types against hand-written bytes, and that
 * decoded values placed into COSEM object attributes become their typed wrappers. Decode parses
 * tagged bytes through DlmsFrame, and CreateRawDataWithTag encodes them back. Most tests compare
 * the re-encoded bytes with the input, so the encode and decode paths are checked against each
 * other.
 */
using SelmeVia;
using SelmeVia.Protocols.DLMS;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	/// <summary>A-XDR data types and typed COSEM objects.</summary>
	public class DlmsTypesTests
	{
		internal static DlmsType Decode(ByteBuffer raw)
		{
			int index = 0;
			DlmsFrame.GetNextDataWithTag(raw, ref index, out DlmsType value, null);
			// Requiring the index to reach the end makes any byte left unread after the value fail
			// the test.
			Assert.Equal(raw.Count, index);
			return value;
		}

		[Fact]
		public void NestedValueAndTypedObjectsComeBackFromTheirBytes()
		{
			var value = new DlmsTypeArray(new DlmsType[] {
				new DlmsTypeStructure(new DlmsType[] {
					new DlmsTypeOctetString(Hex("0100010800FF")), new DlmsTypeBoolean(true), new DlmsTypeBitString(Hex("A501")),
					new DlmsTypeBcd(0x42), new DlmsTypeEnum(7), new DlmsTypeUnsigned(200), new DlmsTypeLongUnsigned(65000),
					new DlmsTypeDoubleLongUnsigned(4000000000), new DlmsTypeLong64Unsigned(18000000000000000000UL),
					new DlmsTypeFloat32(1.5f), new DlmsTypeFloat64(-2.25), new DlmsTypeVisibleString("ABC"), new DlmsTypeUTF8String("Grüße"),
					new DlmsTypeDateTime(new DateTime(2024, 3, 15, 10, 20, 30)), new DlmsTypeNull() }) });
			ByteBuffer raw = DlmsFrame.CreateRawDataWithTag(value);
			// Only the prefix up to the long64-unsigned is compared byte by byte: array of 1,
			// structure of 15, then each tag and body. The rest is covered by the round trip
			// below.
			Assert.StartsWith("01 01 02 0F 09 06 0100010800FF 03 01 04 10 A501 0D 66 16 07 11 C8 12 FDE8 06 EE6B2800 15 F9CCD8A1C5080000"
				.Replace(" ", ""), raw.AsHexStringLSB);
			DlmsType back = Decode(raw);
			// Re-encoding the decoded value must give the same hex, which also checks the float,
			// string and date-time bytes.
			Assert.Equal(raw.AsHexStringLSB, DlmsFrame.CreateRawDataWithTag(back).AsHexStringLSB);
			var items = ((DlmsTypeStructure)((DlmsTypeArray)back)[0]).ValueAsArray;
			// The date-time item decodes as a plain octet string, so the fourteenth expected type
			// is DlmsTypeOctetString rather than DlmsTypeDateTime.
			Assert.Equal(new[] { typeof(DlmsTypeOctetString), typeof(DlmsTypeBoolean), typeof(DlmsTypeBitString), typeof(DlmsTypeBcd),
				typeof(DlmsTypeEnum), typeof(DlmsTypeUnsigned), typeof(DlmsTypeLongUnsigned), typeof(DlmsTypeDoubleLongUnsigned),
				typeof(DlmsTypeLong64Unsigned), typeof(DlmsTypeFloat32), typeof(DlmsTypeFloat64), typeof(DlmsTypeVisibleString),
				typeof(DlmsTypeUTF8String), typeof(DlmsTypeOctetString), typeof(DlmsTypeNull) }, items.Select(i => i.GetType()));
			Assert.Equal("Grüße", items[12].ValueAsString);

			// A register read as a meter sends it: value, then scaler -2 with unit Wh.
			DlmsObject register = DlmsObject.Create(DlmsRegister.CLASS_ID);
			// Tag 06 is double-long-unsigned, so the raw value is 123456.
			register.SetAttributeValue(2, Decode(Hex("06 0001E240")));
			// Structure {integer 0xFE = -2, enum 0x1E}. With the scaler, 123456 × 10^-2 gives the
			// 1234.56 asserted below.
			register.SetAttributeValue(DlmsRegister.SCALER_UNIT_ATTR_ID, Decode(Hex("02 02 0F FE 16 1E")));
			Assert.IsType<DlmsTypeScalerUnit>(register.GetAttributeValue(DlmsRegister.SCALER_UNIT_ATTR_ID));
			// The number is formatted in the current culture, so the expected string uses the same
			// ToString rather than a fixed decimal separator.
			Assert.Equal(1234.56.ToString() + " [Wh]", register.DisplayDescription);

			// A profile's capture objects and an association's object list become their typed lists.
			DlmsObject profile = DlmsObject.Create(7);
			// Two capture-object definitions, each {class id, logical name, attribute index, data
			// index}.
			profile.SetAttributeValue(DlmsProfileGeneric.CAPTURE_OBJECTS_ATTR_ID, Decode(Hex(
				"01 02 02 04 12 0008 09 06 0000010000FF 0F 02 12 0000 02 04 12 0003 09 06 0100010800FF 0F 02 12 0000")));
			var captured = Assert.IsType<DlmsTypeObjectDefinitionList>(profile.GetAttributeValue(DlmsProfileGeneric.CAPTURE_OBJECTS_ATTR_ID));
			Assert.Equal(2, captured.Count);
			DlmsObject association = DlmsObject.Create(15);
			association.SetAttributeValue(DlmsAssociationLN.OBJECT_LIST_ATTR_ID, Decode(Hex(
				"01 01 02 04 12 0008 11 00 09 06 0000010000FF 02 02 01 01 02 03 0F 02 16 03 00 01 01 02 02 0F 01 16 01")));
			var list = Assert.IsType<DlmsTypeObjectListLN>(association.GetAttributeValue(DlmsAssociationLN.OBJECT_LIST_ATTR_ID));
			Assert.IsType<DlmsTypeObjectListElementLN>(list[0]);
		}

		[Theory]
		[InlineData(100, "0964")]
		[InlineData(200, "0981C8")]
		[InlineData(300, "0982012C")]
		public void LongLengthsUseTheBerLongForm(int length, string head)
		{
			// The length byte stays short form up to 127. 200 needs 81 C8 (one length byte
			// follows), and 300 needs 82 01 2C (two length bytes).
			ByteBuffer raw = DlmsFrame.CreateRawDataWithTag(new DlmsTypeOctetString(new ByteBuffer(new byte[length])));
			Assert.StartsWith(head, raw.AsHexStringLSB);
			Assert.Equal(length, ((DlmsTypeOctetString)Decode(raw)).ValueAsRawData.Count);

			var array = new DlmsTypeArray(Enumerable.Range(0, length).Select(i => (DlmsType)new DlmsTypeUnsigned((byte)i)).ToArray());
			ByteBuffer rawArray = DlmsFrame.CreateRawDataWithTag(array);
			// An array encodes its element count with the same length form, so only the tag
			// differs from the octet-string head.
			Assert.StartsWith("01" + head.Substring(2), rawArray.AsHexStringLSB);
			Assert.Equal(length, ((DlmsTypeArray)Decode(rawArray)).Count);
		}

		[Theory]
		[InlineData("0F FB", -5.0)]
		[InlineData("10 FED4", -300.0)]
		[InlineData("05 FFFE1DC0", -123456.0)]
		[InlineData("14 FFFFFFFED5FA0E00", -5000000000.0)]
		public void NegativeIntegersKeepTheirSign(string hex, double expected)
		{
			// Each case is a signed tag with a two's-complement body, for example integer FB = -5
			// and long FED4 = -300.
			DlmsType value = Decode(Hex(hex));
			Assert.Equal(expected, value.ValueAsDouble);
			// Encoding must give back exactly the same width and bytes, so the sign survives both
			// ways.
			Assert.Equal(hex.Replace(" ", ""), DlmsFrame.CreateRawDataWithTag(value).AsHexStringLSB);
		}

		[Fact]
		public void DateTimeKeepsDeviationStatusAndNotSpecifiedFields()
		{
			DlmsObject clock = DlmsObject.Create(8);
			// Year 07E8 = 2024, month 3, day 15, weekday 5, 10:20:30.00, deviation FFC4 = -60
			// minutes, clock status 0x80.
			clock.SetAttributeValue(2, Decode(Hex("09 0C 07E8 03 0F 05 0A 14 1E 00 FFC4 80")));
			var time = Assert.IsType<DlmsTypeDateTime>(clock.GetAttributeValue(2));
			Assert.Equal(new DateTime(2024, 3, 15, 10, 20, 30), time.ValueAsDateTime);
			Assert.Equal(-60, time.Deviation);
			Assert.Equal(0x80, time.ClockStatus);
			// The invariant string keeps the weekday after the date, the deviation as -01:00, and
			// the status as decimal 128.
			Assert.Equal("2024-03-15-5#10:20:30.00#-01:00#128", time.ValueAsInvariantString);

			// FF bytes and deviation 8000 mark fields as not specified. The first value leaves
			// every field unspecified, and the second mixes given and unspecified fields.
			foreach (string raw in new[] { "FFFF FF FF FF FF FF FF FF 8000 FF", "07E8 FF 0F FF 0A FF 1E FF 003C 00" })
			{
				var wild = new DlmsTypeDateTime(Hex(raw));
				Assert.False(wild.ValueIsDateTime);
				Assert.Contains("[Not specified]", wild.ValueAsString);
				// Parsing the invariant string must rebuild the original bytes, so the unspecified
				// fields survive the text form.
				var parsed = new DlmsTypeDateTime { ValueAsInvariantString = wild.ValueAsInvariantString };
				Assert.Equal(raw.Replace(" ", ""), parsed.ValueAsRawData.AsHexStringLSB);
			}
			// The unspecified deviation 0x8000 is read as a signed 16-bit value, -32768.
			Assert.Equal(-32768, new DlmsTypeDateTime(Hex("FFFFFFFFFFFFFFFFFF8000FF")).Deviation);

			// DLMS counts Sunday as 7, in a date as in a date-time.
			Assert.Equal(Hex("07E80311 07"), new DlmsTypeDate(new DateTime(2024, 3, 17)).ValueAsRawData);
			Assert.Contains("[Sunday]", new DlmsTypeDateTime(Hex("07E8 03 11 07 FF 00 00 00 8000 FF")).ValueAsString);
		}

		[Fact]
		public void CompactArrayOfStructuresDecodesOneRowPerStructureAndSetsAProfileBuffer()
		{
			// Descriptor structure {double-long-unsigned, long}, 12 content bytes: rows (100, -2), (200, 300).
			var compact = Assert.IsType<DlmsTypeCompactArray>(Decode(Hex("13 02 02 06 10 0C 00000064 FFFE 000000C8 012C")));
			Assert.All(compact.ValueAsArray, row => Assert.Equal(new[] { typeof(DlmsTypeDoubleLongUnsigned), typeof(DlmsTypeLong) },
				Assert.IsType<DlmsTypeStructure>(row).ValueAsArray.Select(v => v.GetType())));
			DlmsObject profile = DlmsObject.Create(DlmsProfileGeneric.CLASS_ID);
			profile.SetAttributeValue(2, compact);
			// The profile buffer takes the compact array's rows, and each row prints its two
			// values separated by a comma.
			Assert.Equal(new[] { "100, -2", "200, 300" }, ((DlmsProfileGeneric) profile).Buffer.ValueAsArray.Select(row => row.ValueAsString));
		}

		[Fact]
		public void DecodedItemsBecomeTheirTypedEntries()
		{
			// Allowed callers arrive as {octet-string, enum}; the enum becomes the call type.
			DlmsObject autoAnswer = DlmsObject.Create(28);
			// One caller: a structure of a three-byte octet string and enum 1.
			autoAnswer.SetAttributeValue(DlmsAutoAnswer.LIST_OF_ALLOWED_CALLERS_ATTR_ID, Decode(Hex("01 01 02 02 09 03 313233 16 01")));
			var callers = (DlmsTypeAllowedCallerArray)autoAnswer.GetAttributeValue(DlmsAutoAnswer.LIST_OF_ALLOWED_CALLERS_ATTR_ID);
			Assert.Equal(DlmsTypeAllowedCallerCallType.CallType.WakeUpRequest, (DlmsTypeAllowedCallerCallType.CallType)callers[0].CallType.Value);

			// IPCP options are reached by index as options.
			DlmsObject ppp = DlmsObject.Create(44);
			// One IPCP option, a structure of two unsigned values and a double-long-unsigned.
			// Index 2 reaches the third element.
			ppp.SetAttributeValue(DlmsPppSetup.IpcpOptionsAttribute, Decode(Hex("01 01 02 03 11 03 11 09 06 C0A80001")));
			DlmsTypeIpcpOption option = ((DlmsTypeIpcpOptionsArray)ppp.GetAttributeValue(DlmsPppSetup.IpcpOptionsAttribute))[0];
			Assert.Equal(0xC0A80001u, ((DlmsTypeDoubleLongUnsigned)option[2]).Value);

			// An execution time set as time and date reads back as time and date.
			var execution = new DlmsTypeExecutionTimeDate { Time = new DlmsTypeTime(10, 0, 0, 0), Date = new DlmsTypeDate(2024, 1, 1, 1) };
			Assert.Equal(10, execution.Time.Hour);
			Assert.Equal(2024, execution.Date.Year);
			// Structure of 2: the time as a 4-byte octet string (0A000000) and the date as a
			// 5-byte one (07E8 01 01 01).
			Assert.Equal("020209040A000000090507E8010101", DlmsFrame.CreateRawDataWithTag(execution).AsHexStringLSB);
		}
	}
}
