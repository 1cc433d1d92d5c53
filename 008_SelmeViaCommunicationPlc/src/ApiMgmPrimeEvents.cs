/*
 * Defines the numeric event codes for PRIME management; each member's value comes from its
 * position after the explicit start at 1.
 */
namespace SelmeVia.Communication.Plc
{
    public enum ApiMgmPrimeEvents
    {
        /// <summary>
        /// Numbering starts at 1, so no member has value 0, and a default-initialized variable of
        /// this type holds no named event.
        /// </summary>
        DLP_EMTUP = 1,
        DLP_EVT_PRIME_DC_BEACONING_STARTED,
        DLP_EVT_PRIME_NODE_REG,
        DLP_EVT_PRIME_NODE_DEREG,
        DLP_EVT_PRIME_4_32_DEV_REG,
        DLP_EVT_PRIME_4_32_DEV_DEREG,
        DLP_EVT_PRIME_UC_CONN_EST,
        DLP_EVT_PRIME_UC_CONN_RLS,
        DLP_EVT_PRIME_NODE_JOINED_MC_CONN,
        DLP_EVT_PRIME_NODE_LEFT_MC_CONN,
        DLP_EVT_PRIME_NODE_PROMOTED,
        DLP_EVT_PRIME_SWITCH_DEMOTED,
        DLP_EVT_PRIME_UC_FW_UPG_SESSION_START,
        DLP_EVT_PRIME_UC_FW_UPG_SESSION_END,
        DLP_EVT_PRIME_MC_FW_UPG_SESSION_START,
        DLP_EVT_PRIME_MC_FW_UPG_SESSION_END,
        DLP_EVT_PRIME_GLOBAL_KA_TMO_CHANGED,
        DLP_EVT_PRIME_MAC_FRAME_CHANGED,
        DLP_EVT_PRIME_LVL_0_BCN_DETECTED,
        DLP_EVT_PRIME_BLACKLISTED_NODE_REG_ATTEMPT,
        DLP_EVT_PRIME_GET_PIB_RESPONSE,
        DLP_EVT_PRIME_GET_PHY_TX_PARAS_RESPONSE,
        DLP_EVT_PRIME_SUB_TREE_SZ_INFO,
        DLP_EVT_BN_DSP_UNRESPONSIVE,
        /// <summary>
        /// Implicit numbering ends here at 25; DLP_EVT_PROXY_FULL is pinned to 32, so casting 26
        /// through 31 yields unnamed values.
        /// </summary>
        DLP_EVT_PRIME_NODE_ERASE,
		DLP_EVT_PROXY_FULL = 32 //proxy info is returned, but we have to wait until we receive it or update period will expire
    }
}
