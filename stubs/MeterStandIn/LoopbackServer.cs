// Stand-in plumbing (not a device): a loopback TCP server that hands each accepted connection to the
// device stand-in that derives from it.
using System.Net;
using System.Net.Sockets;

namespace MeterStandIn
{
	public abstract class LoopbackServer : IDisposable
	{
		private readonly TcpListener listener;
		private readonly CancellationTokenSource stop = new CancellationTokenSource();

		/// <summary>The bound port (useful when 0 was asked for).</summary>
		public int Port { get; }

		/// <summary>Binds 127.0.0.1:port (0 = any free port); the derived class calls Start() when ready.</summary>
		protected LoopbackServer(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint) listener.LocalEndpoint).Port;
		}

		protected void Start()
		{
			// Dedicated threads for accepting and for each connection: Serve blocks on reads, and
			// pool threads come late while many tests wait at once.
			new Thread(() =>
			{
				while (!stop.IsCancellationRequested)
				{
					TcpClient client;
					try
					{
						client = listener.AcceptTcpClient();
					}
					catch
					{
						return;
					}
					new Thread(() =>
					{
						using (client)
						{
							try
							{
								Serve(client.GetStream(), stop.Token);
							}
							catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is OperationCanceledException)
							{
							}
						}
					}) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>Talks to one connected client until it leaves.</summary>
		protected abstract void Serve(NetworkStream stream, CancellationToken stopToken);

		public void Dispose()
		{
			stop.Cancel();
			listener.Stop();
		}
	}
}
