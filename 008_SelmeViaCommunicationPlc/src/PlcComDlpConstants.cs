namespace SelmeVia.Communication.Plc;

/// <summary>
/// No member has value 1. The default value of this enum is REQ_IDLE, since it equals 0.
/// </summary>
public enum RequestStatus
{
  REQ_IDLE = 0,
  REQ_TRUE = 2,
  REQ_DONE = 3,
  REQ_ERR = 4
}

public struct PibRequest
{ // PLC_ACTIONS
  public byte locked;
  public ushort g_adr;
  public byte protocol;
  public byte action;
  public ushort atribute;
}

/// <summary>
/// Counts are bytes, so they wrap above 255. The result arrays in Results stay null until they are
/// assigned.
/// </summary>
public struct Mgm_Requests
{
  public byte ShowActiveNodesCount;
  public byte ExportTableCount;
  public PibRequest MgmReq;
  public RequestStatus TableRequest;
  public bool TopoRequest;
  public bool FupUcRequest;
  public FupInfo FupUcRequestData;
  public bool FupUcCancelRequest;
  public bool FupUcStatusRequest;
  public MgmRequestsResult Results;
}

public enum QueStatus
{
  // The element in the queue is ready for a process to insert its next value
  ST_READY = 0,
  // The element has been inserted once, but the PHY thread has not read it yet
  // The element is not being modified in this state.
  ST_INSERTED = 1,
  // PHY thread is reading or waiting for a response to the serial value.
  // The element is not expected to be modified in this state
  ST_OCCUPIED = 2,
  /// <summary>
  /// No per-state comment is given for this state. Its name is the only guide to when it applies.
  /// </summary>
  ST_LOCKED = 3
}

public struct MgmRequestsResult
{
  /// <summary>
  /// Array fields default to null. Check before indexing.
  /// </summary>
  public MeterParams[] TableReqArray;
  public PrimeMac[] TopoReqArray;
  public bool FupUc;
  public bool FupUcCancel;
  public FupStatus FupUcStatus;
}
