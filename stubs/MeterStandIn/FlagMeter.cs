// Stand-in for a device: an IEC 62056-21 ("Flag") meter on a loopback TCP port. It answers the
// sign-on with its identification, gives the readout of its register table in mode A, B or C (as
// the baud rate character of the identification says), runs the programming mode (P1/P2 password,
// R1 read, W1 write, B0 break) and switches to HDLC (mode E) when its identification offers it.
// No reference to the library: it speaks the wire format on its own.
using System.Net.Sockets;
using System.Text;

namespace MeterStandIn
{
	public sealed class FlagMeter : LoopbackServer
	{
		private const byte SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15;

		/// <summary>The identification after '/': maker (3 chars), baud rate character (digit: mode C,
		/// 'A'-'I': mode B, other: mode A), "\2" when mode E (HDLC) is offered, then the meter type.</summary>
		public string Identification = "SVM5\\2FLAG100";

		/// <summary>The device address; a sign-on naming another address gets no answer.</summary>
		public string Address = "12345678";

		/// <summary>The P1 password; P2 expects the seed XOR the password, as 8 hex digits.</summary>
		public string Password = "12345678";

		/// <summary>Register table: address -> value, with "*unit" where the register has a unit.</summary>
		public readonly Dictionary<string, string> Registers = new Dictionary<string, string>
		{
			{ "F.F", "00000000" },
			{ "1.8.0", "001234.5*kWh" },
			{ "2.8.0", "000042.0*kWh" }
		};

		public FlagMeter(int port) : base(port)
		{
			Start();
		}

		protected override void Serve(NetworkStream stream, CancellationToken stopToken)
		{
			using (stopToken.Register(stream.Close))
			{
				bool signedOn = false;
				while (true)
				{
					string line = ReadLine(stream);
					int start = line.IndexOf("/?");
					if (start >= 0 && line.EndsWith("!\r\n"))
					{
						string address = line.Substring(start + 2, line.Length - start - 5);
						signedOn = address == "" || address == Address;
						if (!signedOn)
							continue;
						char mode = Identification[3];
						bool modeC = mode >= '0' && mode <= '9', modeB = mode >= 'A' && mode <= 'I';
						// Mode A: the readout follows the identification at once, at the same baud rate (one write).
						Write(stream, Encoding.ASCII.GetBytes("/" + Identification + "\r\n").Concat(modeC || modeB ? new byte[0] : Readout()).ToArray());
						if (modeC)
							continue;
						// Mode B: the readout follows on its own after the meter's switching time.
						if (modeB)
						{
							Thread.Sleep(500);
							Write(stream, Readout());
						}
						signedOn = false;
					}
					else if (signedOn && line.Length == 6 && line[0] == ACK)
					{
						// Option select: ACK, protocol ('0' normal, '2' HDLC), baud rate character, mode ('0' readout, '1' programming, '2' binary).
						signedOn = false;
						string option = line.Substring(1, 3);
						if (option[0] == '0' && option[2] == '0')
							Write(stream, Readout());
						else if (option[0] == '0' && option[2] == '1')
							Program(stream);
						else if (option[0] == '2' && option[2] == '2' && Identification.Contains("\\2"))
						{
							// Mode E: the meter now speaks HDLC, which this stand-in does not; it stays silent.
							stream.CopyTo(Stream.Null);
							return;
						}
					}
				}
			}
		}

		/// <summary>Programming mode: sends the seed, then serves command frames until B0.</summary>
		private void Program(NetworkStream stream)
		{
			string seed = Random.Shared.Next().ToString("X8");
			Write(stream, Block("\x01P0\x02(" + seed + ")"));
			bool loggedIn = false;
			while (true)
			{
				string frame = ReadFrame(stream);
				byte bcc = 0;
				for (int i = 1; i < frame.Length - 1; i++)
					bcc ^= (byte) frame[i];
				if (frame[0] != SOH || frame.Length < 5 || bcc != frame[frame.Length - 1] || frame[frame.Length - 2] != ETX)
				{
					Write(stream, new[] { NAK });
					continue;
				}
				string command = frame.Substring(1, 2);
				int stx = frame.IndexOf((char) STX);
				string data = stx < 0 ? "" : frame.Substring(stx + 1, frame.Length - stx - 3);
				int open = data.IndexOf('(');
				string register = open < 0 ? data : data.Substring(0, open);
				string value = open < 0 ? "" : data.Substring(open + 1).TrimEnd(')');
				bool ok = false;
				switch (command)
				{
					case "B0":
						return;
					case "P1":
						ok = loggedIn = value == Password;
						break;
					case "P2":
						ok = loggedIn = value == (Convert.ToUInt32(seed, 16) ^ Convert.ToUInt32(Password, 16)).ToString("X8");
						break;
					case "R1":
						if (loggedIn && open >= 0)
						{
							Write(stream, Block("\x02" + register + "(" + (Registers.TryGetValue(register, out string stored) ? stored : "ERROR") + ")"));
							continue;
						}
						break;
					case "W1":
						if (loggedIn && Registers.TryGetValue(register, out string old))
						{
							// The register keeps its unit; only the value is written.
							int unit = old.IndexOf('*');
							Registers[register] = value.Split('*')[0] + (unit < 0 ? "" : old.Substring(unit));
							ok = true;
						}
						break;
				}
				Write(stream, new[] { ok ? ACK : NAK });
			}
		}

		/// <summary>The readout: one "address(value*unit)" line per register, then "!", as an STX block.</summary>
		private byte[] Readout()
		{
			return Block("\x02" + string.Concat(Registers.Select(r => r.Key + "(" + r.Value + ")\r\n")) + "!\r\n");
		}

		/// <summary>The text followed by ETX and the BCC, the XOR of every byte after the first (SOH or STX) up to ETX.</summary>
		private static byte[] Block(string text)
		{
			byte[] block = Encoding.ASCII.GetBytes(text + (char) ETX + "\0");
			for (int i = 1; i < block.Length - 1; i++)
				block[block.Length - 1] ^= block[i];
			return block;
		}

		/// <summary>Reads up to and including LF; NUL bytes (a wake-up sequence) are dropped.</summary>
		private static string ReadLine(NetworkStream stream)
		{
			StringBuilder line = new StringBuilder();
			char c;
			do
			{
				c = ReadChar(stream);
				if (c != '\0')
					line.Append(c);
			}
			while (c != '\n');
			return line.ToString();
		}

		/// <summary>Reads a frame up to ETX or EOT and the BCC after it.</summary>
		private static string ReadFrame(NetworkStream stream)
		{
			StringBuilder frame = new StringBuilder();
			char c;
			do
				frame.Append(c = ReadChar(stream));
			while (c != ETX && c != EOT);
			return frame.Append(ReadChar(stream)).ToString();
		}

		private static char ReadChar(NetworkStream stream)
		{
			int b = stream.ReadByte();
			if (b < 0)
				throw new EndOfStreamException();
			return (char) b;
		}

		private static void Write(NetworkStream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
