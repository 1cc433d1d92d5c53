/*
 * Holds a 32-bit counter and converts it to and from four bytes. CreateRawData takes
 * BitConverter's native-order bytes and swaps them on little-endian machines. Parse reads four
 * bytes high byte first through Frame.GetUintValue and advances index by 4, so 00 00 00 01 parses
 * as 1.
 */
using System;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// DLMS frame encoder/decoder for counter values (e.g. FC tag)
    /// </summary>
    public class FrameCounter
    {
        public const int DATA_LENGTH = 4;
        public uint CounterVaule
        {
            get;
            set;
        }

        public ByteBuffer CreateRawData()
        {
            return CreateRawData(this.CounterVaule);
        }

        public static ByteBuffer CreateRawData(uint value)
        {
            ByteBuffer data = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                data.Swap();

            return data;
        }

        public static FrameCounter Parse(ByteBuffer data, ref int index)
        {
            FrameCounter fc = new FrameCounter()
            {
                CounterVaule = Frame.GetUintValue(data, ref index),
            };

            return fc;
        }

    }
}
