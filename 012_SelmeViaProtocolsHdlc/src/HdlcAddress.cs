/*
 * Encodes and decodes the address field of an HDLC frame, where an address is an upper and a lower
 * value packed into one, two or four bytes. Each byte carries seven address bits shifted left by
 * one. Bit 0 is set only on the final byte, which is how GetNextAddress finds where an address
 * ends in a raw stream. Parse turns such a slice back into a scheme and two values, and an
 * HdlcAddress instance keeps the decoded values and re-encodes them through Create whenever raw
 * bytes are asked for.
 */
using System;

namespace SelmeVia.Protocols.Hdlc
{
    public class HdlcAddress : IEquatable<HdlcAddress>
    {
        /// <summary>
        /// Other code uses the numeric value of this scheme as the encoded address length in bytes,
        /// for example when stepping over an address in a frame.
        /// </summary>
        private HdlcAddressingScheme _Scheme;
        private ushort _UpperAddress; // destination address or logical SAP address
        private ushort _LowerAddress; // source address or physical address

        /// <summary>
        /// Writes the upper part first, then the lower part. In FourByte each part becomes a high
        /// byte from bits 7-13 and a low byte from bits 0-6, TwoByte keeps only bits 0-6 of each
        /// part, and OneByte writes only the upper part's bits 0-6. Higher bits are dropped, not
        /// rejected.
        /// </summary>
        public static ByteBuffer Create(HdlcAddressingScheme scheme, ushort upperAddress, ushort lowerAddress)
        {
            ByteBuffer rawData = new ByteBuffer();
            byte value;
                    
            // upper address high
            if (scheme == HdlcAddressingScheme.FourByte)
            {
                value = (byte)(upperAddress >> 7);
                value <<= 1;
                rawData.Add(value);
            }

            // upper address low
            value = (byte)upperAddress;
            // The shift makes room for the end-of-address bit and pushes out bit 7 of the cast
            // byte, so only seven bits of the value survive.
            value <<= 1;
            rawData.Add(value);

            // lower address high
            if (scheme == HdlcAddressingScheme.FourByte)
            {
                value = (byte)(lowerAddress >> 7);
                value <<= 1;
                rawData.Add(value);
            }

            // lower address low
            if (scheme == HdlcAddressingScheme.FourByte || scheme == HdlcAddressingScheme.TwoByte)
            {
                value = (byte)lowerAddress;
                value <<= 1;
                rawData.Add(value);
            }

            // Marks the last byte as the end of the address. Example: TwoByte with upper 1 and
            // lower 0x10 gives 0x02, 0x21, and OneByte with upper 0x10 gives the single byte 0x21.
            rawData[rawData.Count - 1] = (byte)(rawData[rawData.Count - 1] | 0x01);

            return (rawData);
        }

        /// <summary>
        /// Collects bytes from the start of rawData up to and including the first byte with bit 0
        /// set, so the result is one encoded address. Empty input, or input with no such byte,
        /// throws. Lengths 3 and above 4 are rejected, which leaves 1, 2 or 4 bytes, the lengths
        /// Parse accepts.
        /// </summary>
        public static ByteBuffer GetNextAddress(ByteBuffer rawData)
        {
            if (rawData is null)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcAddress.GetNextAddress: RawData is null");

            ByteBuffer buffer = new ByteBuffer();

            int index = 0;
            while (index < rawData.Count && ((rawData[index] & 1) == 0))
            {
                buffer.Add(rawData[index]);
                index++;
            }
            if (index == rawData.Count)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcAddress.GetNextAddress: Invalid RawData length");

            buffer.Add(rawData[index]);
            
            if (buffer.Count == 3)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, $"HdlcAddress.GetNextAddress: Invalid address length ({buffer.Count})");
            if (buffer.Count > 4)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, $"HdlcAddress.GetNextAddress: Invalid address length ({buffer.Count})");

