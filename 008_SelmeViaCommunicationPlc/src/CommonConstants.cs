namespace SelmeVia.Communication.Plc
{
    public struct CommonConstants
    {
        /// <summary>
        /// Upper bound on meters handled.
        /// </summary>
        public const ushort COMM_MAX_EMETERS = 4096; //if only 2 byte for ID writed then max 65536

        public const ushort COMM_ID_GLOBAL_DCU = 0; //FUP DCU ID, global address for dcu,ALL DCU

    }

}
