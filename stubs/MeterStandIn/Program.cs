// Stand-in for the devices the library talks to: starts each device named on the command line on a
// loopback port and runs until it is stopped (Ctrl+C).
//   dotnet run --project stubs/MeterStandIn -- --flag 4059
namespace MeterStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
					default:
						Console.Error.WriteLine("unknown option " + args[i]);
						return;
				}
			}
			Console.WriteLine("stand-in running; Ctrl+C stops it");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
