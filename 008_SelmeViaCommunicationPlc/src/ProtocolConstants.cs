/*
 * Holds the PRIME protocol constants the PLC code uses to build and parse frames: reserved node
 * and switch identifiers, convergence sublayer types, firmware-upgrade and management message
 * codes with their lengths, beacon field offsets, MAC control packet types, connection-identifier
 * ranges, keep-alive codes, API result codes, header sizes, and bit masks with shift amounts for
 * packed header fields. Offsets that chain off one another are computed from the previous
 * constant, so moving one field shifts every field after it.
 */
namespace SelmeVia.Communication.Plc;

// ReSharper disable InconsistentNaming
// ReSharper disable IdentifierTypo
public struct ProtocolConstants
{
  public const byte PRIME_BASE_NODE_SWITCH_ID = 0x00;
  public const byte PRIME_BASE_NODE_LNID = 0x00;
  public const byte PRIME_BASE_NODE_LSID = 0x00;
  public const byte PRIME_BASE_NODE_BCN_TX_SLOT = 0x00;
  public const byte PRIME_BASE_NODE_BCN_TX_FREQ = 0x00;
  /// <summary>
  /// The top two values of the 0x3FFF range name broadcast and multicast targets, so ordinary node
  /// LNIDs stop at 0x3FFD.
  /// </summary>
  public const ushort PRIME_BROADCAST_LNID = 0x3FFF;
  public const ushort PRIME_MULTICAST_LNID = 0x3FFE;
  public const ushort PRIME_MAX_LNID = 0x3FFD;
  /** Switch ID : SID 0 .. 254 */
  public const byte PRIME_MAX_SWITCH_ID = 254; /* = 255 - 1 */
  public const byte PRIME_MAX_SWITCH_CNT = 254; /* == PRIME_MAX_SWITCH_ID */
  /// <summary>
  /// 0xFF sits one above the highest switch ID of 254, so it can never collide with a valid SID.
  /// </summary>
  public const byte PRIME_INVALID_SWITCH_ID = 0xFF;
  /** Maximum number of beacon slots */
  public const byte PRIME_MIN_BCN_SLOT_PER_FRAME = 0x01;
  public const byte PRIME_MAX_BCN_SLOT_PER_FRAME = 0x05;
  public const byte PRIME_SUPER_FRAME_LEN = 0x20;
  /// <summary>
  /// Masking with 0x1F keeps a frame sequence number in 0..31, wrapping at the superframe length of
  /// 0x20; for example 33 &amp; 0x1F gives 1.
  /// </summary>
  public const byte PRIME_FRAME_SEQ_NR_MSK = 0x1F;
  public const byte PRIME_CS_TYPE_IPv4_AR = 0x01;
  public const byte PRIME_CS_TYPE_IPv4 = 0x02;
  public const byte PRIME_CS_TYPE_4_32 = 0x03;
  public const byte PRIME_CS_TYPE_MGMT = 0x04;
  public const byte PRIME_CS_TYPE_APP_EMU = 0xFA;
  public const byte PRIME_EUI48_LEN = 6;
  public const byte PRIME_4_32_DEV_SERIAL_NR_MAX_LEN = 32;
  /**Broadcast 4-32 address*/
  public const byte PRIME_BN_4_32_ADDR = 0;
  public const byte PRIME_SN_STATE_IDLE = 0x00;
  public const byte PRIME_SN_STATE_RECEIVING = 0x01;
  public const byte PRIME_SN_STATE_COMPLETE = 0x02;
  public const byte PRIME_SN_STATE_COUNTDOWN = 0x03;
  public const byte PRIME_SN_STATE_UPGRADE = 0x04;
  /* FU_CNTRL_MSG_TYPES */
  public const byte FU_CNTRL_MSG_TYPE_INIT_REQ = 0;
  /// <summary>
  /// Firmware-upgrade control message codes run without gaps from 0 to 13; the *_MSG_LEN values
  /// further down give the fixed or minimum byte length for several of these types.
  /// </summary>
  public const byte FU_CNTRL_MSG_TYPE_EXEC_REQ = 1;
  public const byte FU_CNTRL_MSG_TYPE_CNFRM_REQ = 2;
  public const byte FU_CNTRL_MSG_TYPE_STATE_REQ = 3;
  public const byte FU_CNTRL_MSG_TYPE_KILL_REQ = 4;
  public const byte FU_CNTRL_MSG_TYPE_STATE_RESP = 5;
  public const byte FU_CNTRL_MSG_TYPE_DATA = 6;
  public const byte FU_CNTRL_MSG_TYPE_MISS_REQ = 7;
  public const byte FU_CNTRL_MSG_TYPE_MISS_BITMAP = 8;
  public const byte FU_CNTRL_MSG_TYPE_MISS_LIST = 9;
  public const byte FU_CNTRL_MSG_TYPE_INFO_REQ = 10;
  public const byte FU_CNTRL_MSG_TYPE_INFO_RESP = 11;
  public const byte FU_CNTRL_MSG_TYPE_CRC_REQ = 12;
  public const byte FU_CNTRL_MSG_TYPE_CRC_RESP = 13;
  public const byte FU_STATE_REQ_MSG_LEN = 1;
  public const byte FU_INIT_REQ_MSG_LEN = 9;
  public const byte FU_EXEC_REQ_MSG_LEN = 5;
  public const byte FU_CNFRM_REQ_MSG_LEN = 1;
  public const byte FU_CRC_REQ_MSG_LEN = 9;
  public const byte FU_KILL_REQ_MSG_LEN = 1;
  public const byte FU_MISS_REQ_MSG_LEN = 5;
  public const byte FU_INFO_REQ_MSG_MIN_LEN = 1;
  public const byte FU_DATA_MSG_MIN_LEN = 6;
  public const byte FU_MISS_LIST_MSG_MIN_LEN = 1;
  public const byte FU_MISS_BIT_MAP_MSG_MIN_LEN = 5; /* bmp_sz (4-byte) +  1 bytes */
  /* PIB IDs */
  public const byte PRIME_PIB_ATTR_ID_LEN = 2;
  /* Management message types */
  public const byte PRIME_MGMT_MSG_TYPE_GET_PIB_ATTR_QUERY = 0;
  public const byte PRIME_MGMT_MSG_TYPE_GET_PIB_ATRR_RESP = 1;
  public const byte PRIME_MGMT_MSG_TYPE_SET_PIB_ATTR_CMD = 2;
  public const byte PRIME_MGMT_MSG_TYPE_RST_PIB_STATS = 3;
  public const byte PRIME_MGMT_MSG_TYPE_RBT_DEST_DEV = 4;
  public const byte PRIME_MGMT_MSG_TYPE_FW_UPG = 5;
  public const byte PRIME_CPCS_SAR_HDR_SZ = 1;
  public const byte PRIME_MGMT_PDU_HDR_SZ = 2;
  /* Base Node PDU INfo Field Offsets */
  public const byte PRIME_BCN_HT_FIELD_OFF = 0;
  /// <summary>
  /// The offsets from HT onward each build on the one before, and adding 0 puts a field in the same
  /// byte as its predecessor, so the chain resolves to HT and QUALITY at 0, SID at 1, CNT and POS
  /// at 2, CFP at 3, LEVEL at 4, SEQ and FREQ at 5, SNA at 6, UPCOST at 12 after the six EUI-48
  /// bytes, DNCOST at 13 and CRC at 14.
  /// </summary>
  public const byte PRIME_BCN_QUALITY_FIELD_OFF = PRIME_BCN_HT_FIELD_OFF + 0;
  public const byte PRIME_BCN_SID_FIELD_OFF = PRIME_BCN_QUALITY_FIELD_OFF + 1;
  public const byte PRIME_BCN_CNT_FIELD_OFF = PRIME_BCN_SID_FIELD_OFF + 1;
  public const byte PRIME_BCN_POS_FIELD_OFF = PRIME_BCN_CNT_FIELD_OFF + 0;
  public const byte PRIME_BCN_CFP_FIELD_OFF = PRIME_BCN_POS_FIELD_OFF + 1;
  public const byte PRIME_BCN_LEVEL_FIELD_OFF = PRIME_BCN_CFP_FIELD_OFF + 1;
  public const byte PRIME_BCN_SEQ_FIELD_OFF = PRIME_BCN_LEVEL_FIELD_OFF + 1;
  public const byte PRIME_BCN_FREQ_FIELD_OFF = PRIME_BCN_SEQ_FIELD_OFF + 0;
  public const byte PRIME_BCN_SNA_FIELD_OFF = PRIME_BCN_FREQ_FIELD_OFF + 1;
  public const byte PRIME_BCN_UPCOST_FIELD_OFF = PRIME_BCN_SNA_FIELD_OFF + PRIME_EUI48_LEN;
  public const byte PRIME_BCN_DNCOST_FIELD_OFF = PRIME_BCN_UPCOST_FIELD_OFF + 1;
  public const byte PRIME_BCN_CRC_FIELD_OFF = PRIME_BCN_DNCOST_FIELD_OFF + 1;
  /** MAC Control packet type field */
  public const byte MAC_CTRL_PKT_TYPE_REG = 0x1;
  public const byte MAC_CTRL_PKT_TYPE_CON = 0x2;
  public const byte MAC_CTRL_PKT_TYPE_PRO = 0x3;
  public const byte MAC_CTRL_PKT_TYPE_BSI = 0x4;
  public const byte MAC_CTRL_PKT_TYPE_FRA = 0x5;
  public const byte MAC_CTRL_PKT_TYPE_CFP = 0x6;
  public const byte MAC_CTRL_PKT_TYPE_ALV = 0x7;
  public const byte MAC_CTRL_PKT_TYPE_MUL = 0x8;
  public const byte MAC_CTRL_PKT_TYPE_PRM = 0x9;
  public const byte MAC_CTRL_PKT_TYPE_SEC = 0xA;
  /// <summary>
  /// The _BN range covers 0x000..0x0FF and the _SN range 0x100..0x1FF, so together they fill
  /// 0..0x1FF; PRIME_MAC_BN_LCID_CNT below equals the size of the _BN range.
  /// </summary>
  public const ushort PRIME_MAC_MAX_LCID_BN = 0x0FF;
  public const ushort PRIME_MAC_MIN_LCID_BN = 0x000;
  public const ushort PRIME_MAC_MAX_LCID_SN = 0x1FF;
  public const ushort PRIME_MAC_MIN_LCID_SN = 0x100;
  public const ushort PRIME_MAC_MAX_CON_LEN = 16; // Maximum Connection Name Field Length (Bytes)

