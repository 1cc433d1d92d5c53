/*
 * Collects the low-level readers and writers shared by the DLMS encoders and parsers. Readers take
 * a buffer and a ref index, check that enough bytes remain, return the value and move index past
 * it, so calls chain to walk a frame field by field. Short input raises DlmsException with
 * InvalidResponse, as does null input in the readers that check for it. Writers prepend
 * BerEncoding length bytes, and optionally a tag, to a payload.
 */
using System;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Static Frame helper class. Contains all of the byte operations
    /// required when processing frames.
    /// </summary>
    public static class Frame
    {
        /// <summary>
        /// The optional name serves only as a prefix of the error message.
        /// </summary>
        public static byte GetByte(ByteBuffer data, ref int index, string callingFunctionName = "")
        {
            if (data == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, callingFunctionName + ": RawData is null.");

            if (data.Count - index < 1)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, callingFunctionName + ": Invalid data length.");

            byte b = data[index];
            index += 1;

            return b;
        }

        /// <summary>
        /// Example: tag 9 and a 3-byte payload give 09, then the encoded length of 3, then the
        /// payload.
        /// </summary>
        public static ByteBuffer CreateDataWithTagAndLength(byte tag, ByteBuffer data)
        {
            return new byte[] { tag } + CreateDataWithLength(data);
        }

        public static ByteBuffer CreateDataWithLength(ByteBuffer data)
        {
            return BerEncoding.CreateVariableLength(data.Count) + data;
        }

        /// <summary>
        /// Lets the length calculators learn how many bytes a count's length encoding takes,
        /// without keeping the bytes.
        /// </summary>
        public static int CreateVariableLengthSize(int length)
        {
            ByteBuffer lengthBytes = BerEncoding.CreateVariableLength(length);
            return lengthBytes.Count;
        }

        /// <param name="index">Index of the first byte of the data. After parsing contains index of the next byte.</param>
        public static ByteBuffer GetNextDataWithFixedLength(ByteBuffer rawData, ref int index, int length, string additionalInfo = "")
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Frame.GetNextDataWithFixedLength: RawData is null." + additionalInfo);

            // On failure index is left where it was.
            if (rawData.Count - index < length)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Frame.GetNextDataWithFixedLength: Invalid RawData length." + additionalInfo);

            ByteBuffer nextData = rawData.GetRange(index, length);
            index += length;

            return nextData;
        }

        /// <param name="index">Index of the first byte of the data. After parsing contains index of the next byte.</param>
        public static ByteBuffer GetNextDataWithVariableLength(ByteBuffer rawData, ref int index, string additionalInfo = "")
        {
            if (rawData == null)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Frame.GetNextDataWithVariableLength: RawData is null." + additionalInfo);

            // The length is read through index, so the data read starts wherever GetVariableLength
            // leaves it.
            int length = BerEncoding.GetVariableLength(rawData, ref index);
            return GetNextDataWithFixedLength(rawData, ref index, length, additionalInfo);
        }

        public static uint GetUintValue(ByteBuffer rawData, ref int index, string callingFunction = "")
        {
            if (rawData.Count - index < 4)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, callingFunction + " Invalid RawData length.");

            // Big-endian: bytes 00 00 01 02 give 258.
            uint value = ((uint)rawData[index] << 24) | ((uint)rawData[index + 1] << 16) | ((uint)rawData[index + 2] << 8) | rawData[index + 3];

            index += 4;

            return value;
        }

        public static ushort GetUshortValue(ByteBuffer rawData, ref int index, string callingFunction = "")
        {
            if (rawData.Count - index < 2)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, callingFunction + " Invalid RawData length.");

            ushort value = (ushort)((rawData[index] << 8) | rawData[index + 1]);
            index += 2;

            return value;
        }

        /// <summary>
        /// Consumes only the tag and the length, leaving index at the start of the data. It checks
        /// that nextDataLength bytes are present but doesn't skip them, so the caller reads them
        /// itself.
        /// </summary>
        public static byte MoveToNextDataWithVariableLength(ByteBuffer data, ref int index, out int nextDataLength)
        {
            //skip the tag
            byte tag = GetByte(data, ref index, "DlmsFrame.getNextData");

            //read the data length
            nextDataLength = BerEncoding.GetVariableLength(data, ref index);

            if (data.Count - index < nextDataLength)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "DlmsFrame.getNextDataWithVariableLength: Invalid RawData length.");

            return tag;
        }
    }
}
