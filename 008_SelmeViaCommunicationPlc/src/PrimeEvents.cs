namespace SelmeVia.Communication.Plc;

public struct PrimeEvents
{
  /// <summary>
  /// Event ids run contiguously from 256 to 279. Subtracting 256 gives an index from 0 to 23.
  /// </summary>
  public const ushort PRIME_EVT_TYPE_DC_BEACONING_STARTED = 256;               /**< DC context beaconing started  */
  public const ushort PRIME_EVT_TYPE_NODE_REG = 257;                           /**< Notification of a new node registered on a Switch */
  public const ushort PRIME_EVT_TYPE_NODE_DEREG = 258;                         /**< Node deregistation Notification */
  public const ushort PRIME_EVT_TYPE_4_32_DEV_REG = 259;                       /**< Notification of a 4-32 device associated to a terminal node registration */
  public const ushort PRIME_EVT_TYPE_4_32_DEV_DEREG = 260;                     /**< Notification of a 4-32 device deregistration */
  public const ushort PRIME_EVT_TYPE_UC_CONN_EST = 261;                        /**< Unicast connection established */
  public const ushort PRIME_EVT_TYPE_UC_CONN_RLS = 262;                        /**< Unicast connection released */
  public const ushort PRIME_EVT_TYPE_NODE_JOINED_MC_CONN = 263;                /**< Node joined multicast connection */
  public const ushort PRIME_EVT_TYPE_NODE_LEFT_MC_CONN = 264;                  /**< Node left multicast connection */
  public const ushort PRIME_EVT_TYPE_NODE_PROMOTED = 265;                      /**< Node promoted event */
  public const ushort PRIME_EVT_TYPE_SWITCH_DEMOTED = 266;                     /**< Switch demoted event */
  public const ushort PRIME_EVT_TYPE_UC_FW_UPG_SESSION_START = 267;            /**< Unicast FW upgrade session start */
  public const ushort PRIME_EVT_TYPE_UC_FW_UPG_SESSION_END = 268;              /**< Unicast FW upgrade session ends */
  public const ushort PRIME_EVT_TYPE_MC_FW_UPG_SESSION_START = 269;            /**< Multicast FW upgrade session start */
  public const ushort PRIME_EVT_TYPE_MC_FW_UPG_SESSION_END = 270;              /**< Multicast FW upgrade session ends */
  public const ushort PRIME_EVT_TYPE_GLOBAL_KA_TMO_CHANGED = 271;              /**< Global keep-alive value has changed or
                                                                                *   it has been reinitialized to its default value */
  public const ushort PRIME_EVT_TYPE_MAC_FRAME_CHANGED = 272;                  /**< Global frame duration changed */
  public const ushort PRIME_EVT_TYPE_LVL_0_BCN_DETECTED = 273;                 /**< Level zero beacon detected */
  public const ushort PRIME_EVT_TYPE_BLACKLISTED_NODE_REG_ATTEMPT = 274;       /**< Blacklisted node registration attempt */
  public const ushort PRIME_EVT_TYPE_GET_PIB_RESPONSE = 275;                   /**< Response of a pib get attribute */
  public const ushort PRIME_EVT_TYPE_GET_PHY_TX_PARAS_RESPONSE = 276;          /**< Response of a phy tx paras get attribute */
  public const ushort PRIME_EVT_TYPE_SUB_TREE_SZ_INFO = 277;                   /**< Sub tree size info gathered */
  public const ushort PRIME_EVT_TYPE_BN_DSP_UNRESPONSIVE = 278;                /**< DSP unresponsive event*/
  public const ushort PRIME_EVT_TYPE_PRIME_STD_VER = 279;                      /**< PRIME standard version event*/

  /// <summary>
  /// Equals 279 - 256 + 1 = 24. Add one here for every new event id, or index-based tables will
  /// come up short.
  /// </summary>
  public const ushort PRIME_EVT_CNT = 24;
}
