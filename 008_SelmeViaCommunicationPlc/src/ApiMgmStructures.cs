/*
 * Bundles the data-link settings (topology check and export periods, file path) with the PLC
 * settings into one configuration value.
 */
using System;
using System.Net.Sockets;

namespace SelmeVia.Communication.Plc
{
	public struct DlpConfiguration
	{
		public byte TopologyCheckPeriod;	//in minutes
		public byte TopologyExportPeriod;
		public String ConfigFilePath;
	}

	public struct Configuration
	{
		public DlpConfiguration Dlp;
		public PlcConfiguration Plc;
	}
}
