/*
 * Runs TcpCommunicator against a loopback peer on a thread-pool task. The tests cover a request
 * and reply ended by a string or by a length, a peer that never answers, and a connect to a port
 * nobody listens on.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Tcp;
using Xunit;
using static SelmeVia.Tests.TestHelpers;

namespace SelmeVia.Tests
{
	public class TcpCommunicatorTests
	{
		/// <summary>A loopback peer that answers each line with the line in upper case, or stays silent.</summary>
		private static int StartPeer(bool answer)
		{
			// Port 0 lets the OS pick a port, read back after Start and returned to the caller.
			var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			server.Start();
			Task.Run(async () =>
			{
				using var client = await server.AcceptTcpClientAsync();
				var stream = client.GetStream();
				var buffer = new byte[256];
				var line = new StringBuilder();
				int n;
				while ((n = await stream.ReadAsync(buffer)) > 0)
				{
					line.Append(Encoding.ASCII.GetString(buffer, 0, n));
					// Input is collected until it ends in CRLF and then echoed in upper case, so
					// one request split over several reads still gets one answer.
					if (answer && line.ToString().EndsWith("\r\n"))
					{
						await stream.WriteAsync(Encoding.ASCII.GetBytes(line.ToString().ToUpperInvariant()));
						line.Clear();
					}
				}
				server.Stop();
			});
			return ((IPEndPoint) server.LocalEndpoint).Port;
		}

		/// <summary>
		/// The default of 1000 keeps the silent-peer test short.
		/// </summary>
		private static TcpCommunicator Connect(int port, int timeout = 1000)
		{
			var com = LoopbackTcp(port, timeout);
			com.Connect(CancellationToken.None);
			return com;
		}

		[Fact]
		public void ExchangesBytesAndDisconnects()
		{
			// The peer runs on the thread pool, which other tests' threads may keep busy for a while.
			using var com = Connect(StartPeer(true), 10000);
			Assert.True(com.Connected);

			var data = new ByteBuffer("hello meter\r\n");
			// WaitForStr sends the buffer and then replaces its contents with the reply, up to and
			// including "\r\n".
			com.WaitForStr(data, "\r\n", CancellationToken.None);
			Assert.Equal("HELLO METER\r\n", data.ToString());

			data = new ByteBuffer("abc\r\n");
			// Here the wait ends after 5 bytes, which is exactly "ABC\r\n".
			com.WaitForLength(data, 5, CancellationToken.None);
			Assert.Equal("ABC\r\n", data.ToString());

			com.Disconnect();
			Assert.False(com.Connected);
		}

		[Fact]
		public void SilentPeerEndsInTimeoutError()
		{
			using var com = Connect(StartPeer(false));
			var data = new ByteBuffer("anyone there?\r\n");
			var e = Assert.Throws<ComException>(() => com.WaitForStr(data, "\r\n", CancellationToken.None));
			// Nothing came back within the timeout, so the kind is TimeoutWithoutData, and
			// TimeoutExpired stays set after the throw.
			Assert.Equal(ComException.ComExceptionKind.TimeoutWithoutData, e.Kind);
			Assert.True(com.TimeoutExpired);
			com.Disconnect();
		}

		[Fact]
		public void ConnectingToAClosedPortFails()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			// Once the probe stops, nothing listens on the port, so the connect is refused.
			probe.Stop();
			Assert.Throws<ComException>(() => Connect(port));
		}
	}
}
