namespace SelmeVia.Communication.Plc
{
    public enum ApiMgmAtrAction
    {
        /// <summary>
        /// Numeric values are exchanged with the driver.
        /// </summary>
        DLCD_MGMT_ATTRACT_GET = 0,  //!< MGMT get attributes action (from driver)
        DLCD_MGMT_ATTRACT_SET       //!< MGMT set attributes action (from driver)
    }
}