  /** In Prime, connections identifiers are always coded in the range 0..511. The invalid value is 512: */
  public const ushort PRIME_MAC_INVALID_LCID = 0x200;
  public const ushort PRIME_MAC_BN_LCID_CNT = 0x100;
  public const byte PRIME_MAC_CL_IPv4_BC_LCID = 0x01;
  public const byte PRIME_MAC_CL_432_BC_LCID = 0x02;
  public const ushort PRIME_MAC_MC_LCID_CNT = 0x200;


  /* Keep Alive Time */
  public const byte PRIME_ALV_TIME_32_SECS = 0x00;
  /// <summary>
  /// The codes step by one from 0x00 while the times they name double, so code n names 32 &lt;&lt;
  /// n seconds; 0x03 gives 32 &lt;&lt; 3 = 256.
  /// </summary>
  public const byte PRIME_ALV_TIME_64_SECS = 0x01;
  public const byte PRIME_ALV_TIME_128_SECS = 0x02;
  public const byte PRIME_ALV_TIME_256_SECS = 0x03;
  public const byte PRIME_ALV_TIME_512_SECS = 0x04;
  public const byte PRIME_ALV_TIME_1024_SECS = 0x05;
  public const byte PRIME_ALV_TIME_2048_SECS = 0x06;
  public const byte PRIME_ALV_TIME_4096_SECS = 0x07;
  /** MAC API result codes: Result of requests process */
  public const byte MAC_API_RSLT_SUCCESS = 0x00;
  public const byte MAC_API_RSLT_REJECT = 0x01;
  public const byte MAC_API_RSLT_TIMEOUT = 0x02;
  public const byte MAC_API_RSLT_NO_BW = 0x03;
  public const byte MAC_API_RSLT_NO_SUCH_DEV = 0x04;
  public const byte MAC_API_RSLT_REDIRECT_FAILED = 0x05;
  public const byte MAC_API_RSLT_NOT_REGISTERED = 0x06;
  public const byte MAC_API_RSLT_NO_MORE_LCIDS = 0x07;
  /// <summary>
  /// MAC_API_RSLT_OOM aliases MAC_API_RSLT_NO_MORE_LCIDS, so both names compare equal at 0x07 and a
  /// switch cannot list them as separate cases.
  /// </summary>
  public const byte MAC_API_RSLT_OOM = MAC_API_RSLT_NO_MORE_LCIDS;
  public const byte MAC_API_RSLT_CONN_NOT_FOUND = 0x09;
  public const byte MAC_API_RSLT_OPN_IN_PROGRESS = 0x0A;
  public const byte MAC_API_RSLT_CONN_CLOSED = 0x0B;
  /**
   * MAC General Header Size
   */
  public const byte MAC_GPDU_HDR_SIZE_B = 3;
  public const byte MAC_GPDU_CRC_SIZE_B = 4;
  public const byte MAC_PKT_HDR_SIZE_B = 6;

