// Stand-in for a device: A-XDR data (DLMS/COSEM "Data") as the DLMS meter stand-in reads and writes
// it: a tag, then the value (fixed size by tag, length-prefixed strings, counted arrays/structures).
namespace MeterStandIn
{
	public sealed class Ax
	{
		public byte Tag;
		public byte[] Raw = Array.Empty<byte>();	// simple types: the value bytes (no tag, no length)
		public List<Ax> Items;						// array (1) / structure (2)
		public int Bits;							// bit-string (4): number of bits

		public Ax(byte tag, byte[] raw) { Tag = tag; Raw = raw; }
		public Ax(byte tag, IEnumerable<Ax> items) { Tag = tag; Items = items.ToList(); }

		public static Ax Null => new Ax(0, Array.Empty<byte>());
		public static Ax Bool(bool v) => new Ax(3, new[] { (byte) (v ? 1 : 0) });
		public static Ax I8(int v) => new Ax(0x0F, new[] { (byte) v });
		public static Ax U8(int v) => new Ax(0x11, new[] { (byte) v });
		public static Ax Enum(int v) => new Ax(0x16, new[] { (byte) v });
		public static Ax I16(int v) => new Ax(0x10, Be(v, 2));
		public static Ax U16(int v) => new Ax(0x12, Be(v, 2));
		public static Ax U32(long v) => new Ax(0x06, Be(v, 4));
		public static Ax Oct(byte[] v) => new Ax(0x09, v);
		public static Ax Arr(IEnumerable<Ax> items) => new Ax(1, items);
		public static Ax Struct(params Ax[] items) => new Ax(2, items);
		public static Ax BitString(bool[] bits)
		{
			byte[] raw = new byte[(bits.Length + 7) / 8];
			for (int i = 0; i < bits.Length; i++)
				if (bits[i])
					raw[i / 8] |= (byte) (0x80 >> (i % 8));
			return new Ax(4, raw) { Bits = bits.Length };
		}

		public static byte[] Be(long v, int n)
		{
			byte[] b = new byte[n];
			for (int i = n - 1; i >= 0; i--, v >>= 8)
				b[i] = (byte) v;
			return b;
		}

		/// <summary>The value of an integer type (signed types sign-extended).</summary>
		public long Num
		{
			get
			{
				long v = 0;
				foreach (byte b in Raw)
					v = (v << 8) | b;
				bool signed = Tag == 0x0F || Tag == 0x10 || Tag == 0x05 || Tag == 0x14;
				if (signed && Raw.Length < 8 && Raw.Length > 0 && (Raw[0] & 0x80) != 0)
					v -= 1L << (8 * Raw.Length);
				return v;
			}
		}

		public Ax this[int i] => Items[i];

		static int FixedSize(byte tag)
		{
			switch (tag)
			{
				case 0x00: case 0xFF: return 0;
				case 0x03: case 0x0D: case 0x0F: case 0x11: case 0x16: return 1;
				case 0x10: case 0x12: return 2;
				case 0x05: case 0x06: case 0x07: case 0x17: case 0x1B: return 4;
				case 0x1A: return 5;
				case 0x14: case 0x15: case 0x18: return 8;
				case 0x19: return 12;
				default: return -1;
			}
		}

		public static int ReadLength(byte[] b, ref int i)
		{
			int n = b[i++];
			if (n < 0x80)
				return n;
			int v = 0;
			for (int k = 0; k < (n & 0x7F); k++)
				v = (v << 8) | b[i++];
			return v;
		}

		/// <summary>
		/// Writes at most two length bytes, so a count above 0xFFFF is not written in full, whereas
		/// A-XDR lengths may take more length bytes.
		/// </summary>
		public static void WriteLength(List<byte> o, int n)
		{
			if (n < 0x80)
				o.Add((byte) n);
			else if (n < 0x100)
				o.AddRange(new byte[] { 0x81, (byte) n });
			else
				o.AddRange(new byte[] { 0x82, (byte) (n >> 8), (byte) n });
		}

		/// <summary>Reads one tagged Data element at b[i]; throws when the bytes are not valid A-XDR.</summary>
		public static Ax Parse(byte[] b, ref int i)
		{
			byte tag = b[i++];
			if (tag == 1 || tag == 2)
			{
				int n = ReadLength(b, ref i);
				List<Ax> items = new List<Ax>();
				for (int k = 0; k < n; k++)
					items.Add(Parse(b, ref i));
				return new Ax(tag, items);
			}
			int size = FixedSize(tag), bits = 0;
			if (size < 0)
			{
				// Besides the tags in FixedSize, only octet, visible and UTF-8 strings and
				// bit-strings are read. Any other Data tag, such as compact-array (0x13), throws
				// here, although DLMS defines it.
				if (tag == 0x09 || tag == 0x0A || tag == 0x0C)
					size = ReadLength(b, ref i);
				else if (tag == 0x04)
					size = ((bits = ReadLength(b, ref i)) + 7) / 8;
				else
					throw new FormatException("A-XDR tag " + tag + " not supported");
			}
			if (i + size > b.Length)
				throw new FormatException("A-XDR data too short");
			Ax a = new Ax(tag, b.Skip(i).Take(size).ToArray()) { Bits = bits };
			i += size;
			return a;
		}

		public static Ax Parse(byte[] b)
		{
			int i = 0;
			Ax a = Parse(b, ref i);
			if (i != b.Length)
				throw new FormatException("bytes after A-XDR data");
			return a;
		}

		public void Encode(List<byte> o)
		{
			o.Add(Tag);
			if (Items != null)
			{
				WriteLength(o, Items.Count);
				foreach (Ax a in Items)
					a.Encode(o);
				return;
			}
			if (Tag == 0x09 || Tag == 0x0A || Tag == 0x0C)
				WriteLength(o, Raw.Length);
			else if (Tag == 0x04)
				WriteLength(o, Bits);
			o.AddRange(Raw);
		}

		public byte[] Encode()
		{
			List<byte> o = new List<byte>();
			Encode(o);
			return o.ToArray();
		}

		public bool SameBytes(Ax other) => other != null && Encode().AsSpan().SequenceEqual(other.Encode());
	}
}
