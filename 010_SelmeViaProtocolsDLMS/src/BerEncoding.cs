namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Class for encoding/decoding BER. 
    /// </summary>
    public static class BerEncoding
    {        
        /// <summary>
        /// Encodes a length in BER form, using a single byte below 0x80 and otherwise 0x80 plus a
        /// count byte followed by the big-endian length bytes. For example, 300 becomes 0x82 0x01
        /// 0x2C.
        /// </summary>
        public static ByteBuffer CreateVariableLength(int length)
        {
            
            // Lengths above 0xFFFFFF would need four length bytes, and these are rejected here
            // rather than truncated.
            if (length > 0xffffff)
                throw new DlmsException(DlmsExceptionKind.None, "BerEncoding.CreateVariableLength: Length in more than 3 bytes - not yet implemented.");

            ByteBuffer variableLength = new ByteBuffer();

            if (length < 0x80)
            {
                variableLength.Add((byte)length);
            }
            else 
            {
                //we take max 3 bytes value and store it in temporatry list
                ByteBuffer lengthList = new ByteBuffer();

                // This writes all three bytes in big-endian order, most significant first, and the
                // leading zero bytes are stripped afterwards.
                for (int i = 0; i < 3; i++)
                {
                    lengthList.Add((byte)(length >> 8*(2-i)));
                }
                //we remove all leading zero bytes
                while (lengthList.Count > 0 && lengthList[0] == 0)
                    lengthList.RemoveRange(1);
                 
                // The count byte records how many length bytes follow, so at least one byte always
                // remains because length is 0x80 or more here.
                byte lengthBytes = (byte)lengthList.Count;
                lengthBytes |= 0x80;
                variableLength.Add(lengthBytes);
                variableLength.Add(lengthList);

            }
            return variableLength;
        }


        /// <summary>
        /// Return BER variable length form rawData buffer.
        /// It increase the index value.
        /// </summary>
        /// <param name="rawData">Input BER raw data.</param>
        /// <param name="index">Actual index of reading data.</param>
        /// <returns>BER length of data.</returns>
        public static int GetVariableLength(ByteBuffer rawData, ref int index)
        {
            
            // This advances index past the first byte, and every following length byte also moves
            // index forward, so callers read the content right after the length.
            byte first = Frame.GetByte(rawData,ref index,"GetVariableLength");
            uint length;

            if ((first & 0x80) == 0x80)
            {
                byte lengthBytes = (byte)(first & 0x7F);

                // A count of 0x00 would be the indefinite form, which this decoder does not
                // accept.
                if (lengthBytes == 0x00)
                    throw new DlmsException(DlmsExceptionKind.None, "BerEncoding.GetVariableLength: Indefinite length - not yet implemented.");
                if (lengthBytes > 3)
                    throw new DlmsException(DlmsExceptionKind.None, "BerEncoding.GetVariableLength: Length in more than 3 bytes - not yet implemented.");
                // This checks that all the length bytes are present before any is read, so a
                // truncated buffer raises InvalidResponse instead of an index error.
                if(rawData.Count - index < lengthBytes)
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, "BerEncoding.GetVariableLength: Invalid RawData length.");

                length = 0;
                

                for (int i = 0; i < lengthBytes; i++)
                {
                    // Big-endian assembly works like this: for bytes 0x01 0x2C with lengthBytes 2,
                    // the result is 0x0100 | 0x2C = 300.
                    length |= (uint)(rawData[index] << 8 * (lengthBytes - 1 - i));
                    index++;
                }

            }
            else
                length = first;


            return (int)length;
        }

        /// <summary>
        /// Return number of bytes needed to encoded maximal length of data.
        /// </summary>
        /// <param name="maxDataLength">Maximal length of data.</param>
        /// <returns>The length of encoded length.</returns>
        public static int GetLengthOfVariableLength(uint maxDataLength)
        {
            //chech maxDataLength 
            if (maxDataLength - 1 < 0x80) return 1;
            // The subtractions run in uint, so a maxDataLength of 0 wraps around to a large value,
            // fails every check and ends in the exception. Each step compares the total size minus
            // that step's length-field size. For example, 200 - 2 = 198, which is below 0x100, so
            // the result is 2.
            if (maxDataLength - 2 < 0x100) return 2;
            if (maxDataLength - 3 < 0x10000) return 3;
            if (maxDataLength - 4 < 0x1000000) return 4;
            throw new DlmsException(DlmsExceptionKind.None, "BerEncoding.GetLengthOfVariableLength: Length in more than 3 bytes - not yet implemented.");
        }
    }
}
