namespace SelmeVia.Protocols.Hdlc
{
    /// <summary>
    /// Header and frame check sequence of IEC 62056-46 / ISO 13239: CRC-16/X.25 (reflected
    /// polynomial 0x8408, initial value 0xFFFF, result complemented), two bytes low byte first.
    /// </summary>
    public static class HdlcCheckSum
    {
        /// <summary>
        /// Covers every byte of data, so the caller passes the frame from the format field on,
        /// without the opening flag. Example: "123456789" gives 0x906E, returned as 0x6E, 0x90.
        /// </summary>
        public static ByteBuffer Compute(ByteBuffer data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                        crc = (ushort)((crc >> 1) ^ 0x8408);
                    else
                        crc >>= 1;
                }
            }
            crc ^= 0xFFFF;

            ByteBuffer result = new ByteBuffer();
            result.Add((byte)crc);
            result.Add((byte)(crc >> 8));
            return (result);
        }
    }
}
