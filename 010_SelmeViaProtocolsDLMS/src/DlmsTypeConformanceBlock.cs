/*
 * Models the 24-bit DLMS conformance block as a bit string whose positions flag supported
 * services. Named index constants fix each flag's bit position, GetName turns a position into its
 * service name, and ValueAsString lists the names of the set bits. Two factory methods build
 * typical blocks for logical-name and short-name referencing, and every constructor requires at
 * least 24 bits.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Class represents DLMS conformance block.
    /// </summary>
    public class DlmsTypeConformanceBlock : DlmsTypeBitString
    {
        /// <summary>
        /// Positions 0, 1, 2, 6, 7, 16 and 17 have no constant and no name here.
        /// </summary>
        public const int INDEX_READ = 3;
        public const int INDEX_WRITE = 4;
        public const int INDEX_UNCONFIRMED_WRITE = 5;
        public const int INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET = 8;
        public const int INDEX_PRIORITY_MGMT_SUPPORTED = 9;
        public const int INDEX_ATTRIBUTE0_SUPPORTED_WITH_GET = 10;
        public const int INDEX_BLOCK_TRANSFER_WITH_GET_OR_READ = 11;
        public const int INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE = 12;
        public const int INDEX_BLOCK_TRANSFER_WITH_ACTION = 13;
        public const int INDEX_MULTIPLE_REFERENCES = 14;
        public const int INDEX_INFORMATION_REPORT = 15;
        public const int INDEX_PARAMETRIZED_ACCESS = 18;
        public const int INDEX_GET = 19;
        public const int INDEX_SET = 20;
        public const int INDEX_SELECTIVE_ACCESS = 21;
        public const int INDEX_EVENT_NOTIFICATION = 22;
        public const int INDEX_ACTION = 23;

        /// <summary>
        /// Returns null for any position without a constant, including out-of-range ones such as 30
        /// or -1.
        /// </summary>
        public static string GetName(int index)
        {
            switch (index)
            {
                case INDEX_READ:
                    return "read";
                case INDEX_WRITE:
                    return "write";
                case INDEX_UNCONFIRMED_WRITE:
                    return "unconfirmed-write";
                case INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET:
                    return "attribute0-supported-with-set";
                case INDEX_PRIORITY_MGMT_SUPPORTED:
                    return "priority-mgmt-supported";
                case INDEX_ATTRIBUTE0_SUPPORTED_WITH_GET:
                    return "attribute0-supported-with-get";
                case INDEX_BLOCK_TRANSFER_WITH_GET_OR_READ:
                    return "block-transfer-with-get-or-read";
                case INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE:
                    return "block-transfer-with-set-or-write";
                case INDEX_BLOCK_TRANSFER_WITH_ACTION:
                    return "block-transfer-with-action";
                case INDEX_MULTIPLE_REFERENCES:
                    return "multiple-references";
                case INDEX_INFORMATION_REPORT:
                    return "information-report";
                case INDEX_PARAMETRIZED_ACCESS:
                    return "parametrized-access";
                case INDEX_GET:
                    return "get";
                case INDEX_SET:
                    return "set";
                case INDEX_SELECTIVE_ACCESS:
                    return "selective-access";
                case INDEX_EVENT_NOTIFICATION:
                    return "event-notification";
                case INDEX_ACTION:
                    return "action";
                default:
                    return null;
            }
        }

        public static DlmsTypeConformanceBlock CreateDefaultLNConformanceBlock()
        {
            // Starts with all 24 flags false, so only the assignments below turn bits on; eleven
            // end up set.
            bool[] v = new bool[24];
            // Assigning false changes nothing, since the array starts all false, so attribute0
            // with set stays off.
            v[INDEX_ATTRIBUTE0_SUPPORTED_WITH_SET] = false;
            v[INDEX_PRIORITY_MGMT_SUPPORTED] = true;
            v[INDEX_ATTRIBUTE0_SUPPORTED_WITH_GET] = true;
            v[INDEX_BLOCK_TRANSFER_WITH_GET_OR_READ] = true;
            v[INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE] = true;
            v[INDEX_BLOCK_TRANSFER_WITH_ACTION] = true;
            v[INDEX_MULTIPLE_REFERENCES] = true;
            v[INDEX_GET] = true;
            v[INDEX_SET] = true;
            v[INDEX_SELECTIVE_ACCESS] = true;
            v[INDEX_EVENT_NOTIFICATION] = true;
            v[INDEX_ACTION] = true;

            return new DlmsTypeConformanceBlock(v);
        }

        public static DlmsTypeConformanceBlock CreateDefaultSNConformanceBlock()
        {
            // Sets eight flags: read, write, unconfirmed write, both block-transfer flags for read
            // and write, multiple references, information report and parametrized access.
            bool[] v = new bool[24];
            v[INDEX_READ] = true;
            v[INDEX_WRITE] = true;
            v[INDEX_UNCONFIRMED_WRITE] = true;
            v[INDEX_BLOCK_TRANSFER_WITH_GET_OR_READ] = true;
            v[INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE] = true;
            v[INDEX_MULTIPLE_REFERENCES] = true;
            v[INDEX_INFORMATION_REPORT] = true;
            v[INDEX_PARAMETRIZED_ACCESS] = true;

            return new DlmsTypeConformanceBlock(v);
        }

        public DlmsTypeConformanceBlock()
        {
            values = new bool[24];
        }

        /// <summary>
        /// The base constructor receives the array before these checks run, so the checks apply to
        /// what the caller passed in.
        /// </summary>
        public DlmsTypeConformanceBlock(bool[] values)
            : base(values)
        {
            if (values == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeConformanceBlock: Values is null.");
            // Longer arrays pass; only fewer than 24 flags is rejected.
            if (values.Length < 24)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeConformanceBlock: Invalid count of Values.");
        }
        public DlmsTypeConformanceBlock(ByteBuffer rawData)
            : base(rawData)
        {
            // Checks the bit count the base decoded from the raw data; a buffer that yields fewer
            // than 24 bits throws.
            if (values.Length < 24)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeConformanceBlock: Invalid count of Values.");
        }

        public override string ValueAsString
        {
            get
            {
                // Walks positions in ascending order and joins the names of set flags with ", ".
                // With bits 19 and 23 set the result is "get, action", and with no bits set it is
                // empty.
                string s = "";
                for (int x = 0; x < values.Length; x++)
                {
                    if (values[x])
                    {
                        if (s != "")
                            s += ", ";
                        s += GetName(x);
                    }
                }
                return s;
            }
        }

    }
}
