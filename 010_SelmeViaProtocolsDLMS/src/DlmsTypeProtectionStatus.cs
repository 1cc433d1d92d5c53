namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Protection status of a communication port (unlocked, temporarily locked, locked).
    /// </summary>
    public class DlmsTypeProtectionStatus : DlmsTypeEnum
    {
        public DlmsTypeProtectionStatus()
        {
        }

        public DlmsTypeProtectionStatus(byte value)
            : base(value)
        {
        }
    }
}