  public const byte PRIME_MUL_JOIN_PKT_FXD_SZ = 4;
  public const byte PRIME_PRO_REQ_S_PKT_SZ = 11;
  public const byte PRIME_PRO_PKT_MIN_SZ = 2;
  /* BSI Constants */
  public const byte PRIME_BSI_PKT_SZ = 2;
  /* FRA Constants */
  public const byte PRIME_FRA_PKT_SZ = 3;
  /* ALV Constants */
  public const byte PRIME_ALV_PKT_SZ = 3;
  /* PRM Constants */
  public const byte PRIME_PRM_PKT_SZ = 1;
  public const byte PRIME_PRM_MSG_TYPE_REQ = 0;
  public const byte PRIME_PRM_MSG_TYPE_ACK = 1;
  public const byte PRIME_PRM_MSG_TYPE_REJ = 2;
  /* Management Control Packet Constants */
  public const byte NWM_CTRL_PKT_MAC_HDR_BYTE0 = 22;
  /** MAC Highest Packet Priority */
  public const byte MAC_PKT_HIGHEST_PRIORITY_LEVEL = 0;
  /* ARQ Packet Header Value Constants */
  public const byte ARQ_MAX_PKT_ID = 63;
  /// <summary>
  /// ARQ packet, ACK and NACK IDs are 6-bit fields masked with 63, so an ID wraps from 63 back to 0
  /// ((63 + 1) &amp; 63 = 0), while the window size uses a 5-bit mask of 31.
  /// </summary>
  public const byte ARQ_PKT_ID_MSK = 63;
  public const byte ARQ_MAX_WIN_SZ = 32;
  public const byte ARQ_HDR_PKT_ID_MSK = 63;
  public const byte ARQ_HDR_ACK_ID_MSK = 63;
  public const byte ARQ_HDR_NACK_ID_MSK = 63;
  public const byte ARQ_HDR_WIN_SZ_MSK = 31;
  /// <summary>
  /// These single-bit masks are already shifted into place: 128 is bit 7 and 64 is bit 6, so a flag
  /// comes out as (b &amp; MSK) &gt;&gt; SHIFT, giving 0 or 1. The flush and type bits use the same
  /// mask and shift.
  /// </summary>
  public const byte ARQ_HDR_MORE_BIT_MSK = 128;
  public const byte ARQ_HDR_MORE_BIT_SHIFT = 7;
  public const byte ARQ_HDR_FLUSH_BIT_MSK = 64;
  public const byte ARQ_HDR_FLUSH_BIT_SHIFT = 6;
  public const byte ARQ_HDR_TYPE_BIT_MSK = 64;
  public const byte ARQ_HDR_TYPE_BIT_SHIFT = 6;
  public const byte FRA_TYPE_SHIFT = 6;
  public const byte FRA_TYPE_MSK = 3;
  /// <summary>
  /// The FRA masks are stored unshifted and the *_SHIFTED_MSK forms are derived from them: 3
  /// &lt;&lt; 6 is 0xC0 and 31 &lt;&lt; 3 is 0xF8. A type comes out as (b &gt;&gt; FRA_TYPE_SHIFT)
  /// &amp; FRA_TYPE_MSK, so 0x40 gives 1, which is FRA_TYPE_CFP_DURATION_CHANGE.
  /// </summary>
  public const byte FRA_TYPE_SHIFTED_MSK = (FRA_TYPE_MSK << FRA_TYPE_SHIFT);
  public const byte FRA_SEQ_SHIFT = 3;
  public const byte FRA_SEQ_MSK = 31;
  public const byte FRA_SEQ_SHIFTED_MSK = (FRA_SEQ_MSK << FRA_SEQ_SHIFT);
  public const byte FRA_BCN_SHIFT = 0;
  public const byte FRA_BCN_MSK = 7;
  public const byte FRA_TYPE_BCN_SLOT_CNT_CHANGE = 0;
  public const byte FRA_TYPE_CFP_DURATION_CHANGE = 1;

