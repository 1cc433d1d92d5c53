/*
 * Holds the three values agreed in an xDLMS initiate exchange (conformance block, maximum PDU size
 * and DLMS version) and converts them to and from their encoded form. The static
 * Create_InitiateRequest builds a request body. Parse_InitiateResponse reads a response body from
 * a shared index, and the index-based constructor uses it to fill the fields directly. No member
 * changes the fields after construction. Equality compares values, and AcceptableForBroadcast
 * checks whether another instance's version and selected conformance flags match a template.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Parameters used in xDLMS initiate-request/response
    /// </summary>
    public class DlmsParameters
    {
        DlmsTypeConformanceBlock _ConformanceBlock;
        ushort _MaxPduSize;
        byte _DlmsVersion;

        /// <summary>
        /// Writes, in order: the key-present flag with an optional length-prefixed key, two zero
        /// option bytes, the version, the two-byte 0x5F 0x1F tag, a length, an unused-bits byte,
        /// the conformance block, and the max PDU size high byte first. A null key and an empty key
        /// both give the no-key form.
        /// </summary>
        public static ByteBuffer Create_InitiateRequest(DlmsTypeConformanceBlock conformanceBlock, ushort maxPDUSize, byte dlmsVersion, ByteBuffer dedicatedKey)
        {
            ByteBuffer data = new ByteBuffer();

            // The presence byte comes from DlmsTypeBoolean's raw form, and the key follows only
            // when present.
            DlmsTypeBoolean keyPresent = new DlmsTypeBoolean(dedicatedKey != null && dedicatedKey.Count > 0);
            data.Add(keyPresent.ValueAsRawData);
            if (keyPresent.Value)
                data.Add(Frame.CreateDataWithLength(dedicatedKey));

            data.Add(0); //response-allowed-present
            data.Add(0); //proposed-quality-of-service-present
            data.Add(dlmsVersion);

            // 0x5F 0x1F is the application tag that introduces the conformance bit string.
            byte[] cookie = new byte[] { 0x5F, 0x1F };
            data.Add(cookie);

            // The length counts the unused-bits byte as well, so a 3-byte block is announced as 4.
            data.Add(BerEncoding.CreateVariableLength(conformanceBlock.ValueAsRawData.Count + 1));
            data.Add(0); //unused-bits
            data.Add(conformanceBlock.ValueAsRawData);
            data.Add(new byte[] { (byte)(maxPDUSize >> 8), (byte)maxPDUSize });

            return data;
        }

        /// <summary>
        /// Reads from index and leaves index just after the max PDU size, so the caller can keep
        /// parsing from there. Throws DlmsException with InvalidResponse where a length check finds
        /// too few bytes.
        /// </summary>
        public static void Parse_InitiateResponse(ByteBuffer rawData, ref int index, out DlmsTypeConformanceBlock conformanceBlock, out ushort maxPduSize, out byte dlmsVersion)
        {
            //responding-AP-title-present
            if (rawData.Count - index < 1)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");

            // A zero flag byte is consumed on its own. Any other value consumes two bytes without
            // their content being inspected.
            if (rawData[index] == 0x00)
                index += 1;
            else
            {
                if (rawData.Count - index < 2)
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");
                index += 2;
            }
            
            if (rawData.Count - index < 1)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");
            dlmsVersion = rawData[index];
            index += 1;

            //dedicated DLMS key
            if (rawData.Count - index < 2)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");
            // Skips two bytes whatever their value. In a body laid out like
            // Create_InitiateRequest's output, these are the 0x5F 0x1F bytes before the
            // conformance length.
            index += 2; 

            // The declared length includes the unused-bits byte read next, so the block is one
            // byte shorter: a length of 4 yields a 3-byte block.
            int lencb = BerEncoding.GetVariableLength(rawData, ref index);
            int encoding = rawData[index];
            index += 1;

            int length = lencb - 1;
            conformanceBlock = new DlmsTypeConformanceBlock(rawData.GetRange(index, length));
            index += length;

            if (rawData.Count - index < 2)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");
            // Read high byte first; index then moves past both bytes.
            maxPduSize = (ushort)((rawData[index] << 8) | rawData[index + 1]);
            if (rawData.Count - index < 2)
                throw new DlmsException(DlmsExceptionKind.InvalidResponse, "Invalid xDLMS initiate-response. Invalid data length.");
            index += 2;
        }

        public DlmsParameters(DlmsTypeConformanceBlock conformanceBlock, ushort maxPduSize, byte dlmsVersion)
        {
            _ConformanceBlock = conformanceBlock;
            _MaxPduSize = maxPduSize;
            _DlmsVersion = dlmsVersion;
        }

        /// <summary>
        /// Parses from the given index and advances it, just as Parse_InitiateResponse does.
        /// </summary>
        public DlmsParameters(ByteBuffer rawData, ref int index)
        {
            Parse_InitiateResponse(rawData, ref index, out _ConformanceBlock, out _MaxPduSize, out _DlmsVersion);
        }

        public DlmsTypeConformanceBlock ConformanceBlock
        {
            get
            {
                return _ConformanceBlock;
            }
        }

        public ushort MaxPduSize
        {
            get
            {
                return _MaxPduSize;
            }
        }

        public byte DlmsVersion
        {
            get
            {
                return _DlmsVersion;
            }
        }

        /// <summary>
        /// Encodes this instance's values; with no key argument it gives the no-key form.
        /// </summary>
        public ByteBuffer Create_InitiateRequest(ByteBuffer dedicatedKey = null)
        {
            return Create_InitiateRequest(ConformanceBlock, MaxPduSize, DlmsVersion, dedicatedKey);
        }

        /// <summary>
        /// Two instances are equal when PDU size and version match and the conformance blocks are
        /// both null or have the same invariant string. Any argument that isn't a DlmsParameters
        /// goes to object.Equals, which gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DlmsParameters)
            {
                DlmsParameters p = obj as DlmsParameters;
                return p.MaxPduSize == this.MaxPduSize && p.DlmsVersion == this.DlmsVersion &&
                    ((p.ConformanceBlock == null && this.ConformanceBlock == null) || 
                    (p.ConformanceBlock != null && this.ConformanceBlock != null && p.ConformanceBlock.ValueAsInvariantString == this.ConformanceBlock.ValueAsInvariantString));
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Combines the same three values Equals compares, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.MaxPduSize.GetHashCode() ^ this.DlmsVersion.GetHashCode();
            if (this.ConformanceBlock != null)
                hash ^= this.ConformanceBlock.ValueAsInvariantString.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Reports only the first mismatch found. It checks the version first; if the blocks differ
        /// under !=, it then checks ten listed conformance flags in order. On no mismatch,
        /// differentParameter is empty and the result is true. Max PDU size and the unlisted flags
        /// are not compared.
        /// </summary>
        public bool AcceptableForBroadcast(DlmsParameters template, out string differentParameter)
        {
            string misparam = "";
            if (template.DlmsVersion != this.DlmsVersion)
            {
                misparam = "DlmsVersion";
            }
            else if (template.ConformanceBlock != this.ConformanceBlock)
            {
                bool[] tb = template.ConformanceBlock.ValueAsArray;
                bool[] b = this.ConformanceBlock.ValueAsArray;

                if (tb[DlmsTypeConformanceBlock.INDEX_WRITE] != b[DlmsTypeConformanceBlock.INDEX_WRITE])
                    misparam = "ConformanceBlock[INDEX_WRITE]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_UNCONFIRMED_WRITE] != b[DlmsTypeConformanceBlock.INDEX_UNCONFIRMED_WRITE])
                    misparam = "ConformanceBlock[INDEX_UNCONFIRMED_WRITE]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET] != b[DlmsTypeConformanceBlock.INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET])
                    misparam = "ConformanceBlock[INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_PRIORITY_MGMT_SUPPORTED] != b[DlmsTypeConformanceBlock.INDEX_PRIORITY_MGMT_SUPPORTED])
                    misparam = "ConformanceBlock[INDEX_PRIORITY_MGMT_SUPPORTED]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES] != b[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES])
                    misparam = "ConformanceBlock[INDEX_MULTIPLE_REFERENCES]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_INFORMATION_REPORT] != b[DlmsTypeConformanceBlock.INDEX_INFORMATION_REPORT])
                    misparam = "ConformanceBlock[INDEX_INFORMATION_REPORT]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_PARAMETRIZED_ACCESS] != b[DlmsTypeConformanceBlock.INDEX_PARAMETRIZED_ACCESS])
                    misparam = "ConformanceBlock[INDEX_PARAMETRIZED_ACCESS]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_SET] != b[DlmsTypeConformanceBlock.INDEX_SET])
                    misparam = "ConformanceBlock[INDEX_SET]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_SELECTIVE_ACCESS] != b[DlmsTypeConformanceBlock.INDEX_SELECTIVE_ACCESS])
                    misparam = "ConformanceBlock[INDEX_SELECTIVE_ACCESS]";
                else if (tb[DlmsTypeConformanceBlock.INDEX_ACTION] != b[DlmsTypeConformanceBlock.INDEX_ACTION])
                    misparam = "ConformanceBlock[INDEX_ACTION]";
            }

            differentParameter = misparam;
            return misparam == "";
        }
    }
}
