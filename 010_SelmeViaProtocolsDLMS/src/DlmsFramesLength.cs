/*
 * Predicts the encoded byte length of DLMS request APDUs before they are built. The get, set and
 * action variants start from 3 bytes: service tag, request type and the invoke-id-and-priority
 * byte. They add the sizes the descriptors or values report, then pass the total through
 * GetProtectedDataLength to add ciphering overhead. List variants also add the size of the encoded
 * item count. Block-transfer variants add LengthOfDatablockSA for the data block.
 * GetUnprotectedDataLength goes the other way, removing the overhead from a protected length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeVia.Protocols.DLMS
{
    public static class DlmsFramesLength
    {
        public static int LenghtOfGetReqNormal(CosemAttributeDecsriptorWithSelection attribute, bool ciphered, bool authentized)
        {
            int len = 3 + attribute.GetSizeInBytes();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfGetReqWithList(CosemAttributeDecsriptorWithSelection[] attributes, bool ciphered, bool authentized)
        {
            // The item count is written with BerEncoding's variable length, so this adds however
            // many bytes that encoding of the count takes.
            int len = 3 + Frame.CreateVariableLengthSize(attributes.Length);

            foreach (CosemAttributeDecsriptorWithSelection attr in attributes)
                len += attr.GetSizeInBytes();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfSetReqNormal(CosemAttributeValue attribute, bool ciphered, bool authentized)
        {
            int len = 3 + attribute.GetSize();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfSetReqWithList(IList<CosemAttributeValue> attributes, bool ciphered, bool authentized)
        {
            int len = 3 + Frame.CreateVariableLengthSize(attributes.Count);

            foreach (CosemAttributeValue attr in attributes)
                len += attr.GetSize();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfSetReqWithListAndFirstDataBlock(IList<CosemAttributeDecsriptorWithSelection> attributes, int dataLength, bool ciphered, bool authentized)
        {
            int len = 3 + Frame.CreateVariableLengthSize(attributes.Count);

            foreach (CosemAttributeDecsriptorWithSelection attr in attributes)
                len += attr.GetSizeInBytes();

            // Only the descriptors are counted here. The values travel in the data block that
            // LengthOfDatablockSA sizes.
            len += LengthOfDatablockSA(dataLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfSetReqWithFirstDataBlock(CosemAttributeDecsriptorWithSelection attribute, int dataLength, bool ciphered, bool authentized)
        {
            int len = 3 + attribute.GetSizeInBytes() + LengthOfDatablockSA(dataLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfSetReqWithDataBlock(int dataLength, bool ciphered, bool authentized)
        {
            int len = 3 + LengthOfDatablockSA(dataLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        /// <summary>
        /// 5 fixed bytes (a one-byte last-block flag and a four-byte block number), plus the
        /// encoded length of the data, plus the data itself. For example, 100 data bytes with a
        /// one-byte length encoding give 5 + 1 + 100 = 106.
        /// </summary>
        public static int LengthOfDatablockSA(int lengthOfRawData)
        {
            return 5 + BerEncoding.CreateVariableLength(lengthOfRawData).Count + lengthOfRawData;
        }

        public static int LenghtOfActionReqNormal(CosemMethodDecsriptorWithParamters method, bool ciphered, bool authentized)
        {
            int len = 3 + method.GetSizeInBytes();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfActionReqWithList(IList<CosemMethodDecsriptorWithParamters> methods, bool ciphered, bool authentized)
        {
            int len = 3 + Frame.CreateVariableLengthSize(methods.Count);

            foreach (CosemMethodDecsriptorWithParamters method in methods)
                len += method.GetSizeInBytes();

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfActionReqWithFirstPbBlock(CosemMethodDecsriptorWithParamters method, int rawDataLoadLength, bool ciphered, bool authentized)
        {
            // Counts only the method descriptor, not its parameters, because the parameters are
            // carried in the first block.
            int len = 3 + method.MethodDescriptor.GetSizeInBytes() + LengthOfDatablockSA(rawDataLoadLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfActionReqWithListAndFirstPbBlock(IList<CosemMethodDecsriptorWithParamters> methods, int rawDataLoadLength, bool ciphered, bool authentized)
        {
            int len = 3 + Frame.CreateVariableLengthSize(methods.Count);

            foreach (CosemMethodDecsriptorWithParamters method in methods)
                len += method.MethodDescriptor.GetSizeInBytes();

            len += LengthOfDatablockSA(rawDataLoadLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        public static int LenghtOfActionReqWithPbBlock(int rawDataLoadLength, bool ciphered, bool authentized)
        {
            int len = 3 + LengthOfDatablockSA(rawDataLoadLength);

            return GetProtectedDataLength(len, ciphered, authentized);
        }

        /// <summary>
        /// Write requests start with just the 1-byte tag before the variable count, unlike the
        /// 3-byte head of get, set and action.
        /// </summary>
        public static int LengthOfWriteReq(IList<CosemVariableValue> variables, bool ciphered, bool authentized)
        {
            int len = 1 + Frame.CreateVariableLengthSize(variables.Count);

            foreach (CosemVariableValue var in variables)
                len += var.GetSize();
            
            return GetProtectedDataLength(len, ciphered, authentized);
        }

        /// <summary>
        /// Authentication first adds 12 bytes. Either form of protection then adds 5 bytes for the
        /// security control byte and frame counter, then the length encoding of the running total
        /// plus one byte, then one more byte. Example: a 20-byte APDU, ciphered and authenticated,
        /// goes 20 + 12 = 32, then 37, then 39 if the length takes one byte, then 40.
        /// </summary>
        public static int GetProtectedDataLength(int apduLength, bool ciphered, bool authentized)
        {
            if (authentized)
                apduLength += 12;

            if (authentized || ciphered)
            {
                apduLength += 5;
                apduLength += BerEncoding.CreateVariableLength(apduLength).Count + 1;
                apduLength += 1;
            }

            return apduLength;
        }

        /// <summary>
        /// Undoes the same steps in reverse order, measuring the length encoding on the already
        /// reduced value. Example: 40 with both flags gives 39, then minus the encoded length of 39
        /// plus one (2 if that encoding is one byte) leaves 37, minus 5 leaves 32, minus 12 leaves
        /// 20.
        /// </summary>
        public static int GetUnprotectedDataLength(int apduLength, bool ciphered, bool authentized)
        {
            if (authentized || ciphered)
            {
                apduLength -= 1;
                apduLength -= BerEncoding.GetLengthOfVariableLength((uint)apduLength) + 1;
                apduLength -= 5;
            }

            if (authentized)
                apduLength -= 12;

            return apduLength;
        }
    }
}
