using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace SelmeVia
{
	/// <summary>
	/// Growable byte buffer used by every communicator and protocol for frames and payloads.
	/// </summary>
	public class ByteBuffer : IEnumerable<byte>
	{
		private readonly List<byte> bytes;

		#region constructors
		public ByteBuffer()
		{
			bytes = new List<byte>();
		}
		public ByteBuffer(ByteBuffer source)
		{
			bytes = new List<byte>(source.bytes);
		}
		public ByteBuffer(byte[] source)
		{
			bytes = new List<byte>(source);
		}
		public ByteBuffer(byte value)
		{
			bytes = new List<byte> { value };
		}
		/// <summary>
		/// One byte per character (the low byte of each char).
		/// </summary>
		public ByteBuffer(string chars)
		{
			bytes = new List<byte>(chars.Length);
			Add(chars);
		}
		#endregion

		#region properties
		public int Count => bytes.Count;
		public byte this[int index]
		{
			get => bytes[index];
			set => bytes[index] = value;
		}
		/// <summary>
		/// Hex text of the bytes in buffer order (e.g. bytes 01 02 give "0102"). The setter replaces
		/// the content and throws FormatException on text that is not hex.
		/// </summary>
		public string AsHexStringLSB
		{
			get => Convert.ToHexString(bytes.ToArray());
			set
			{
				byte[] parsed = Convert.FromHexString(value);
				bytes.Clear();
				bytes.AddRange(parsed);
			}
		}
		#endregion

		#region content changes
		public void Clear() => bytes.Clear();
		public void Insert(int index, byte value) => bytes.Insert(index, value);
		public void Add(byte value) => bytes.Add(value);
		public void Add(int value) => bytes.Add((byte) value);
		public void Add(byte[] values) => bytes.AddRange(values);
		public void Add(ByteBuffer values) => bytes.AddRange(values.bytes);
		public void Add(byte[] values, int offset, int count) => bytes.AddRange(new ArraySegment<byte>(values, offset, count));
		/// <summary>
		/// Appends one byte per character.
		/// </summary>
		public void Add(string chars)
		{
			foreach (char c in chars)
				bytes.Add((byte) c);
		}
		public void RemoveRange(int index, int count) => bytes.RemoveRange(index, count);
		/// <summary>
		/// Removes the first <paramref name="count"/> bytes.
		/// </summary>
		public void RemoveRange(int count) => bytes.RemoveRange(0, count);
		/// <summary>
		/// Reverses the bytes in place.
		/// </summary>
		public void Swap() => bytes.Reverse();
		#endregion

		#region queries
		public ByteBuffer GetRange(int index, int count) => new ByteBuffer(bytes.GetRange(index, count).ToArray());
		public ByteBuffer GetRange(int index) => GetRange(index, bytes.Count - index);
		public int IndexOf(byte value) => bytes.IndexOf(value);
		public int IndexOf(byte value, int start) => bytes.IndexOf(value, start);
		public int IndexOf(char value) => bytes.IndexOf((byte) value);
		public int IndexOf(ByteBuffer sequence) => IndexOf(sequence, 0);
		/// <summary>
		/// Position of the first occurrence of <paramref name="sequence"/> at or after
		/// <paramref name="start"/>, or -1.
		/// </summary>
		public int IndexOf(ByteBuffer sequence, int start)
		{
			for (int i = start; i + sequence.Count <= bytes.Count; i++)
			{
				int j = 0;
				while (j < sequence.Count && bytes[i + j] == sequence.bytes[j])
					j++;
				if (j == sequence.Count)
					return i;
			}
			return -1;
		}
		/// <summary>
		/// Pieces of <paramref name="length"/> bytes, the last one shorter.
		/// </summary>
		public ByteBuffer[] Split(int length)
		{
			var pieces = new List<ByteBuffer>();
			for (int i = 0; i < bytes.Count; i += length)
				pieces.Add(GetRange(i, Math.Min(length, bytes.Count - i)));
			return pieces.ToArray();
		}
		/// <summary>
		/// Pieces ending at each separator; the last piece is the unterminated rest (when any).
		/// With <paramref name="keepSeparator"/> each piece keeps its separator.
		/// </summary>
		public ByteBuffer[] Split(ByteBuffer separator, bool keepSeparator)
		{
			var pieces = new List<ByteBuffer>();
			int start = 0;
			int found;
			while (separator.Count > 0 && (found = IndexOf(separator, start)) >= 0)
			{
				int end = found + separator.Count;
				pieces.Add(GetRange(start, (keepSeparator ? end : found) - start));
				start = end;
			}
			if (start < bytes.Count)
				pieces.Add(GetRange(start));
			return pieces.ToArray();
		}
		#endregion

		#region conversions and operators
		/// <summary>
		/// The bytes as characters, one char per byte.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder(bytes.Count);
			foreach (byte b in bytes)
				sb.Append((char) b);
			return sb.ToString();
		}
		public override bool Equals(object obj)
		{
			return obj is ByteBuffer other && bytes.Count == other.bytes.Count && IndexOf(other) == 0;
		}
		public override int GetHashCode()
		{
			var hash = new HashCode();
			foreach (byte b in bytes)
				hash.Add(b);
			return hash.ToHashCode();
		}
		public IEnumerator<byte> GetEnumerator() => bytes.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => bytes.GetEnumerator();

		public static implicit operator ByteBuffer(byte[] source) => source == null ? null : new ByteBuffer(source);
		public static implicit operator byte[](ByteBuffer source) => source?.bytes.ToArray();
		public static ByteBuffer operator +(ByteBuffer a, ByteBuffer b)
		{
			var result = new ByteBuffer(a);
			result.Add(b);
			return result;
		}
		#endregion
	}
}
