namespace SelmeVia.Communication.Plc
{
    public enum ApiMgmDriverProtocol
    {
        /// <summary>
        /// Numeric values are exchanged with the driver.
        /// </summary>
        DLCD_MGMT_PROTO_NONE = 0,      //!< protocol ID set to none
        DLCD_MGMT_PROTO_PRIME,         //!< PRIME protocol set
        DLCD_MGMT_PROTO_G3             //!< G3 protocol set
    }
}
