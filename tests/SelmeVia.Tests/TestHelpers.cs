using SelmeVia;
using SelmeVia.Communication.Tcp;

namespace SelmeVia.Tests
{
	/// <summary>What several test classes build the same way.</summary>
	internal static class TestHelpers
	{
		internal static ByteBuffer Hex(string hex)
		{
			var b = new ByteBuffer();
			b.AsHexStringLSB = hex.Replace(" ", "");
			return b;
		}

		/// <summary>A TcpCommunicator to a loopback port, with no delay after close; not connected yet.</summary>
		internal static TcpCommunicator LoopbackTcp(int port, int timeout)
		{
			var tcp = new TcpCommunicator();
			tcp.ConnectionParams["Address"] = "127.0.0.1";
			tcp.ConnectionParams["Port"] = port.ToString();
			tcp.ConnectionParams["DoneDelay"] = "0";
			tcp.Timeout = timeout;
			return tcp;
		}
	}
}