  /* MAC Params Values from MACI_Config struct */
  /** Beacon slot length..  */
  public const byte PRIME_MAC_BEACON_LENGTH = 4;
  /** 64 symbols * 35 subcarriers (1 slot with CC) + 7 (1 slot fixed) */
  public const byte PRIME_MAC_MIN_SCP_LENGTH = 64;
  /** levels of priority */
  public const byte PRIME_MAC_PRIORITY_LEVELS = 4;
  /** Maximum CFP Allocations */
  public const byte PRIME_MAC_CFP_MAX_ALLOC = 32;
  /** Seq change time*/
  public const ushort PRIME_MAC_RAND_SEQ_CHG_TIME = 32767;
  /** Ignore when PRN is given by another node */
  public const byte PRIME_MAC_MAC_PRN_IGNORE = 3;
  /** How many consecutive MISSED BEACONS needed in order to consider
   * that the node is disconnected */
  public const byte PRIME_MAC_MISS_BEACON = 5;
  /** Keep alive value */
  public const byte PRIME_MAC_KEEP_ALIVE = 60;
  public const byte PRIME_MAC_ARQ_MAX_TX_COUNT = 5; /**< TX rerties if no ack is received */
  public const byte PRIME_MAC_ARQ_CONG_CLR_TIME = 2; /**< Number of SCPs until congestion goes back to 0 */
  public const byte PRIME_MAC_ARQ_MAX_CONG_IND = 7; /**< Maximum congestion value */
  public const byte PRIME_MAC_ARQ_MAX_ACK_HOLD_TIME = 7; /**< Ack hold time value */
  public const ushort PRIME_MAC_FRAME_LENGTH = 276; /**< Mac frame length */
  public const ushort PRIME_SYMBOL_DURATION_USECS = 2240; /*Symbol duration in Microseconds*/
  public const uint PRIME_FRAME_DURATION_USECS = 618240; /* = 2240 * 276; Frame duration in Microseconds*/

