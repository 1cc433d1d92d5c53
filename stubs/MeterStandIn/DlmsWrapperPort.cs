// Stand-in for a device: the DLMS/COSEM TCP wrapper port of the meter stand-in; one session per connection.
// WPDU: 00 01 | source wPort (2) | destination wPort (2) | length (2) | APDU; the reply swaps the ports.
// Destination wPort 127 is broadcast: handled, never answered.
using System.Net.Sockets;

namespace MeterStandIn
{
	public sealed class DlmsWrapperPort : LoopbackServer
	{
		private readonly DlmsMeter meter;

		public DlmsWrapperPort(DlmsMeter meter, int port) : base(port)
		{
			this.meter = meter;
			Start();
		}

		protected override void Serve(NetworkStream stream, CancellationToken stopToken)
		{
			DlmsMeterSession session = new DlmsMeterSession(meter);
			byte[] head = new byte[8];
			while (ReadFull(stream, head, stopToken))
			{
				byte[] apdu = new byte[(head[6] << 8) | head[7]];
				if (!ReadFull(stream, apdu, stopToken))
					return;
				if (head[0] != 0 || head[1] != 1)
					continue;
				byte[] reply = session.HandleApdu(apdu);
				if (reply == null || ((head[4] << 8) | head[5]) == 127)
					continue;
				byte[] wpdu = new byte[] { 0, 1, head[4], head[5], head[2], head[3], (byte) (reply.Length >> 8), (byte) reply.Length }.Concat(reply).ToArray();
				stream.Write(wpdu, 0, wpdu.Length);
			}
		}

		private static bool ReadFull(NetworkStream stream, byte[] buffer, CancellationToken stopToken)
		{
			for (int done = 0, n; done < buffer.Length; done += n)
				if ((n = stream.ReadAsync(buffer.AsMemory(done), stopToken).AsTask().GetAwaiter().GetResult()) == 0)
					return false;
			return true;
		}
	}
}
