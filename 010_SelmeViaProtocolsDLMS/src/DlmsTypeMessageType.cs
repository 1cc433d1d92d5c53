namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Message type of a push (A-XDR encoded xDLMS APDU, XML encoded APDU...).
    /// </summary>
    public class DlmsTypeMessageType : DlmsTypeEnum
    {
        public DlmsTypeMessageType()
        {
        }

        public DlmsTypeMessageType(byte value)
            : base(value)
        {
        }
    }
}
