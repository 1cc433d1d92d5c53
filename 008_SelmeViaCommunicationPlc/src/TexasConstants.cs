namespace SelmeVia.Communication.Plc
{
	/// <summary>
	/// Holds only compile-time constants, so a referencing assembly copies each value into itself
	/// at build time; after a value changes here, every project that uses it must be rebuilt. The
	/// MGMT_, MSG_ and DC_API_ header groups repeat the same offsets and bit numbers independently,
	/// so a change to one group does not carry over to the others.
	/// </summary>
	public struct TexasConstants
    {
        
		/**@defgroup management Management
		 * @{ */

		/**@defgroup mgmt_msg Management message
		 * @{ */

		/** @brief UDP well-known port number for Prime devices' management. */
		public const ushort  PRIME_DC_DFLT_MGMT_PORT                = 20000;

		/** @brief UDP well-known port number for G3 devices' management. */
		public const ushort G3_DC_DFLT_MGMT_PORT                    = 30000;

		/** @brief Management confirmation status definitions.
		 * @{ */

		/* Management success. */
		public const byte MGMT_STS_SUCCESS                          = 0x00;

		/* Invalid parameters were supplied in the request. */
		public const byte MGMT_STS_INV_PARAMS                       = 0x01;

		/* The function is not supported. */
		public const byte MGMT_STS_NOT_SUPPORTED                    = 0x02;

		/* Bad message. */
		public const byte MGMT_STS_BAD_MSG                          = 0x03;

		/* No sufficient memory is available to perform the operation. */
		public const byte MGMT_STS_OOM                              = 0x04;

		/* Invalid event ID. */
		public const byte MGMT_STS_INVALID_EVT_ID					= 0x05;

        /* The management GET or SET command is issued on an unknown attribute by the SN device. */
		public const byte MGMT_STS_ATTR_NOT_SUPPORTED               = 0x0B;

		/* The attribute value specified in the management SET command is out of range as defined by the SN device. */
		public const byte MGMT_STS_ATTR_VAL_OOR                     = 0x0C;

		/* The SN device does not allow SET operation on the attribute.
		 * Although the device can successfully return GET operation on the same attribute, it
		 * gives a failure in response to a Set command since the attribute is read-only on the
		 * device.
		 */
		public const byte MGMT_STS_ATTR_READ_ONLY                   = 0x0D;

		/* The management GET or SET command contains an index value that is not acceptable to
		 * the SN Device.
		 */
		public const byte MGMT_STS_INVALID_ATTR_INDEX               = 0x0E;

		/* The length of the attribute value provided in the management SET command is not
		 * acceptable to the SN device.
		 */
		public const byte MGMT_STS_INVALID_ATTR_VAL_LEN             = 0x0F;

		/* Node is not registered as unicast destination from the Data Concentrator. */
		public const byte MGMT_STS_NODE_NOT_REGISTERED              = 0x20;

		/* Prior request is in progress. */
		public const byte MGMT_STS_PRIOR_REQ_IN_PROGRESS            = 0x21;
		
		/* 
		 * Management API message header and TLV structure:
		 *
		 *  +-----------+
		 *  | Type      | Byte 0
		 *  +-----------+
		 *  | Flags     | Byte 1
		 *  +-----------+
		 *  | Length H  | Byte 2
		 *  +-----------+
		 *  | Length L  | Byte 3
		 *  +-----------+
		 *  |           | 
		 *  |  Payload  | Bytes 4 to (Length - 1)
		 *  |           |
		 *  +-----------+
		 *
		 */
		
		/**@}*/
		
		
		/**@defgroup mgmt_msg_hdr Management Message Header
		 * @{ */

		/** @brief Message type field length in byte. */
		public const byte MGMT_MSG_HDR_TYPE_FIELD_LEN               = 1;

		/** @brief Message type field offset in bytes from the beginning of the message. */
		public const byte MGMT_MSG_HDR_TYPE_FIELD_OFF               = 0x00;

		/** @brief Flags field length in byte. */
		public const byte MGMT_MSG_HDR_FLAGS_FIELD_LEN              = 1;

		/** @brief Flags field offset in bytes from the beginning of the message. */
		public const byte MGMT_MSG_HDR_FLAGS_FIELD_OFF              = 0x01;

		/** @brief Payload length field length in byte. */
		public const byte MGMT_MSG_HDR_PYLD_LEN_FIELD_LEN           = 0x02;

		/** @brief Payload length field high byte offset in bytes from the beginning of the message. */
		public const byte MGMT_MSG_HDR_PYLD_LEN_HIGH_FIELD_OFF      = 0x02;

		/** @brief Payload length field low byte offset in bytes from the beginning of the message. */
		public const byte MGMT_MSG_HDR_PYLD_LEN_LOW_FIELD_OFF       = 0x03;

		/* Direction bit (bit 7) in the flags byte */
		public const byte MGMT_MSG_HDR_DIRECTION_BIT                = 7;

		/* Solicited bit (bit 6) in the flags byte */
		public const byte MGMT_MSG_HDR_SOL_BIT                      = 6;

		/* Standard bit (bit 5) in the flags byte */
		public const byte MGMT_MSG_HDR_STD_BIT                      = 5;

		/* Solicited response */
		public const byte MGMT_SOLICITED_RESP                       = 0;

		/* Unsolicited message */
		public const byte MGMT_UNSOLICITED_MSG                      = 1;

		/* PRIME standard value. */
		public const byte MGMT_MSG_STD_PRIME                        = 0;

		/* G3 standard value. */
		public const byte MGMT_MSG_STD_G3                           = 1;
		

		/* Management message type definitions. */

		/* Getting subtree size of a given device within DC. This is a Prime-specific message. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_SUB_TREE_SZ       = 0x3F;

		/* Getting information about the DC. */
		public const byte MGMT_MSG_TYPE_GET_DC_STD                  = 0x40;
		
		/* Getting the list of active nodes. */
		public const byte MGMT_MSG_TYPE_PRIME_SHOW_ACTIVE_NODES     = 0x41;
		
		/* Getting the list of active connections for a given node. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_MAC_UC_CONNS      = 0x42;
		
		/* Getting the list of active multicast connections for a given node. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_MAC_MC_CONNS      = 0x43;		
		
		/* Starting firmware upgrade for unicast nodes. */
		public const byte MGMT_MSG_TYPE_PRIME_START_UC_FW_UPG       = 0x44;

		/* Starting firmware upgrade for multicast nodes. */
		public const byte MGMT_MSG_TYPE_PRIME_START_MC_FW_UPG       = 0x45;

		/* Starting unicast data traffic for an active node. */
		public const byte MGMT_MSG_TYPE_PRIME_START_UC_DATA_TRAFFIC = 0x46;

		/* Canceling unicast data traffic for an active node. */
		public const byte MGMT_MSG_TYPE_PRIME_CANCEL_UC_DATA_TRAFFIC= 0x47;

		/* Unregister a node. */
		public const byte MGMT_MSG_TYPE_PRIME_UNREG_NODE            = 0x48;

		/* Demote a node from Switch to Terminal status. */
		public const byte MGMT_MSG_TYPE_PRIME_DEMOTE_SWITCH         = 0x49;

		/* Promote a node from Terminal to Switch status. */
		public const byte MGMT_MSG_TYPE_PRIME_PROMOTE_TERMINAL      = 0x4A;

		/* Getting the list of switch nodes. */
		public const byte MGMT_MSG_TYPE_PRIME_SHOW_SWITCHES         = 0x4B;
														 
		/* Getting the list of terminal nodes. */
		public const byte MGMT_MSG_TYPE_PRIME_SHOW_TERMINALS        = 0x4C;
		
		/* Enable auto adjustment of KA timeout. */
		public const byte MGMT_MSG_TYPE_PRIME_ENA_KA_AUTO_ADJUST    = 0x4D;
		
		/* Disable auto adjustment of KA timeout. */
		public const byte MGMT_MSG_TYPE_PRIME_DIS_KA_AUTO_ADJUST    = 0x4E;
		
		/* Get global KA timeout. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_GLOBAL_KA_TMO     = 0x4F;
		
		/* Set global KA timeout. */
		public const byte MGMT_MSG_TYPE_PRIME_SET_GLOBAL_KA_TMO     = 0x50;
		
		/* Cancel firmware upgrade. */
		public const byte MGMT_MSG_TYPE_PRIME_CANCEL_FW_UPG         = 0x51;

		/* Get unicast firmware upgrade status. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_UC_FW_UPG_STS     = 0x52;

		/* Getting the Simple Network Address (SNA) of the DC. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_DC_SNA		    = 0x53;
		
		/* Get multicast group firmware upgrade status. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_MC_FW_UPG_STS     = 0x54;
		
		/* Generate an event notification. */
		public const byte MGMT_MSG_TYPE_PRIME_EVENT					= 0x55;
		
		/* Add to black list. */
		public const byte MGMT_MSG_TYPE_PRIME_ADD_TO_BLACK_LIST     = 0x56;

		/* Remove from black list. */
		public const byte MGMT_MSG_TYPE_PRIME_REMOVE_FROM_BLACK_LIST= 0x57;

		/* Show black list. */
		public const byte MGMT_MSG_TYPE_PRIME_SHOW_BLACK_LIST       = 0x58;
		
		/* Get Management API MAC PIB attribute. */
		public const byte MGMT_MSG_TYPE_GET_PIB                     = 0x59;

		/* Set Management API MAC PIB attribute. */
		public const byte MGMT_MSG_TYPE_SET_PIB                     = 0x5A;
		
		/* Disable event generation. */
		public const byte MGMT_MSG_TYPE_DISABLE_EVENT				= 0x5B;
		
		/* Enable event generation. */
		public const byte MGMT_MSG_TYPE_ENABLE_EVENT				= 0x5C;		
	  
		/* Close Connection */
		public const byte MGMT_MSG_TYPE_PRIME_CLOSE_MAC_UC_CONN     = 0x5D;
		
		/* Get ALV params. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_ALV_PARAMS        = 0x5E;

		/* Set ALV params. */
		public const byte MGMT_MSG_TYPE_PRIME_SET_ALV_PARAMS        = 0x5F;

		/* Getting version information about the DC. */
		public const byte MGMT_MSG_TYPE_GET_DC_VERSION_INFO         = 0x60;

		/* Reboot remote SN. */
		public const byte MGMT_MSG_TYPE_REBOOT_REMOTE_SN            = 0x61;

		/* Set physical transmission params. */
		public const byte MGMT_MSG_TYPE_PRIME_SET_PHY_TX_PARAMS     = 0x62;

		/* Get physical transmission params. */
		public const byte MGMT_MSG_TYPE_PRIME_GET_PHY_TX_PARAMS     = 0x63;
                                              
		/* G3 message types: */
                                              
		/* Getting the list of active nodes. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_SHOW_ACTIVE_NODES        = 0x70;
                                              
		/* Detach a single node. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_DETACH_NODE              = 0x71;
                                              
		/* Requesting a route. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_REQUEST_ROUTE            = 0x72;
                                              
		/* Requesting path between two nodes. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_REQUEST_PATH	            = 0x73;

		/* Path response. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_PATH_RESPONSE            = 0x74;

		/* Starting a data session to measure reliability. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_START_DATA_SESSION       = 0x75;                                           
		
		/* Stopping a data session to measure reliability. This is a G3-specific message. */ 
		public const byte MGMT_MSG_TYPE_G3_STOP_DATA_SESSION        = 0x76;

		/* Getting data session statistics value.. This is a G3-specific message. */
		public const byte MGMT_MSG_TYPE_G3_SHOW_DATA_SESSION        = 0x77;

		/**@}*/
	
		/* Management API message TLVs.
		 *
		 * TLV structure:
		 *
		 *  +------------+                        ------ Offset = 0x00
		 *  | Type       | Byte 0
		 *  +------------+
		 *  | Type       | Byte 1
		 *  +------------+
		 *  | Length     | Byte 2
		 *  +------------+
		 *  | Length     | Byte 3
		 *  +------------+                        ------ Offset = 0x04 (Same as TLV header length)
		 *  |            |
		 *  |            |
		 *  |            | 
		 *  |   Value    | Bytes 4 to (Length - 1)     
		 *  |            |
		 *  |            |
		 *  |            |
		 *  +------------+
		 */
	
		/**@defgroup mgmt_tlvs Management messages TLVs
		* @{ */

		/* TLV length fields. */
		/* TLV type field length in byte. */
		public const byte  MGMT_TLV_TYPE_FIELD_LEN                  = 0x02;

		/* @brief TLV value length field length in byte. */
		public const byte  MGMT_TLV_LEN_FIELD_LEN                   = 0x02;

		/* @brief TLV header length in byte. */
		public const byte  MGMT_TLV_HDR_LEN                         = (MGMT_TLV_TYPE_FIELD_LEN + MGMT_TLV_LEN_FIELD_LEN);

		/* @brief TLV type field offset in bytes from the beginning of the message. */
		public const byte  MGMT_TLV_TYPE_FIELD_OFF                  = 0x00;

		/* @brief TLV value length field offset in bytes from the beginning of the message. */
		public const byte  MGMT_TLV_LEN_FIELD_OFF                   = 0x02;

		/**@defgroup mgmt_tlv_list Management messages TLV types
		* @{ */
		
		/** @brief Command execution result type code. */
		public const ushort MGMT_TLV_TYPE_CMD_RESULT = 0x100;

		/**@brief Command argument type code. */
		public const ushort MGMT_TLV_TYPE_CMD_ARG = 0x101;

		/** @brief Active nodes list type code. */
		public const ushort MGMT_TLV_TYPE_ACTIVE_NODE_INFO_LIST = 0x400;

		/** @brief Active node type code. */
		public const ushort MGMT_TLV_TYPE_ACTIVE_NODE_INFO = 0x401;

		/** @brief Unicast connection list type code. */
		public const ushort MGMT_TLV_TYPE_UC_CONN_INFO_LIST = 0x410;

		/** @brief Unicast connection type code. */
		public const ushort MGMT_TLV_TYPE_UC_CONN_INFO = 0x411;

		/** @brief Switch type code. */
		public const ushort MGMT_TLV_TYPE_SWITCH_INFO = 0x420;

		/** @brief Switch list type code. */
		public const ushort MGMT_TLV_TYPE_SWITCH_INFO_LIST = 0x421;

		/** @brief Terminal type code. */
		public const ushort MGMT_TLV_TYPE_TERMINAL_INFO = 0x430;

		/** @brief Terminal list type code. */
		public const ushort MGMT_TLV_TYPE_TERMINAL_INFO_LIST = 0x431;

		/** @brief Unicast firmware upgrade parameters type code. */
		public const ushort MGMT_TLV_TYPE_UC_FW_UPG_PARAMS = 0x440;

		/** @brief Multicast firmware upgrade parameters type code. */
		public const ushort MGMT_TLV_TYPE_MC_FW_UPG_PARAMS = 0x450;

		/** @brief Unicast firmware upgrade status type code. */
		public const ushort MGMT_TLV_TYPE_UC_FW_UPG_STS = 0x460;

		/** @brief Multicast firmware upgrade status type code. */
		public const ushort MGMT_TLV_TYPE_MC_FW_UPG_STS = 0x470;
		
		/** @brief Multicast firmware upgrade node information list type code. */
		public const ushort MGMT_TLV_TYPE_MC_FU_NODE_INFO_LIST = 0x480;

		/** @brief Multicast firmware upgrade node information type code. */
		public const ushort MGMT_TLV_TYPE_MC_FU_NODE_INFO = 0x481;

		/** @brief EUI 48 MAC Address type code. */
		public const ushort MGMT_TLV_TYPE_EUI_48_LIST = 0x490;

		/** @brief Set MAC Layer PIB parameters type code. */
		public const ushort MGMT_TLV_TYPE_SET_PIB_PARAMS = 0x4A0;

		/** @brief Get MAC Layer PIB parameters type code. */
		public const ushort MGMT_TLV_TYPE_GET_PIB_PARAMS = 0x4A1;

		/** @brief Multicast group member count type code. */
		public const ushort MGMT_TLV_TYPE_MC_GP_MEMBER_CNT = 0x4A2;

		/** @brief MAC Multicast connection list type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_MC_CONN_LIST = 0x4A3;

		/** @brief MAC Multicast connection list entry type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_MC_CONN_LIST_ENTRY = 0x4A4;

		/** @brief MAC Unicast connection list type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_UC_CONN_LIST = 0x4A5;

		/** @brief MAC Unicast connection list entry type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_UC_CONN_LIST_ENTRY = 0x4A6;

		/** @brief MAC registered device list type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_REG_DEV_LIST = 0xA4A7;

		/** @brief MAC registered device list entry type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_REG_DEV_LIST_ENTRY = 0xA4A8;
		
		/** @brief MAC PHY communication list type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_PHY_COMM_LIST = 0xA4A9;

		/** @brief MAC PHY communication list entry type code. */
		public const ushort MGMT_TLV_TYPE_MAC_PIB_PHY_COMM_LIST_ENTRY = 0xA4AA;

		/** @brief Reboot SN response type code. */
		public const ushort MGMT_TLV_TYPE_REBOOT_SN_RESP = 0xA4B0;
		
		/** @brief Node LNID type code. */
		public const ushort MGMT_TLV_TYPE_NODE_LNID = 0x600;

		/** @brief Node SID type code. */
		public const ushort MGMT_TLV_TYPE_NODE_SID = 0x601;

		/** @brief Node LSID type code. */
		public const ushort MGMT_TLV_TYPE_NODE_LSID = 0x602;

		/** @brief Node EUI48 type code. */
		public const ushort MGMT_TLV_TYPE_NODE_EUI_48 = 0x603;

		/** @brief Node Type type code. */
		public const ushort MGMT_TLV_TYPE_NODE_TYPE = 0x604;

		/** @brief Device serial number type code. */
		public const ushort MGMT_TLV_TYPE_DEV_SERIAL_NR = 0x605;

		/** @brief Keep-alive packet transmission count type code. */
		public const ushort MGMT_TLV_TYPE_KA_PKT_TX_CNT = 0x606;

		/** @brief Keep-alive packet reception count type code. */
		public const ushort MGMT_TLV_TYPE_KA_PKT_RX_CNT = 0x607;

		/** @brief Firmware image page size type code. */
		public const ushort MGMT_TLV_TYPE_PAGE_SZ = 0x608;

		/** @brief File name type code. */
		public const ushort MGMT_TLV_TYPE_FILE_NAME = 0x609;

		/** @brief Restart time type code. */
		public const ushort MGMT_TLV_TYPE_RESTART_TIME = 0x60A;

		/** @brief Safety time type code. */
		public const ushort MGMT_TLV_TYPE_SAFETY_TIME = 0x60B;

		/** @brief Node level type code. */
		public const ushort MGMT_TLV_TYPE_NODE_LEVEL = 0x60C;

		/** @brief NID type code. */
		public const ushort MGMT_TLV_TYPE_NID = 0x060D;
		
		/** @brief Connection LCID type code. */
		public const ushort MGMT_TLV_TYPE_CONN_LCID = 0x60E;

		/** @brief Connection CS Type type code. */
		public const ushort MGMT_TLV_TYPE_CONN_CS_TYPE = 0x060F;

		/** @brief Connection CS Handle type code. */
		public const ushort MGMT_TLV_TYPE_CONN_HNDL = 0x610;

		/** @brief Device 61334_4_32 address type code. */
		public const ushort MGMT_TLV_TYPE_DEV_61334_4_32_ADDR = 0x611;

		/** @brief KA timeout type code. */
		public const ushort MGMT_TLV_TYPE_KA_TMO = 0x612;

		/** @brief Firmware image size type code. */
		public const ushort MGMT_TLV_TYPE_IMAGE_SZ = 0x613;

		/** @brief Firmware image CRC type code. */
		public const ushort MGMT_TLV_TYPE_IMAGE_CRC = 0x614;

		/** @brief Firmware image page count type code. */
		public const ushort MGMT_TLV_TYPE_IMAGE_PAGE_CNT = 0x615;

		/** @brief Unicast firmware upgrade finite state machine state string type code. */
 		public const ushort MGMT_TLV_TYPE_UC_FU_FSM_STATE_STRING = 0x616;

		/** @brief Unicast firmware upgrade communication finite state machine state string type code. */
 		public const ushort MGMT_TLV_TYPE_UC_FU_COMM_FSM_STATE_STRING = 0x617;

		/** @brief Beacon slot type code. */
		public const ushort MGMT_TLV_TYPE_BCN_SLOT = 0x618;

		/** @brief Beacon frequency type code. */
		public const ushort MGMT_TLV_TYPE_BCN_FREQ = 0x619;

		/** @brief Beacon frame sequence number type code. */
		public const ushort MGMT_TLV_TYPE_BCN_FRAME_SEQ_NR = 0x061A;

		/** @brief Node list file name type code. */
		public const ushort MGMT_TLV_TYPE_NODE_LIST_FILE_NAME = 0x61B;	
	
		/** @brief Multicast firmware upgrade finite state machine state string type code. */
 		public const ushort MGMT_TLV_TYPE_MC_FU_FSM_STATE_STRING = 0x061C;

		/** @brief Multicast firmware upgrade nodes finite state machine state string type code. */
 		public const ushort MGMT_TLV_TYPE_MC_FU_NODE_FSM_STATE_STRING = 0x61D;		
 		
		/** @brief Connection ARQ information type code. */
		public const ushort MGMT_TLV_TYPE_CONN_ARQ_INFO = 0x61E;

		/** @brief Status type code. */
		public const ushort MGMT_TLV_TYPE_STATUS = 0x620;

		/** @brief Attribute value type code. */
		public const ushort MGMT_TLV_TYPE_ATTR_VAL = 0x621;

		/** @brief Time type code. */
		public const ushort MGMT_TLV_TYPE_TIME = 0x622;

		/** @brief Page sent count type code. */
		public const ushort MGMT_TLV_TYPE_PAGE_SENT_CNT = 0x623;

		/** @brief CFP offset type code. */
		public const ushort MGMT_TLV_TYPE_CFP_OFFSET = 0x624;

		/** @brief Bcn slot count type code. */
		public const ushort MGMT_TLV_TYPE_BCN_SLOT_CNT = 0x625;

		/** @brief Attribute ID type code. */
		public const ushort MGMT_TLV_TYPE_ATTR_ID = 0x626;

		/** @brief Attribute index type code. */
		public const ushort MGMT_TLV_TYPE_ATTR_INDEX = 0x627;

		/** @brief Node terminal capability type code. */
		public const ushort MGMT_TLV_TYPE_NODE_TERMINAL_CAP = 0x0628;

		/** @brief Node switch capability type code. */
		public const ushort MGMT_TLV_TYPE_NODE_SWITCH_CAP = 0x629;

		/** @brief Node Tx Power type code. */
		public const ushort MGMT_TLV_TYPE_TX_POWER_LEVEL = 0x62A;

		/** @brief Node Tx Modulation Coding type code. */
		public const ushort MGMT_TLV_TYPE_TX_MCS = 0x62B;

		/** @brief Node Rx Power type code. */
		public const ushort MGMT_TLV_TYPE_RX_POWER_LEVEL = 0x62C;

		/** @brief Node Rx Modulation Coding type code. */
		public const ushort MGMT_TLV_TYPE_RX_MCS = 0x62D;

		/** @brief Physical Communication SNR level type code. */
		public const ushort MGMT_TLV_TYPE_PHY_COMM_SNR = 0x62E;

		/** @brief Physical Communication Transmission Power type code. */
		public const ushort MGMT_TLV_TYPE_PHY_COMM_TX_PWR_MOD = 0x62F;

		/** @brief Physical Communication Transmission Modulation type code. */
		public const ushort MGMT_TLV_TYPE_PHY_COMM_TX_COD_MOD = 0x640;

		/** @brief Physical Communication Reception Modulation type code. */
		public const ushort MGMT_TLV_TYPE_PHY_COMM_RX_COD_MOD = 0x641;

		/** @brief Physical Transmission gain attenuation type code. */
		public const ushort MGMT_TLV_TYPE_PHY_TX_GAIN_ATTN = 0x651;

		/** @brief Physical Transmission PGA attenuation type code. */
		public const ushort MGMT_TLV_TYPE_PHY_TX_PGA_ATTN = 0x652;

		/** @brief ALV maximum TX count type code. */
		public const ushort MGMT_TLV_TYPE_ALV_MAX_TX_CNT = 0x653;

		/** @brief ALV per-hop maximum TX time type code. */
		public const ushort MGMT_TLV_TYPE_ALV_PER_HOP_MAX_TX_TIME = 0x654;

		/** @brief ALV parameter type code. */
		public const ushort MGMT_TLV_TYPE_ALV_PARAMS = 0x655;

		/** @brief Subtree terminal node count type code. */
		public const ushort MGMT_TLV_TYPE_SUB_TREE_TERMINAL_COUNT = 0x660;

		/** @brief Subtree switch node count type code. */
		public const ushort MGMT_TLV_TYPE_SUB_TREE_SWITCH_COUNT = 0x661;

		/** @brief Event type code. */
		public const ushort MGMT_TLV_TYPE_EVENT = 0x900;

		/** @brief Event ID type code. */
		public const ushort MGMT_TLV_TYPE_EVENT_ID = 0x901;

		/** @brief Event nr type code. */
		public const ushort MGMT_TLV_TYPE_EVENT_NR = 0x902;

		/** @brief Event specific information type code. */
		public const ushort MGMT_TLV_TYPE_EVENT_SPECIFIC_INFO = 0x903;
		
		/**@}*/
		
		/**@defgroup mgmt_tlv_len Management TLV Value Length
		* @{ */
		
		/* Length of the TLV value field of beacon frequency TLV. */
		public const ushort MGMT_BCN_FREQ_TLV_LEN           = 6;

		/* Length of the TLV value field of beacon slot TLV. */
		public const ushort MGMT_BCN_SLOT_TLV_LEN           = 6;

		/* Length of the TLV value field of beacon frame seq number TLV. */
		public const ushort MGMT_BCN_FRAME_SEQ_NR_TLV_LEN   = 6;

		/* Length of the TLV value field of result TLV. */
		public const ushort MGMT_RESULT_TLV_LEN             = 6;

		/* Length of the TLV value field of the LNID TLV. */
		public const ushort MGMT_NODE_LNID_TLV_LEN          = 6;
		  
		/* Length of the TLV value field of the LSID TLV. */
		public const ushort MGMT_NODE_LSID_TLV_LEN          = 6;

		/* Length of the TLV value field of the SID TLV. */
		public const ushort MGMT_NODE_SID_TLV_LEN           = 6;

		/* Length of the TLV value field of the EUI-48 TLV. */
		public const ushort MGMT_NODE_EUI_48_TLV_LEN        = 10;

		/* Node Level Length. */
		public const ushort MGMT_NODE_LEVEL_TLV_LEN         = 6;

		/* NID Length. */
		public const ushort MGMT_NID_TLV_LEN                = 8;

		/* LCID Length. */
		public const ushort MGMT_CONN_LCID_TLV_LEN          = 6;

		/* CS Type Length. */
		public const ushort MGMT_CONN_CS_TYPE_TLV_LEN       = 6;

		/* Handle Length. */
		public const ushort MGMT_CONN_HNDL_TLV_LEN          = 8;

		/* KA Timeout Length. */
		public const ushort MGMT_KA_TMO_TLV_LEN             = 6;

		/* PAGE_SZ TLV length. */
		public const ushort MGMT_PAGE_SZ_TLV_LEN            = 6;

		/* Image CRC TLV length. */
		public const ushort MGMT_IMAGE_CRC_TLV_LEN          = 8;

		/* IMAGE_SZ TLV length. */
		public const ushort MGMT_IMAGE_SZ_TLV_LEN           = 8;

		/* Image page count TLV length. */
		public const ushort MGMT_IMAGE_PAGE_CNT_TLV_LEN     = 6;

		/* Page sent count TLV length. */
		public const ushort MGMT_PAGE_SENT_CNT_TLV_LEN      = 8;

		/* Device 61334-4-32 address TLV length. */
		public const ushort MGMT_DEV_61334_4_32_ADDR_TLV_LEN = 6;

		/* Active node list TLV min length. */
		public const ushort MGMT_ACTIVE_NODE_INFO_LIST_TLV_MIN_LEN = 4;

		/* Active node TLV max length. */
		public const ushort MGMT_ACTIVE_NODE_INFO_TLV_MAX_LEN = (64 + 17);
		
		/* Restart time TLV length. */
		public const byte MGMT_RESTART_TIME_TLV_LEN                 = 4;

		/* Safety time TLV length. */
		public const byte MGMT_SAFETY_TIME_TLV_LEN                  = 4;
		
		/* Status TLV length. */
		public const byte MGMT_STATUS_TLV_LEN                       = 6;

		/* Attribute ID TLV length. */
		public const byte MGMT_ATTR_ID_TLV_LEN                      = 6;

		/* Attribute index TLV length. */
		public const byte MGMT_ATTR_INDEX_TLV_LEN                   = 6;

		/* Event ID TLV length. */
		public const byte MGMT_EVENT_ID_TLV_LEN                     = 6;

		/* EventNr TLV length. */
		public const byte MGMT_EVENT_NR_TLV_LEN                     = 8;

		/* Time TLV min length. */
		public const byte MGMT_TIME_TLV_MIN_LEN                     = 4;

		/* Event specific info TLV min length. */
		public const byte MGMT_EVT_SPECIFIC_INFO_TLV_MIN_LEN        = 4;
		
		/* Connection ARQ info TLV length. */
		public const byte MGMT_CONN_ARQ_INFO_TLV_LEN                = 6;
		
		/* MC group member count TLV length. */
		public const byte MGMT_MC_GP_MEMBER_CNT_TLV_LEN             = 6;

		/* Node terminal capabilities TLV length. */
		public const byte MGMT_NODE_TERMINAL_CAP_TLV_LEN            = 6;
		
		/* Node switch capabilities TLV length. */
		public const byte MGMT_NODE_SWITCH_CAP_TLV_LEN              = 6;
		
		/* Node type TLV length. */
		public const byte MGMT_NODE_TYPE_TLV_LEN                    = 6;

		/* Node Tx power level TLV length. */
		public const byte MGMT_TX_POWER_LEVEL_TLV_LEN               = 6;

		/* Node Tx modulation level TLV length. */
		public const byte MGMT_TX_MCS_TLV_LEN                       = 6;

		/* Node Rx power level TLV length. */
		public const byte MGMT_RX_POWER_LEVEL_TLV_LEN               = 6;

		/* Node Rx modulation level TLV length. */
		public const byte MGMT_RX_MCS_TLV_LEN                       = 6;

		/* Physical communication SNR TLV length. */
		public const byte MGMT_PHY_COMM_SNR_TLV_LEN                 = 6;

		/* Physical communication Tx power TLV length. */
		public const byte MGMT_PHY_COMM_TX_PWR_MOD_TLV_LEN          = 6;

		/* Physical communication Tx modulation TLV length. */
		public const byte MGMT_PHY_COMM_TX_COD_MOD_TLV_LEN          = 6;

		/* Physical communication Rx modulation TLV length. */
		public const byte MGMT_PHY_COMM_RX_COD_MOD_TLV_LEN          = 6;

		/* Physical transmission parameters TLV Length.*/
		public const byte MGMT_PHY_TX_GAIN_ATTN_LEN                 = 6;

		/* Physical transmission parameters TLV Length.*/
		public const byte MGMT_PHY_TX_PGA_ATTN_LEN                  = 6;
		
		/* ALV maximum Tx count TLV length. */
		public const byte MGMT_ALV_MAX_TX_CNT_TLV_LEN               = 6;

		/* ALV per-hop maximum Tx time TLV length. */
		public const byte MGMT_ALV_PER_HOP_MAX_TX_TIME_TLV_LEN      = 6;

		/* ALV parameters TLV length. */
		public const byte MGMT_ALV_PARAMS_TLV_LEN                   = 16;

		/* Subtree terminal node count TLV length. */
		public const byte MGMT_SUB_TREE_TERMINAL_COUNT_TLV_LEN      = 6;

		/* Subtree switch node count TLV length. */
		public const byte MGMT_SUB_TREE_SWITCH_COUNT_TLV_LEN        = 6;
		
		/**@}*/

		/*G3 PHY management messages TLVs */   
		
		public const ushort	MGMT_TLV_TYPE_G3_NODE_SHRT_ADDR		= 0x700;
		/// <summary>
		/// From here on the G3 TLV type codes are ushort values written big-endian into the 2-byte
		/// TLV type field. Node statistics take the 0x700 range, away from the 0x600 node-attribute
		/// codes and the 0x900 event codes.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_EXT_ADDR		= 0x701;
		/// <summary>
		/// Attach and detach counters come in total/success pairs with the same value width, so the
		/// two counts can be compared directly.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_TOTAL_ATTACH	= 0x702;
		/// <summary>
		/// This matches MGMT_NODE_SUCCESS_ATTACH_TLV_LEN, which has the same 6-byte total as the
		/// total-attach TLV.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_SUCCESS_ATTACH= 0x703;
		/// <summary>
		/// Detach counters follow the attach pair, with codes one apart.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_TOTAL_DETACH	= 0x704;
		/// <summary>
		/// This matches MGMT_NODE_SUCCESS_DETACH_TLV_LEN.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_SUCCESS_DETACH= 0x705;
		/// <summary>
		/// The packet and byte counters carry 4-byte values, as their 8-byte lengths below show.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_PKT_SENT		= 0x706;
		public const ushort	MGMT_TLV_TYPE_G3_NODE_PKT_RCVD		= 0x707;
		public const ushort	MGMT_TLV_TYPE_G3_NODE_BYTE_SENT		= 0x708;
		public const ushort	MGMT_TLV_TYPE_G3_NODE_BYTE_RCVD		= 0x709;
		/// <summary>
		/// The round-trip time has the same 8-byte total length as the counters.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_RND_TRP_TIME	= 0x70A;
		/// <summary>
		/// The path TLV has a fixed length, MGMT_NODE_PATH_TLV_LEN. A longer path reported by the
		/// device would not match this constant.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_NODE_PATH			= 0x70B;
		   
		/// <summary>
		/// The PAN and data-session TLV codes take the 0x800 range, separate from the per-node
		/// 0x700 codes.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_PAN_ID				= 0x800;
		/// <summary>
		/// The session ID is carried in an 8-byte TLV, which is 4 header bytes plus 4 value bytes.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_ID		= 0x801;
		/// <summary>
		/// The statistics TLV uses the single fixed total MGMT_DATA_SESS_STATS_TLV_LEN rather than
		/// a minimum length.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_STATS	= 0x802;
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_PKT_CNT	= 0x803;
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_PKT_SIZE	= 0x804;
		/// <summary>
		/// The inter-packet delay has a 6-byte total, so its value is 2 bytes.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_INTR_PKT_DLY		= 0x805;
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_PKT_SENT			= 0x806;
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_PKT_RCVD			= 0x807;
		/// <summary>
		/// The session round-trip time code ends this range at 0x808.
		/// </summary>
		public const ushort	MGMT_TLV_TYPE_G3_DATA_SESS_RND_TRP_TIME			= 0x808;
	  
		/// <summary>
		/// These G3 lengths are whole-TLV totals that include the 4-byte MGMT_TLV_HDR_LEN. For
		/// example, 0x06 = 4 + a 2-byte short address.
		/// </summary>
		public const byte	MGMT_NODE_SHRT_ADDR_TLV_LEN			= 0x06;
		/// <summary>
		/// 0x0C = 12 = 4 header bytes + an 8-byte extended address.
		/// </summary>
		public const byte	MGMT_NODE_EXT_ADDR_TLV_LEN			= 0x0C;
		/// <summary>
		/// 6 = 4 + a 2-byte count, the same for all four attach and detach counters.
		/// </summary>
		public const byte	MGMT_NODE_TOTAL_ATTACH_TLV_LEN		= 0x06;
		public const byte	MGMT_NODE_SUCCESS_ATTACH_TLV_LEN	= 0x06;
		public const byte	MGMT_NODE_TOTAL_DETACH_TLV_LEN		= 0x06;
		public const byte	MGMT_NODE_SUCCESS_DETACH_TLV_LEN	= 0x06;
		/// <summary>
		/// 8 = 4 + a 4-byte counter, the same for the sent/received packet and byte counters.
		/// </summary>
		public const byte	MGMT_NODE_PKT_SENT_TLV_LEN			= 0x08;
		public const byte	MGMT_NODE_PKT_RCVD_TLV_LEN			= 0x08;
		public const byte	MGMT_NODE_BYTE_SENT_TLV_LEN			= 0x08;
		public const byte	MGMT_NODE_BYTE_RCVD_TLV_LEN			= 0x08;
		/// <summary>
		/// 8 = 4 + a 4-byte round-trip time.
		/// </summary>
		public const byte	MGMT_NODE_RND_TRP_TIME_TLV_LEN		= 0x08;
		/// <summary>
		/// 0x16 = 22 = 4 header bytes + an 18-byte path value.
		/// </summary>
		public const byte	MGMT_NODE_PATH_TLV_LEN				= 0x16;
		   
		/// <summary>
		/// 6 = 4 + a 2-byte PAN ID.
		/// </summary>
		public const byte	MGMT_PAN_ID_TLV_LEN					= 0x06;
		/// <summary>
		/// 8 = 4 + a 4-byte session ID.
		/// </summary>
		public const byte	MGMT_DATA_SESS_ID_TLV_LEN			= 0x08;
		public const byte	MGMT_DATA_SESS_PKT_CNT_TLV_LEN		= 0x08;
		/// <summary>
		/// The packet size and inter-packet delay both give 6 = 4 + 2-byte values.
		/// </summary>
		public const byte	MGMT_DATA_SESS_PKT_SIZE_TLV_LEN		= 0x06;
		public const byte	MGMT_DATA_SESS_INTR_PKT_DLY_TLV_LEN	= 0x06;
		public const byte	MGMT_DATA_SESS_PKT_SENT_TLV_LEN		= 0x08;
		public const byte	MGMT_DATA_SESS_PKT_RCVD_TLV_LEN		= 0x08;
		public const byte	MGMT_DATA_SESS_RND_TRP_TIME_TLV_LEN	= 0x08;
		/// <summary>
		/// 0x3E = 62 = 4 header bytes + 58 bytes of statistics.
		/// </summary>
		public const byte	MGMT_DATA_SESS_STATS_TLV_LEN		= 0x3E;
		
		/* Active node TLV max length. */
		public const byte	MGMT_ACTIVE_NODE_INFO_TLV_MAX_LEN_G3 = 108;

		/** @brief Management command execution result code. */
		public const byte MGMT_RSLT_CODE_SUCCESS                    = 0x00;

		/** @brief No active nodes exist to perform the requested operation. */
		public const byte MGMT_RSLT_CODE_NO_ACTIVE_NODES            = 0x01;

		/** @brief File to be uploaded into remote node is corrupt. */
		public const byte MGMT_RSLT_CODE_BAD_FILE                   = 0x02;

		/** @brief Invalid LCID. */
		public const byte MGMT_RSLT_CODE_INVALID_LCID               = 0x03;

		/** @brief Invalid handle. */
		public const byte MGMT_RSLT_CODE_INVALID_HANDLE             = 0x04;
		
		/** @brief Invalid LNID. */
		public const byte MGMT_RSLT_CODE_INVALID_LNID               = 0x05;

		/** @brief Invalid SID. */
		public const byte MGMT_RSLT_CODE_INVALID_SID                = 0x06;

		/** @brief Invalid EUI-48 MAC Address. */
		public const byte MGMT_RSLT_CODE_INVALID_EUI_48             = 0x07;
		
		/**@}*/
		
		/**@}*/
		
		/**@}*/
	  
		/** @brief Direction bit (bit 7) in the flags byte */
		public const byte MSG_HDR_DIRECTION_BIT         = 7;

		/** @brief Solicited bit (bit 6) in the flags byte */
		public const byte MSG_HDR_SOL_BIT               = 6;

		/** @brief Standard bit (bit 5) in the flags byte */
		public const byte MSG_HDR_STD_BIT               = 5;

		/** @brief Solicited response */
		public const byte SOLICITED_RESP                = 0;

		/** @brief Unsolicited message */
		public const byte UNSOLICITED_MSG               = 1;

		/* Standard value */
		public const byte MSG_STD_PRIME                 = 0;
		/// <summary>
		/// Written into the standard bit (bit 5) of the flags byte. For example, an unsolicited G3
		/// message with the direction bit clear gives flags (1 &lt;&lt; 6) | (1 &lt;&lt; 5) = 0x60.
		/// </summary>
		public const byte MSG_STD_G3                    = 1;

		/** @brief Message type field length in byte. */
		public const byte MSG_HDR_TYPE_FIELD_LEN        = 1;

		/** @brief Message type field offset in bytes from the beginning of the message. */
		public const byte MSG_HDR_TYPE_FIELD_OFF        = 0x00;

		/** @brief Flags field length in byte. */
		public const byte MSG_HDR_FLAGS_FIELD_LEN       = 1;

		/** @brief Flags field offset in bytes from the beginning of the message. */
		public const byte MSG_HDR_FLAGS_FIELD_OFF       = 0x01;

		/** @brief Payload length field length in byte. */
		public const byte MSG_HDR_PYLD_LEN_FIELD_LEN    = 0x02;

		/** @brief Payload length field high byte offset in bytes from the beginning of the message. */
		public const byte MSG_HDR_PYLD_LEN_HIGH_FIELD_OFF = 0x02;

		/** @brief Payload length field low byte offset in bytes from the beginning of the message. */
		public const byte MSG_HDR_PYLD_LEN_LOW_FIELD_OFF = 0x03;

		/** @brief Management message header length. */
		public const byte MSG_HDR_LEN = 4;

		/** @brief TLV type field length in byte. */
		public const byte TLV_TYPE_FIELD_LEN            = 0x02;

		/** @brief TLV value length field length in byte. */
		public const byte TLV_LEN_FIELD_LEN             = 0x02;

		/** @brief Length of TLV header - sum of lengths of TLV type and length fields. */
		public const byte TLV_HDR_LEN                   = (TLV_TYPE_FIELD_LEN + TLV_LEN_FIELD_LEN);

		/** @brief TLV type field offset in bytes from the beginning of the message. */
		public const byte TLV_TYPE_FIELD_OFF            = 0x00;

		/** @brief TLV value length field offset in bytes from the beginning of the message. */
		public const byte TLV_LEN_FIELD_OFF             = 0x02;

		/** @brief Message type field length in byte. */
		public const byte DC_API_MSG_HDR_TYPE_FIELD_LEN        = 1;

		/** @brief Message type field offset in bytes from the beginning of the message. */
		public const byte DC_API_MSG_HDR_TYPE_FIELD_OFF        = 0x00;

		/** @brief Flags field length in byte. */
		public const byte DC_API_MSG_HDR_FLAGS_FIELD_LEN       = 1;

		/** @brief Flags field offset in bytes from the beginning of the message. */
		public const byte DC_API_MSG_HDR_FLAGS_FIELD_OFF       = 0x01;

		/** @brief Payload length field length in byte. */
		public const byte DC_API_MSG_HDR_PYLD_LEN_FIELD_LEN    = 0x02;

		/** @brief Payload length field high byte offset in bytes from the beginning of the message. */
		public const byte DC_API_MSG_HDR_PYLD_LEN_HIGH_FIELD_OFF= 0x02;

		/** @brief Payload length field low byte offset in bytes from the beginning of the message. */
		public const byte DC_API_MSG_HDR_PYLD_LEN_LOW_FIELD_OFF = 0x03;

		/* Direction bit (bit 7) in the flags byte */
		public const byte DC_API_MSG_HDR_DIRECTION_BIT         = 7;

		/* Solicited bit (bit 6) in the flags byte */
		public const byte DC_API_MSG_HDR_SOL_BIT               = 6;

		/* Standard bit (bit 5) in the flags byte */
		public const byte DC_API_MSG_HDR_STD_BIT               = 5;
		
		/* Solicited response */
		public const byte DC_API_SOLICITED_RESP         		= 0;

		/* Unsolicited message */
		public const byte DC_API_UNSOLICITED_MSG        		= 1;

		/* Standard value */
		public const byte DC_API_MSG_STD_PRIME        			= 0;
		/// <summary>
		/// This has the same meaning as MSG_STD_G3. Unlike the MGMT TLV lengths, the DC_API TLV
		/// lengths below are built from TLV_HDR_LEN plus the value length; for example,
		/// DC_API_TRX_HNDL_TLV_LEN = 4 + 4 = 8.
		/// </summary>
		public const byte DC_API_MSG_STD_G3        				= 1;

		/* IEC 61334-4_32 message type definitions. */

		/* IEC 61334-4_32 LLC data request to the UPL. */
		public const byte IEC_61334_4_32_LLC_DATA_REQ           = 0x10;

		/* IEC 61334-4_32 LLC data confirm from the UPL. */
		public const byte IEC_61334_4_32_LLC_DATA_CNFRM         = 0x11;

		/* IEC 61334-4_32 LLC data indication from the UPL. */
		public const byte IEC_61334_4_32_LLC_DATA_IND           = 0x12;

		/* IEC 61334-4_32 LLC reply request to the UPL. */
		public const byte IEC_61334_4_32_LLC_REPLY_REQ          = 0x13;

		/* IEC 61334-4_32 LLC reply confirm from the UPL. */
		public const byte IEC_61334_4_32_LLC_REPLY_CNFRM        = 0x14;

		/* IEC 61334-4_32 LLC reply indication from the UPL. */
		public const byte IEC_61334_4_32_LLC_REPLY_IND          = 0x15;

		/* IEC 61334-4_32 LLC update reply request to the URL. */
		public const byte IEC_61334_4_32_LLC_UPDATE_REPLY_REQ   = 0x16;

		/* IEC 61334-4_32 LLC update reply confirm from the URL. */
		public const byte IEC_61334_4_32_LLC_UPDATE_REPLY_CNFRM = 0x17;

		/* IEC 61334-4_32 LLC update reply indication from the URL. */
		public const byte IEC_61334_4_32_LLC_UPDATE_REPLY_IND   = 0x18;

		/* IEC 61334-4_32 LLC broadcast request to the UPL. */
		public const byte IEC_61334_4_32_LLC_BROADCAST_REQ      = 0x19;

		/* IEC 61334-4_32 LLC bind SAP request to the layer. */
		public const byte IEC_61334_4_32_LLC_BIND_SAP           = 0x20;

		/* IEC 61334-4_32 LLC bind SAP confirm from the layer */
		public const byte IEC_61334_4_32_LLC_BIND_SAP_CNFRM     = 0x21;
		
		/* Data_Concentrator_API message TLVs.
		 *
		 * TLV structure:
		 *
		 *  +------------+                        ------ Offset = 0x00
		 *  | Type       | Byte 0
		 *  +------------+
		 *  | Type       | Byte 1
		 *  +------------+
		 *  | Length     | Byte 2
		 *  +------------+
		 *  | Length     | Byte 3
		 *  +------------+                        ------ Offset = 0x04 (Same as TLV header length)
		 *  |            |
		 *  |            |
		 *  |            | 
		 *  |   Value    | Bytes 4 to (Length - 1)     
		 *  |            |
		 *  |            |
		 *  |            |
		 *  +------------+
		 */

		/** @brief Destiantion SAP type code. */
		public const ushort DC_API_TLV_TYPE_DSAP                = 0x0200;

		/** @brief Source SAP type code. */
		public const ushort DC_API_TLV_TYPE_SSAP                = 0x0201;

		/** @brief SAP type code. */
		public const ushort DC_API_TLV_TYPE_SAP                 = 0x0202;

		/** @brief Destiantion address type code. */
		public const ushort DC_API_TLV_TYPE_DADDR               = 0x0210;

		/** @brief Source address type code. */
		public const ushort DC_API_TLV_TYPE_SADDR               = 0x0211;

		/** @brief SDU data type code. */
		public const ushort DC_API_TLV_TYPE_SDU                 = 0x0220;

		/** @brief Link class type code. */
		public const ushort DC_API_TLV_TYPE_LINK_CLASS          = 0x0230;

		/** @brief Status type code. */
		public const ushort DC_API_TLV_TYPE_STATUS              = 0x0240;

		/** @brief Length type code. */
		public const ushort DC_API_TLV_TYPE_LENGTH              = 0x0250;

		/** @brief Service class type code. */
		public const ushort DC_API_TLV_TYPE_SERVICE_CLASS       = 0x0260;

		/** @brief Transaction handle type code. */
		public const ushort DC_API_TLV_TYPE_TRX_HNDL            = 0x0270;

		/** @brief Parameters type code. */
		public const ushort DC_API_TLV_TYPE_PARAMS              = 0x0280;

		/* Destination SAP TLV length. */
		public const byte DC_API_DSAP_TLV_VAL_LEN               = 0x02;

		/* Source SAP TLV length. */
		public const byte DC_API_SSAP_TLV_VAL_LEN               = 0x02;

		/* SAP TLV length. */
		public const byte DC_API_SAP_TLV_VAL_LEN                = 0x02;

		/* Destination address TLV length. */
		public const byte DC_API_DADDR_TLV_VAL_LEN              = 0x02;

		/* Source address TLV length. */
		public const byte DC_API_SADDR_TLV_VAL_LEN              = 0x02;

		/* Link class TLV length. */
		public const byte DC_API_LINK_CLASS_TLV_VAL_LEN         = 0x02;

		/* Status TLV length. */
		public const byte DC_API_STATUS_TLV_VAL_LEN             = 0x02;

		/* Transaction ID length. */
		public const byte DC_API_TRX_HNDL_TLV_VAL_LEN           = 0x04;

		/* Destination SAP TLV length. */
		public const byte DC_API_DSAP_TLV_LEN                   = (TLV_HDR_LEN + DC_API_DSAP_TLV_VAL_LEN);

		/* Source SAP TLV length. */
		public const byte DC_API_SSAP_TLV_LEN                   = (TLV_HDR_LEN + DC_API_SSAP_TLV_VAL_LEN);

		/* SAP TLV length. */
		public const byte DC_API_SAP_TLV_LEN                    = (TLV_HDR_LEN + DC_API_SAP_TLV_VAL_LEN);

		/* Destination address TLV length. */
		public const byte DC_API_DADDR_TLV_LEN                  = (TLV_HDR_LEN + DC_API_DADDR_TLV_VAL_LEN);

		/* Source address TLV length. */
		public const byte DC_API_SADDR_TLV_LEN                  = (TLV_HDR_LEN + DC_API_SADDR_TLV_VAL_LEN);

		/* Link class TLV length. */
		public const byte DC_API_LINK_CLASS_TLV_LEN             = (TLV_HDR_LEN + DC_API_LINK_CLASS_TLV_VAL_LEN);
		
		/* Transaction handle length. */
		public const byte DC_API_TRX_HNDL_TLV_LEN               = (TLV_HDR_LEN + DC_API_TRX_HNDL_TLV_VAL_LEN);
		
		/* Status TLV length. */
		public const byte DC_API_STATUS_TLV_LEN                 = (TLV_HDR_LEN + DC_API_STATUS_TLV_VAL_LEN);

		/* SDU TLV minimum length. */
		public const byte DC_API_SDU_TLV_MIN_LEN                = TLV_HDR_LEN;


		/* IEC 61334-4-32 LLC data confirm status code */
		/*
		 * Status 0x00: Successful transmission.
		 * Status 0x01: Transmission failed because PL TX queue is full at the moment of SDU
		 *              packet entrance into PL layers.
		 * Status 0x02: Transmission failed because of CSMA-CA fail or any other transmission
		 *              problem.
		 */

		/* Success */
		public const byte CONF_STATUS_SUCCESS                   = 0x00;

		/* Queue full */
		public const byte CONF_STATUS_QUEUE_FULL                = 0x01;

		/* Transmission failed */
		public const byte CONF_STATUS_TX_FAIL                   = 0x02;	
    }
}
