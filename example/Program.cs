// Example caller of SelmeVia: `dotnet run --project example -- <mode> <host> <port>`.
// Each mode is one method; a new mode adds a line to Modes and its method.
// dlms-plc takes `<host> <management port> <data port> <meter serial number>` instead.
using System.Collections;
using SelmeVia;
using SelmeVia.Communication;
using SelmeVia.Communication.Dlms;
using SelmeVia.Communication.Hdlc;
using SelmeVia.Communication.Plc;
using SelmeVia.Communication.Tcp;
using SelmeVia.Protocols.DLMS;
using SelmeVia.Protocols.Flag1;

namespace Example
{
	public static class Program
	{
		private static readonly Dictionary<string, Action<TcpCommunicator>> Modes = new Dictionary<string, Action<TcpCommunicator>>
		{
			{ "flag", FlagReadout },
			{ "dlms-wrapper", com => DlmsRead(new DlmsWrapperCommunicator { InnerCommunicator = com }) },
			{ "dlms-hdlc", com => DlmsRead(new HdlcCommunicator1 { InnerCommunicator = com }) }
		};

		public static int Main(string[] args)
		{
			if (args.Length == 5 && args[0] == "dlms-plc")
				return DlmsPlc(args);
			if (args.Length < 3 || !Modes.ContainsKey(args[0]))
			{
				Console.Error.WriteLine("usage: <" + string.Join("|", Modes.Keys) + "> <host> <port>, dlms-plc <host> <mgm port> <data port> <serial no>");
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

		/// <summary>DLMS (logical names, no security) over a wrapper, HDLC or PLC layer: prints the clock and the active energy register.</summary>
		private static void DlmsRead(SecondLayerCommunicator com, Listener listener = null)
		{
			if (com is DlmsWrapperCommunicator)
				com.ConnectionParams["ServerPort"] = "1";	// 127, the default, is broadcast
			com.Connect(CancellationToken.None);
			DlmsProtocol dlms = new DlmsProtocol { Com = com, ProtocolListener = listener };
			dlms.CreateAssociation(DlmsReferencingType.LOGICAL_NAME, false, CancellationToken.None);
			DlmsClock clock = new DlmsClock(new DlmsTypeOctetString(DlmsTypeOctetString.ParseValueObis("0.0.1.0.0.255")));
			dlms.ReadTime(clock, null, CancellationToken.None);
			DlmsRegister register = new DlmsRegister(new DlmsTypeOctetString(DlmsTypeOctetString.ParseValueObis("1.0.1.8.0.255")));
			dlms.ReadValue(register, null, CancellationToken.None);
			Console.WriteLine("clock " + clock.Time + ", 1.0.1.8.0.255 = " + register.Value);
			dlms.ReleaseApplicationAssociation(CancellationToken.None);
			com.Disconnect();
		}

		/// <summary>PRIME PLC: a PlcListener runs the base node manager and routes the meter's replies back.</summary>
		private static int DlmsPlc(string[] args)
		{
			PlcListener listener = new PlcListener { Name = "Prime" };
			listener.ListenerParams["DriverIp"] = args[1];
			listener.ListenerParams["DriverMgmPort"] = args[2];
			listener.ListenerParams["DriverDatPort"] = args[3];
			listener.Start();
			try
			{
				for (int i = 0; i < 300 && listener.Manager.Get432Address(args[4]) == null; i++)
					Thread.Sleep(100);
				// The manager rejects time-outs of 10 s or less.
				PlcCommunicator plc = new PlcCommunicator { Manager = listener.Manager, StartReceiveTimeout = 15000, NextReceiveTimeout = 15000, Timeout = 20000 };
				plc.Connect(CancellationToken.None);
				PlcWrapperCommunicator com = new PlcWrapperCommunicator { InnerCommunicator = plc };
				com.ConnectionParams["ServerAddress"] = listener.Manager.Get432Address(args[4]).ToString();
				com.ConnectionParams["SerialNo"] = args[4];
				DlmsRead(com, listener);
			}
			finally
			{
				listener.ShutDown();
			}
			return 0;
		}
	}
}
