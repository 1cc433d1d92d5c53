/*
 * Checks the ByteBuffer operations the rest of the library uses: removing ranges, splitting,
 * searching, and the hex-string round trip.
 */
using SelmeVia;
using Xunit;

namespace SelmeVia.Tests
{
	/// <summary>The ByteBuffer rules that the communicators and frames rest on.</summary>
	public class ByteBufferTests
	{
		[Fact]
		public void RemoveRangeWithOneArgumentDropsTheFirstBytes()
		{
			var b = new ByteBuffer(new byte[] { 1, 2, 3, 4, 5 });
			// The one-argument RemoveRange drops the first two bytes, and the two-argument form
			// then removes one byte at index 1.
			b.RemoveRange(2);
			Assert.Equal(new byte[] { 3, 4, 5 }, (byte[]) b);
			b.RemoveRange(1, 1);
			Assert.Equal(new byte[] { 3, 5 }, (byte[]) b);
		}

		[Fact]
		public void SplitKeepsSeparatorsAndTheUnterminatedRest()
		{
			var b = new ByteBuffer("a\r\nbc\r\nd");
			// With true, each piece keeps its "\r\n", and the "d" with no separator after it still
			// comes back as the last piece.
			var pieces = b.Split(new ByteBuffer("\r\n"), true);
			Assert.Equal(new[] { "a\r\n", "bc\r\n", "d" }, pieces.Select(p => p.ToString()));

			// A fixed-size split of 40 bytes into 16s leaves a short 8-byte last piece.
			var fixedPieces = new ByteBuffer(new byte[40]).Split(16);
			Assert.Equal(new[] { 16, 16, 8 }, fixedPieces.Select(p => p.Count));
			Assert.Equal(-1, b.IndexOf(new ByteBuffer("xy")));
			// Searching from index 2 still returns the absolute index 4, where "c" sits in
			// "a\r\nbc\r\nd".
			Assert.Equal(4, b.IndexOf(new ByteBuffer("c\r"), 2));
		}

		[Fact]
		public void HexStringRoundTripsAndRejectsNonHex()
		{
			var b = new ByteBuffer(new byte[] { 0x01, 0x02, 0xAB });
			Assert.Equal("0102AB", b.AsHexStringLSB);
			var c = new ByteBuffer();
			c.AsHexStringLSB = "0102ab";
			Assert.Equal(b, c);
			Assert.Throws<FormatException>(() => c.AsHexStringLSB = "zz");
		}
	}
}