            return buffer;
        }
        
        /// <summary>
        /// Picks the scheme from the slice length alone and drops each byte's end-of-address bit
        /// with a right shift. Example: 0xFE, 0xFE, 0x02, 0x03 give upper (0x7F &lt;&lt; 7) | 0x7F
        /// = 0x3FFF and lower (0x01 &lt;&lt; 7) | 0x01 = 0x81.
        /// </summary>
        public static void Parse(ByteBuffer rawData, out HdlcAddressingScheme scheme, out ushort upperAddress, out ushort lowerAddress)
        {
            if (rawData is null)
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcAddress.Parse: RawData is null");

            if (rawData.Count == 4)
            {
                scheme = HdlcAddressingScheme.FourByte;

                byte low;

                // upper address
                byte hi = rawData[0];
                hi >>= 1;
                low = rawData[1];
                low >>= 1;
                upperAddress = (ushort)(((ushort)hi << 7) | (ushort)low);

                // lower address
                hi = rawData[2];
                hi >>= 1;
                low = rawData[3];
                low >>= 1;
                lowerAddress = (ushort)(((ushort)hi << 7) | (ushort)low);
            }
            else if (rawData.Count == 2)
            {
                scheme = HdlcAddressingScheme.TwoByte;

                byte temp;

                temp = rawData[0];
                temp >>= 1;
                upperAddress = temp;
                temp = rawData[1];
                temp >>= 1;
                lowerAddress = temp;
            }
            else if (rawData.Count == 1)
            {
                scheme = HdlcAddressingScheme.OneByte;

                byte temp;

                temp = rawData[0];
                temp >>= 1;
                upperAddress = temp;
                // A one-byte address has no lower part, so it always decodes as 0.
                lowerAddress = 0;
            }
            else
                throw new HdlcException(HdlcExceptionKind.InvalidResponse, "HdlcAddress.Parse: Invalid RawData length");
        }

        public HdlcAddress(ByteBuffer rawData)
        {
            // Parse writes straight into the fields, so a slice of any length other than 1, 2 or 4
            // throws here.
            Parse(rawData, out _Scheme, out _UpperAddress, out _LowerAddress);
        }

        /// <summary>
        /// Stores the values without range checks; values too wide for the scheme are truncated
        /// only when Create encodes them.
        /// </summary>
        public HdlcAddress(HdlcAddressingScheme scheme, ushort logicalSAPAddress, ushort physicalAddress)
        {
            _Scheme = scheme;
            _UpperAddress = logicalSAPAddress;
            _LowerAddress = physicalAddress;
        }

        public HdlcAddressingScheme Scheme
        {
            get { return (_Scheme); }
        }

        public ushort UpperAddress
        {
            get { return (_UpperAddress); }
        }

        public ushort LowerAddress
        {
            get { return (_LowerAddress); }
        }

        public ByteBuffer RawData
        {
            get { return (Create(Scheme, UpperAddress, LowerAddress)); }
        }

        /// <summary>
        /// Either part holding its all-ones value counts as broadcast: 0x3FFF for the fourteen-bit
        /// parts of FourByte, 0x7F for the seven-bit parts of the other schemes.
        /// </summary>
        public bool IsBroadcast
        {
            get 
            {
                if (Scheme == HdlcAddressingScheme.FourByte)
                    return ((UpperAddress == 0x3FFF) || (LowerAddress == 0x3FFF));
                else
                    return ((UpperAddress == 0x7F) || (LowerAddress == 0x7F));
            }

        }

        public ByteBuffer Create()
        {
            return (Create(Scheme, UpperAddress, LowerAddress));
        }

        /// <summary>
        /// OneByte never encodes the lower part, so two one-byte addresses with different
        /// LowerAddress values compare equal.
        /// </summary>
        public bool Equals(HdlcAddress other)
        {
            if (other == null)
                return (false);
            if (other.Scheme != Scheme)
                return (false);

            if (Scheme == HdlcAddressingScheme.OneByte)
                return (other.UpperAddress == UpperAddress);
            else
                return ((other.UpperAddress == UpperAddress) && (other.LowerAddress == LowerAddress));
        }
    }
}
