namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Protection mode of a communication port (locked, locked on failure, unlocked).
    /// </summary>
    public class DlmsTypeProtectionMode : DlmsTypeEnum
    {
        public DlmsTypeProtectionMode()
        {
        }

        public DlmsTypeProtectionMode(byte value)
            : base(value)
        {
        }
    }
}
