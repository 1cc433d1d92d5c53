/*
 * Gathers the fixed numbers the PLC link code shares: service access point codes, framing offsets
 * and lengths, buffer sizes, sleep and timer periods, unit conversion factors, bounds on string
 * lengths, and defaults that mark a node field as unset. Everything is a compile-time constant on
 * a struct with no instance members, so values are read as DlpConstants.NAME.
 */
namespace SelmeVia.Communication.Plc;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
public struct DlpConstants
{
  public const byte SAP_PUB = 0x10;
  public const byte SAP_READ = 0x02;
  public const byte SAP_MGM = 0x01;
  public const byte SAP_FUP = 0x03;
  public const byte DATA_REQ_432_OFFSET = 0x06;
  public const byte DATA_REQ_OVERHEAD_432_LEN = 0x09;
  public const byte DATA_IND_432OFFSET = 0x08;
  public const byte MSG_HDR_SIZE = 0x04;
  public const ushort EVENT_ID_MAX = 276;
  /// <summary>
  /// RX_BUFFER_MAX is 0xFFFF, the largest ushort value, while the TX and data buffers are both
  /// capped at 0x400, which is 1024.
  /// </summary>
  public const ushort RX_BUFFER_MAX = 0xFFFF;
  public const ushort TX_BUFFER_MAX = 0x400;
  public const ushort DAT_BUFFER_MAX = 0x400;
  /// <summary>
  /// 0x2710 is 10000 milliseconds, which MS_TO_SEC turns into 10 seconds.
  /// </summary>
  public const ushort DEF_TIMEOUT_MS = 0x2710;
  public const byte DEF_MGM_INIT_SLEEP = 0x01;
  public const byte DEF_DAT_INIT_SLEEP = 0x05;
  public const byte DEF_MAIN_SLEEP = 0x64;
  public const int DEF_TIM_MGM_SLEEP = 0x32;
  public const uint DEF_MGM_SEND_SLEEP = 0x0a;
  public const uint DEF_TIM_DAT_SLEEP = 0x32;
  public const byte TIM_SEC_LET_PLC_NET_DIE = 0x78; // 120
  public const uint NS_TO_MS = 1000000;
  public const ushort MS_TO_SEC = 1000;
  public const byte SEC_TO_MIN = 60;
  public const byte DEF_DATA_TIMER_TIME = 0x3c;
  public const byte DEF_MGM_TIMER = 0x01;
  public const byte MIN_UC_FSM_LEN = 5;
  public const byte MAX_UC_FSM_LEN = 18;
  public const byte MIN_UC_COMM_LEN = 6;
  public const byte MAX_UC_COMM_LEN = 17;
  public const byte MIN_MC_FSM_LEN = 5;
  public const byte MAX_MC_FSM_LEN = 21;
  public const byte MIN_MC_COMM_LEN = 4;
  public const byte MAX_MC_COMM_LEN = 21;
  public const byte DEBUG_PERIOD = 0x01;
  public const byte INTERNAL_ERROR_COUNTER_MAX_VAL = 0x05;
  public const ushort PROXY_1_DEF_MAX_METERS = 0xFFFF;
  public const byte DEF_MAX_COMM_STR_LEN = 21;
  public const byte DEF_MAX_FSM_STR_LEN = 21;
  public const byte DEF_MAX_432_SERIAL_LEN = 17;
  public const byte DEF_SER_CHAR = 0x78;    // 120
  public const byte DEF_EUI48_ASCI_LEN = 17;
  /// <summary>
  /// Unset defaults use all-ones values such as 0xFFFF or 0xFF, while the DCU_ entries below are
  /// zero, so the two never coincide.
  /// </summary>
  public const ushort DEF_LSID = 0xFFFF;
  public const ushort DEF_LNID = 0xFFFF;
  public const ushort DEF_LOCAL = 0xFFFF;
  public const ushort DEF_432_ADR = 0xFFFF;
  public const ushort DCU_LNID = 0x0000;
  public const ushort DCU_LOCAL = 0x0000;
  public const byte DEF_LEVEL = 0xFF;
  public const byte DCU_SID = 0x00;
  public const byte DCU_SWITCH_ID = 0x00;
  public const byte DCU_432_ADR = 0x00;
  public const byte DEF_METER_SAP = 0x01;
  public const byte DEF_SER_LEN = 0xFF;
  public const ulong DEF_EUI48 = 0xFFFFFFFFFFFFFFFF;

  public const byte MAX_DATA_REQ = 0x05;
  public const byte DEF_PID = 0xFF;
  public const ushort DEF_SESSION = 0xFFFF;
  public const long DEF_DATA_REQ_TIMEOUT = 600000000L;
  /// <summary>
  /// 1 * 100 * 1000000 evaluates to 100,000,000, which is 100 times NS_TO_MS.
  /// </summary>
  public const long DEF_QUE_LOCK_TIMEOUT = 1 * 100 * 1000000L;

}