  public const byte MAC_HDR_TYPE_PRO_NEED = 1;
  public const byte MAC_HDR_TYPE_BCN = 2;

  /// <summary>
  /// Unlike the ALV masks below, these PRM masks are unshifted, so a field comes out as (b &gt;&gt;
  /// SHIFT) &amp; MSK; for the byte 0x85 that gives RESP 1, NEG 0 and SNR 5.
  /// </summary>
  public const byte PRIME_PRM_MSG_RESP_SHIFT = 7;
  public const byte PRIME_PRM_MSG_RESP_MSK = 1;
  public const byte PRIME_PRM_MSG_NEG_SHIFT = 6;
  public const byte PRIME_PRM_MSG_NEG_MSK = 1;
  public const byte PRIME_PRM_MSG_SNR_SHIFT = 0;
  public const byte PRIME_PRM_MSG_SNR_MSK = 7;

/************************************************
 * MAC LAYER Alive Packet Constants
 ************************************************/
  public const byte PRIME_ALV_MSG_RXCNT_MSK = 224;
  /// <summary>
  /// ALV masks are pre-shifted, so a field comes out as (b &amp; MSK) &gt;&gt; SHIFT: RXCNT holds
  /// bits 5-7 and TXCNT bits 2-4 of byte 0, and for 0xB6 both come out as 5; TIME has no shift
  /// constant and is the low three bits of byte 1, per the offsets below.
  /// </summary>
  public const byte PRIME_ALV_MSG_TXCNT_MSK = 28;
  public const byte PRIME_ALV_MSG_TIME_MSK = 7;
  public const byte PRIME_ALV_MSG_RXCNT_SHIFT = 5;
  public const byte PRIME_ALV_MSG_TXCNT_SHIFT = 2;

  /*Field offsets of each field in a alive message */
  public const byte PRIME_ALV_MSG_RXCNT_FIELD_OFF = 0;
  public const byte PRIME_ALV_MSG_TXCNT_FIELD_OFF = 0;
  public const byte PRIME_ALV_MSG_TIME_FIELD_OFF = 1;
  /// <summary>
  /// SSID starts at byte 2, after the shared RX/TX count byte and the time byte.
  /// </summary>
  public const byte PRIME_ALV_MSG_SSID_FIELD_OFF = 2;


}
