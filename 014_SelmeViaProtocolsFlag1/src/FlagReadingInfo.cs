/*
 * Formats a readout as text lines given to a caller-supplied delegate: a header with labelled
 * identification fields, then one numbered line per counter. Labels come from resources and are
 * padded to a fixed column so values line up.
 */
using System.Collections;
using System.Text;
using SelmeVia;

namespace SelmeVia.Protocols.Flag1
{
	public delegate void DisplayLineProc(string line);

	/// <summary>
	/// Static class that displays FlagReading information.
	/// </summary>
	public static class FlagReadingInfo
	{
		/// <summary>
		/// Each label plus ": " is padded with spaces to 20 characters before its value is
		/// appended.
		/// </summary>
		const int colWidth = 20;

		public static void DisplayInfo(string meterType, FlagIdentification identification, ArrayList counters, DisplayLineProc displayLine)
		{
			DisplayHeaderInfo(meterType, identification, displayLine);

			// Every item in counters must be a CounterResult, and numbering starts at 1.
			for (int i = 0; i < counters.Count; i++)
				DisplayCounter(i + 1, (CounterResult)counters[i], displayLine);
		}

		public static void DisplayHeaderInfo(string meterType, FlagIdentification identification, DisplayLineProc displayLine)
		{
			// A null identification prints no header, but DisplayInfo still prints the counters.
			if (identification == null) return;
			string line = rsManufacturer + ": ";
			line = line.PadRight(colWidth);
			line += identification.Manufacturer;
			displayLine(line);

			line = rsMeterType + ": ";
			line = line.PadRight(colWidth);
			line += identification.MeterType;
			if (meterType != null)
				line = line + " (" + meterType + ")";
			displayLine(line);

			line = rsFlagMode + ": ";
			line = line.PadRight(colWidth);
			line += identification.FlagMode.ToString();
			displayLine(line);

			line = rsOperBaudRate + ": ";
			line = line.PadRight(colWidth);
			line += identification.OperBaudRate.ToString();
			displayLine(line);
		}

		public static void DisplayCounter(int counterIndex, CounterResult counter, DisplayLineProc displayLine)
		{
			string line = counterIndex.ToString();
			// Pads the index to three digits, so counter 7 begins "007: ".
			line = line.PadLeft(3, '0') + ": ";
			line = line + counter.Register + " = ";
			line += counter.Value;
			// The unit is added in brackets only when it is non-empty.
			if (!string.IsNullOrEmpty(counter.Unit))
				line = line + " [" + counter.Unit + "]";
			displayLine(line);
		}

		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(FlagReadingInfo));
		private static string rsManufacturer { get { return rm.GetString("Manufacturer"); } }
		private static string rsMeterType { get { return rm.GetString("MeterType"); } }
		private static string rsFlagMode { get { return rm.GetString("FlagMode"); } }
		private static string rsOperBaudRate { get { return rm.GetString("OperBaudRate"); } }
	}
}
