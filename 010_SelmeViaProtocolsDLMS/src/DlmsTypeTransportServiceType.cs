namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Transport service of a push (TCP, UDP, SMS, HDLC...).
    /// </summary>
    public class DlmsTypeTransportServiceType : DlmsTypeEnum
    {
        public DlmsTypeTransportServiceType()
        {
        }

        public DlmsTypeTransportServiceType(byte value)
            : base(value)
        {
        }
    }
}
