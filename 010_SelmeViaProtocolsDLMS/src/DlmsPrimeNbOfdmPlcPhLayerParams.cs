/*
 * Models a DLMS/COSEM class 81 object that holds four PHY-layer statistics counters for PRIME
 * narrowband OFDM PLC, each an optional long-unsigned value. Attribute ids 2 to 5 are routed by
 * switch statements to the matching property for naming, reading and writing, and any other id
 * falls through to DlmsObject. For short-name addressing, attribute ids map to fixed offsets from
 * BaseName in steps of 8, and GetAttributeId reverses that mapping; both need BaseName to be set
 * first. A single method, reset, is listed under id 1.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Интерфейсный класс   PRIME NB OFDM PLC PHY Layer Parameters. Class id 81, version 0.
    /// </summary>
    public class DlmsPrimeNbOfdmPlcPhLayerParams : DlmsObject
    {
        /// <summary>
        /// Reported through ClassId so that callers can match this object to interface class 81.
        /// </summary>
        public const ushort CLASS_ID = 81;
        public const sbyte PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID = 2;
        public const sbyte PHY_STATS_CRC_FAIL_COUNT_ATTR_ID = 3;
        public const sbyte PHY_STATS_TX_DROP_COUNT_ATTR_ID = 4;
        public const sbyte PHY_STATS_RX_DROP_ATTR_ID = 5;
        /// <summary>
        /// Method ids are numbered apart from attribute ids, so this 1 is the id returned by
        /// GetMethodIds and named by GetMethodName.
        /// </summary>
        public const sbyte RESET_ID = 1;

        /// <summary>
        /// Leaves all four counters null until they are set.
        /// </summary>
        public DlmsPrimeNbOfdmPlcPhLayerParams()
            : base()
        {
        }


        public DlmsPrimeNbOfdmPlcPhLayerParams(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
        }

        /// <summary>
        /// Supplies the BaseName that the short-name mapping below needs; without it those methods
        /// throw.
        /// </summary>
        public DlmsPrimeNbOfdmPlcPhLayerParams(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        /// <summary>
        /// Attribute 2
        /// </summary>
        public DlmsTypeLongUnsigned? PhyStatsCrcIncorrectCount { get; set; }
        /// <summary>
        /// Attribute 3
        /// </summary>
        public DlmsTypeLongUnsigned? PhyStatsCrcFailCount { get; set; }
        /// <summary>
        /// Attribute 4
        /// </summary>
        public DlmsTypeLongUnsigned? PhyStatsTxDropCount { get; set; }
        /// <summary>
        /// Attribute 5
        /// </summary>
        public DlmsTypeLongUnsigned? PhyStatsRxDropCount { get; set; }

        public override ushort ClassId { get { return CLASS_ID; } }

        /// <summary>
        /// Only version 0 is accepted; any other version returns false.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }

        public override int LastAttributeId
        {
            get
            {
                // The highest attribute id reported is 5, the rx drop counter.
                return PHY_STATS_RX_DROP_ATTR_ID;
            }
        }

        /// <summary>
        /// Returns the snake_case attribute names for ids 2 to 5; other ids, including 1, are
        /// resolved by the base class.
        /// </summary>
        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID:
                    return "phy_stats_crc_incorrect_count";
                case PHY_STATS_CRC_FAIL_COUNT_ATTR_ID:
                    return "phy_stats_crc_fail_count";
                case PHY_STATS_TX_DROP_COUNT_ATTR_ID:
                    return "phy_stats_tx_drop_count";
                case PHY_STATS_RX_DROP_ATTR_ID:
                    return "phy_stats_rx_drop_count";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the stored property unchanged, which is null when it was never set or was
        /// cleared.
        /// </summary>
        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID:
                    return PhyStatsCrcIncorrectCount;

                case PHY_STATS_CRC_FAIL_COUNT_ATTR_ID:
                    return PhyStatsCrcFailCount;

                case PHY_STATS_TX_DROP_COUNT_ATTR_ID:
                    return PhyStatsTxDropCount;

                case PHY_STATS_RX_DROP_ATTR_ID:
                    return PhyStatsRxDropCount;


                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// A null value clears the counter, and a DlmsTypeLongUnsigned replaces it. Any other type
        /// throws a DlmsException of kind InvalidDataFormat that names the actual type, and the
        /// property keeps its old value.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID:
                    if (value == null) PhyStatsCrcIncorrectCount = null; else if (value is DlmsTypeLongUnsigned) PhyStatsCrcIncorrectCount = (DlmsTypeLongUnsigned)value; else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PhyStatsCrcIncorrectCount.", GetType().Name, value.GetType().Name));
                    break;
                case PHY_STATS_CRC_FAIL_COUNT_ATTR_ID:
                    if (value == null) PhyStatsCrcFailCount = null; else if (value is DlmsTypeLongUnsigned) PhyStatsCrcFailCount = (DlmsTypeLongUnsigned)value; else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PhyStatsCrcFailCount.", GetType().Name, value.GetType().Name));
                    break;
                case PHY_STATS_TX_DROP_COUNT_ATTR_ID:
                    if (value == null) PhyStatsTxDropCount = null; else if (value is DlmsTypeLongUnsigned) PhyStatsTxDropCount = (DlmsTypeLongUnsigned)value; else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PhyStatsTxDropCount.", GetType().Name, value.GetType().Name));
                    break;
                case PHY_STATS_RX_DROP_ATTR_ID:
                    if (value == null) PhyStatsRxDropCount = null; else if (value is DlmsTypeLongUnsigned) PhyStatsRxDropCount = (DlmsTypeLongUnsigned)value; else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PhyStatsRxDropCount.", GetType().Name, value.GetType().Name));
                    break;
                // Ids this class does not handle, such as the logical name, are passed to
                // DlmsObject.
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Each attribute id maps to BaseName plus 8 times (id minus 1). For example, with BaseName
        /// 0x1000, attribute 3 gets 0x1010 and attribute 5 gets 0x1020.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8));
                case PHY_STATS_CRC_FAIL_COUNT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 16));
                case PHY_STATS_TX_DROP_COUNT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 24));
                case PHY_STATS_RX_DROP_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 32));
                // Id 6 follows the same 8-step pattern at offset 40.
                case 6:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 40));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // The offset is the short name minus BaseName, cast to ushort. For example, a short
            // name of 0x1018 with base 0x1000 gives 24, which selects attribute 4.
            var offset = new DlmsTypeLong((ushort)(shortName - BaseName.Value)).Value;
            switch (offset)
            {
                case 8:
                    return PHY_STATS_CRC_INCORRECT_COUNT_ATTR_ID;
                case 16:
                    return PHY_STATS_CRC_FAIL_COUNT_ATTR_ID;
                case 24:
                    return PHY_STATS_TX_DROP_COUNT_ATTR_ID;
                case 32:
                    return PHY_STATS_RX_DROP_ATTR_ID;
                case 40:
                    return 6;
            }
            // Offsets not in the switch, such as 0, are resolved by the base class.
            return base.GetAttributeId(shortName);
        }

        /// <summary>
        /// Lists reset as the only method id exposed by this class.
        /// </summary>
        public override sbyte[] GetMethodIds()
        {
            return new sbyte[] { RESET_ID };
        }

        /// <summary>
        /// Names only method 1 as reset; any other id is passed to the base class.
        /// </summary>
        public override string GetMethodName(sbyte methodId)
        {
            const sbyte RESET_ID = 1;

            switch (methodId)
            {
                case RESET_ID:
                    return "reset";
            }
            return base.GetMethodName(methodId);
        }
    }
}
