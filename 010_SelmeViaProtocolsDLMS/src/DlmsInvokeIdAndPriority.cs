/*
 * Packs and unpacks the DLMS invoke-id-and-priority byte. Bits 0 to 3 carry the invoke id, bit 6
 * marks the confirmed service class and bit 7 marks high priority, while Create leaves bits 4 and
 * 5 clear. Example: id 5, confirmed and high priority give 0x05 | 0x40 | 0x80 = 0xC5.
 */
namespace SelmeVia.Protocols.DLMS
{
    public static class DlmsInvokeIdAndPriority
    {
        public static byte Create(byte invokeIdMask, bool serviceClassConfirmed, bool highPriority)
        {
            byte idAndPriority = (byte)(invokeIdMask & 0x0F);
            
            if (serviceClassConfirmed)
                idAndPriority |= 0x40;

            if (highPriority)
                idAndPriority |= 0x80;

            return idAndPriority;
        }

        public static void Parse(byte invokeIdAndPriority, out byte invokeIdMask, out bool serviceClassConfirmed, out bool highPriority)
        {
            invokeIdMask = (byte)(invokeIdAndPriority & 0x0F);
            serviceClassConfirmed = (invokeIdAndPriority & 0x40) == 0x40;
            highPriority = (invokeIdAndPriority & 0x80) == 0x80;
        }
    }
}
