/*
 * Represents an LCP option as a three-element DLMS structure of option type, length and data, and
 * gives display strings for the option codes. The typed constructor uses the option type to choose
 * the DLMS type of the data and a fixed or computed length. The structure constructor checks a
 * decoded structure. It stores the option type first, then reads it back to decide which data type
 * is allowed. The nested enums supply the codes used by both constructors and by the description
 * helpers.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS {
    /// <summary>
    /// LcpOption (DLMS/COSEM structure)
    /// </summary>
    /// <remarks>
    /// This is a structure which represents an LCP option.
    /// </remarks>
    public class DlmsTypeLcpOption : DlmsTypeStructure {
        /// <summary>
        /// Each member is a single bit, so alternatives combine, e.g. Null|CCITT32 = 0b101.
        /// </summary>
        [Flags]
        public enum FCS : byte {
            Null =      0b0000_0001,
            CCITT16 =   0b0000_0010,
            CCITT32 =   0b0000_0100
        }
        /// <summary>
        /// Codes absent here, such as 0x04, reach the default branches: the typed constructor
        /// throws ArgumentException, the structure constructor rejects non-null data, and the
        /// description gives the number.
        /// </summary>
        public enum Type : byte {
            MaximumReceiveUnit =            0x01,
            AsyncControlCharacterMap =      0x02,
            AuthenticationProtocol =        0x03,
            MagicNumber =                   0x05,
            ProtocolFieldCompression =      0x07,
            AddressControlFieldCompression =0x08,
            FCSAlternatives =               0x09,
            Callback =                      0x0D
        }
        public enum AuthenticationProtocol : ushort {
            None =  0,
            PAP  =  0xC023,
            CHAP =  0xC223,
            EAP =   0xC227
        }
        public DlmsTypeLcpOption() {
            values = new DlmsType[3];
        }

        /// <summary>
        /// Data is converted with Convert, so any convertible object works, but out-of-range input
        /// throws OverflowException, e.g. 70000 for a 16-bit option.
        /// </summary>
        public DlmsTypeLcpOption(Type optionType, object data) : this() {
            OptionType = new DlmsTypeUnsigned((byte)optionType);
            switch(optionType) {
                case Type.MaximumReceiveUnit:
                case Type.AuthenticationProtocol:
                    Data = new DlmsTypeLongUnsigned(Convert.ToUInt16(data));
                    // Length depends only on the data size: 7 here for 16-bit data, 9 for 32-bit,
                    // 6 for boolean and byte.
                    Length = new DlmsTypeUnsigned(0x07);
                    break;
                case Type.AsyncControlCharacterMap:
                case Type.MagicNumber:
                    Data = new DlmsTypeDoubleLongUnsigned(Convert.ToUInt32(data));
                    Length = new DlmsTypeUnsigned(0x09);
                    break;
                case Type.ProtocolFieldCompression:
                case Type.AddressControlFieldCompression:
                    Data = new DlmsTypeBoolean(Convert.ToBoolean(data));
                    Length = new DlmsTypeUnsigned(0x06);
                    break;
                case Type.FCSAlternatives:
                    Data = new DlmsTypeUnsigned(Convert.ToByte(data));
                    Length = new DlmsTypeUnsigned(0x06);
                    break;
                case Type.Callback:
                    // Data must already be a DlmsTypeCallbackData or the cast throws. Length adds
                    // 4 to the callback's own length, e.g. 10 gives 14. In an unchecked context,
                    // sums above 255 are truncated by the byte cast.
                    Data = (DlmsTypeCallbackData)data;
                    Length = new DlmsTypeUnsigned((byte)(0x04 + ((DlmsTypeCallbackData)data).Length.Value));
                    break;
                default:
                    throw new ArgumentException("DlmsTypeLcpOption Constructor - Invalid option type value: "+optionType.ToString());
            }
        }

        public DlmsTypeLcpOption(DlmsTypeStructure source) : this() {
            if (source == null) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeLcpOption: Source is null.");
            }
            // Exactly three elements are required, matching the three slots the parameterless
            // constructor allocates.
            if(source.Count != 3) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeLcpOption: Invalid count in items in Source, expecting 3.");
            }
            if (source[0] != null && source[0] is not DlmsTypeUnsigned ) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeLcpOption: Invalid type of OptionType field in Source.");
            }
            // Stored before the data check because the switch below reads OptionType from this
            // slot.
            values[0] = source[0];
            if (source[1] != null && source[1] is not DlmsTypeUnsigned) {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeLcpOption: Invalid type of Length field in Source.");
            }
            values[1] = source[1];
            // Null data skips the type check and is stored as null.
            if(source[2]!=null) {
                bool isValid;
                // Mirrors the typed constructor's choice of data type. Callback, however, accepts
                // any DlmsTypeStructure, not only DlmsTypeCallbackData.
                switch((Type)OptionType.Value) {
                    case Type.MaximumReceiveUnit:
                    case Type.AuthenticationProtocol:
                        isValid = source[2] is DlmsTypeLongUnsigned;
                        break;
                    case Type.AsyncControlCharacterMap:
                    case Type.MagicNumber:
                        isValid = source[2] is DlmsTypeDoubleLongUnsigned;
                        break;
                    case Type.ProtocolFieldCompression:
                    case Type.AddressControlFieldCompression:
                        isValid = source[2] is DlmsTypeBoolean;
                        break;
                    case Type.FCSAlternatives:
                        isValid = source[2] is DlmsTypeUnsigned;
                        break;
                    case Type.Callback:
                        isValid = source[2] is DlmsTypeStructure;
                        break;
                    default:
                        // Unknown option types never accept non-null data.
                        isValid = false;
                        break;
                }
                if(!isValid) {
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeLcpOption: Invalid type of Data field in Source.");
                }
            }
            values[2] = source[2];
        }

        /// <summary>
        /// Accesses the element which represents option type.
        /// </summary>
        [XmlIgnore()]
        public DlmsTypeUnsigned OptionType {
            get { return (DlmsTypeUnsigned)values[0]; }
            set { values[0] = value; }
        }

        /// <summary>
        /// Accesses the element which represents option data length.
        /// </summary>
        [XmlIgnore()]
        public DlmsTypeUnsigned Length {
            get { return (DlmsTypeUnsigned)values[1]; }
            set { values[1] = value; }
        }

        /// <summary>
        /// Accesses the element which represents option data.
        /// </summary>
        [XmlIgnore()]
        public DlmsType Data {
            // Untyped because the data's DLMS type varies with OptionType, so callers must cast
            // according to it.
            get { return values[2]; }
            set { values[2] = value; }
        }

        public static string GetLcpOptionTypeDescription(Type type) {
            switch(type) {
                case Type.MaximumReceiveUnit:
                    return "Maximum-Receive-Unit (MRU)";
                case Type.AsyncControlCharacterMap:
                    return "Async-Control-Character-Map (ACCM)";
                case Type.AuthenticationProtocol:
                    return "Authentication-Protocol";
                case Type.MagicNumber:
                    return "Magic-Number";
                case Type.ProtocolFieldCompression:
                    return "Protocol-Field-Compression (PFC)";
                case Type.AddressControlFieldCompression:
                    return "Address-and-Control-Field-Compression (ACFC)";
                case Type.FCSAlternatives:
                    return "FCS-Alternatives";
                case Type.Callback:
                    return "Callback";
            }
            // Undefined codes fall through to enum ToString, which gives the number, e.g.
            // (Type)0x04 gives "4".
            return type.ToString();
        }

        public static string GetAuthenticationProtocolDescription(AuthenticationProtocol type) {
            switch(type) {
                case AuthenticationProtocol.None:   return "None";
                case AuthenticationProtocol.PAP:    return "PAP";
                case AuthenticationProtocol.CHAP:   return "CHAP";
                case AuthenticationProtocol.EAP:    return "EAP";
            }
            // As above, an undefined code such as 0x1234 is returned as its decimal number.
            return type.ToString();
        }

        public static string GetLcpFCSAlternativesDescription(FCS type) {
            string s="";
            // Zero means no alternative is set, and only that case yields "None".
            if(type==0) { // no bit is set
                s="None";
            } else {
                // Builds a comma list, e.g. Null|CCITT32 gives "Null, CCITT 32-bit, " before the
                // trim.
                if((type & FCS.Null)!=0)    s="Null, ";
                if((type & FCS.CCITT16)!=0) s+="CCITT 16-bit, ";
                if((type & FCS.CCITT32)!=0) s+="CCITT 32-bit, ";
                // Drops the trailing ", ". Bits outside the three defined, such as 0x08 alone,
                // leave s empty, so the result is "" rather than "None".
                if(s!="") s=s.Substring(0,s.Length-2);
            }
            return s;
        }
    }

}
