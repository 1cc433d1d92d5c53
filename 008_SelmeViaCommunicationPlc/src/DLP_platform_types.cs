namespace SelmeVia.Communication.Plc;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
public struct PlcConfiguration
{
  /// <summary>
  /// All string fields are null in a default-constructed struct until they are assigned.
  /// </summary>
  public bool Driverestart;
  public string DriverMac;
  public string DriverIp;
  public string DriverPath;
  public string DriverBin;
  public string DriverDev;
  /// <summary>
  /// Management and data traffic use separate ports.
  /// </summary>
  public ushort MgmPort;
  public ushort DatPort;
}


// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
public struct MainStatuses
{
  public bool bRunning;
  public int child_exit_status;
  public thread_statuses mgm_status;
  public thread_statuses dat_status;
  public thread_statuses main_status;
}
