// Stand-in for the devices the library talks to: starts each device named on the command line on a
// loopback port and runs until it is stopped (Ctrl+C).
//   dotnet run --project stubs/MeterStandIn -- --flag 4059
//   dotnet run --project stubs/MeterStandIn -- --dlms-wrapper 4061 --dlms-hdlc 4062
//   dotnet run --project stubs/MeterStandIn -- --plc-mgm 4063 --plc-data 4064 --plc-nodes 0A0B0C000001:261:SMV00001,0A0B0C000002
namespace MeterStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			DlmsMeter dlmsMeter = new DlmsMeter();
			int plcMgm = 0, plcData = 0, plcBeaconMs = 1000;
			string plcNodes = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
					case "--flag":
						new FlagMeter(int.Parse(value));
						break;
					case "--dlms-wrapper":
						new DlmsWrapperPort(dlmsMeter, int.Parse(value));
						break;
					case "--dlms-hdlc":
						new DlmsHdlcPort(dlmsMeter, int.Parse(value));
						break;
					case "--plc-mgm":
						plcMgm = int.Parse(value);
						break;
					case "--plc-data":
						plcData = int.Parse(value);
						break;
					case "--plc-nodes":
						plcNodes = value;
						break;
					case "--plc-beacon-ms":
						plcBeaconMs = int.Parse(value);
						break;
					default:
						Console.Error.WriteLine("unknown option " + args[i]);
						return;
				}
			}
			if (plcNodes != null)
				new PrimeBaseNode(plcNodes, plcMgm, plcData, plcBeaconMs);
			Console.WriteLine("stand-in running; Ctrl+C stops it");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
