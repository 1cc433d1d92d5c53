namespace SelmeVia.Communication.Plc;

public struct ProcessedHeader
{
/**
 * Message type:
 * IEC_432_DATAIND
 * IEC_432_ALARM_DATAIND
 * IEC_432_CONN_DATAIND
 * IEC_432_DATAREQ
 * IEC_432_CONN_DATAREQ
 * IEC_425_WRITE
 * IEC_425_GET_GPS_COORDINATES_RQST
 */
  public byte Type;
  /// <summary>
  /// The length is 16-bit, so one header can describe at most 65535 bytes.
  /// </summary>
  public ushort Len;
/**
 * Flags field indicates:
 * Sending the ACK now
 * Non-payload transaction
 */
  public byte flags;
}
