// Example caller of SelmeVia: `dotnet run --project example -- <mode> <host> <port>`.
// Each mode is one method; a new mode adds a line to Modes and its method.
using System.Collections;
using SelmeVia;
using SelmeVia.Communication.Tcp;
using SelmeVia.Protocols.Flag1;

namespace Example
{
	public static class Program
	{
		private static readonly Dictionary<string, Action<TcpCommunicator>> Modes = new Dictionary<string, Action<TcpCommunicator>>
		{
			{ "flag", FlagReadout }
		};

		public static int Main(string[] args)
		{
			if (args.Length < 3 || !Modes.ContainsKey(args[0]))
			{
				Console.Error.WriteLine("usage: <" + string.Join("|", Modes.Keys) + "> <host> <port>");
				return 2;
			}
			using TcpCommunicator com = new TcpCommunicator();
			com.ConnectionParams["Address"] = args[1];
			com.ConnectionParams["Port"] = args[2];
			com.Connect(CancellationToken.None);
			try
			{
				Modes[args[0]](com);
			}
			finally
			{
				com.Disconnect();
			}
			return 0;
		}

		/// <summary>IEC 62056-21 readout: prints the identification and the data sets.</summary>
		private static void FlagReadout(TcpCommunicator com)
		{
			FlagProtocol flag = new FlagProtocol { Com = com, BaudrateChangeSupported = false };
			FlagMode mode = FlagMode.ByMeterReply;
			OperBaudRate baudRate = OperBaudRate.ByMeterReply;
			ArrayList counters = new ArrayList();
			flag.ReadMeter("", 300, ref mode, ref baudRate, out FlagIdentification identification, counters, new ByteBuffer(), CancellationToken.None);
			FlagReadingInfo.DisplayInfo(null, identification, counters, Console.WriteLine);
		}
	}
}
