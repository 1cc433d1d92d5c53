/*
 * Builds and checks the two-byte format field of an HDLC type 3 frame. That field holds a top
 * nibble of 0xA, bit 3 as the segmentation flag, and an 11-bit frame length split between the low
 * three bits of the first byte and the whole second byte.
 */
namespace SelmeVia.Protocols.Hdlc
{
    public static class HdlcFrameFormatField
    {
        public static ByteBuffer Create_Type3(bool segmentation, HdlcAddressingScheme destinationScheme, 
            HdlcAddressingScheme sourceScheme, ByteBuffer information)
        {
            ByteBuffer buffer = new ByteBuffer();

            // frame format        
            ushort length = (ushort)(2 + (int)destinationScheme + (int)sourceScheme + 1 + 2); // format field + client and server address + control field + header checksum
            if (information is not null && information.Count != 0)
                length += (ushort)(information.Count + 2); // + length of information + checksum
            byte value = 0xA0;
            if (segmentation)
                value |= 0x08;
            value |= (byte)((length >> 8) & 0x07);
            buffer.Add(value);
            value = (byte)(length & 0xFF);
            buffer.Add(value);
            
            return (buffer);
        }

        public static void Parse_Type3(ByteBuffer rawData, out bool segmentation, out ushort length)
        {
            if (!Check_Type3(rawData))
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcFrameFormatField.Parse_Type3: HDLC format field of frame type 3 expected.");

            segmentation = ((rawData[0] & 0x08) == 0x08);

            length = (ushort)(((rawData[0] & 0x07) << 8) | rawData[1]);
        }

        public static bool Check_Type3(ByteBuffer rawData)
        {
            if (rawData is null)
                return (false);

            if (rawData.Count != 2)
                return (false);

            // Only the type nibble is checked; the segmentation bit and the length are accepted as
            // they are.
            if ((rawData[0] >> 4) != 0xA)
                return (false);

            return (true);
        }
    }
}
