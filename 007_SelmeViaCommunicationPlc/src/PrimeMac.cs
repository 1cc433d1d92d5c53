/*
 * Plain data holder for a meter's PRIME MAC fields and EUI-48 address.
 */
namespace SelmeVia.Communication.Plc
{
    public class PrimeMac
    {
        public ushort LNID;
        public ushort SID;
        public ushort LSID;
        public byte Level;
        public ulong Eui48;        
    }
}
