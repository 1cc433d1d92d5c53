/*
 * Models the IEC local port setup object (class id 19, version 1) with eight attributes, ids 2 to
 * 9. Mode, baud rate and response time codes are held as DlmsTypeEnum, and a device address and
 * three pass values as octet strings. SetAttributeValue checks each incoming value's type by hand
 * per attribute, storing it, clearing on null or throwing a DlmsException, and GetAttributeValue
 * returns what is stored. Short-name addressing puts attribute n at BaseName plus 8*(n-1),
 * computed per id in GetAttributeVariableName and matched back in GetAttributeId, with other ids
 * and offsets passed to the base class. Three static helpers turn the C# enum codes into display
 * text.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /*
    Class iec_local_port_setup (Class_Id = 19, Version = 1)
    This interface class provides the attributes that is designed to configure an IEC / ISO 646 compliant interface that may optionally use the “CCITT alphabet V.21”.
    It can set:
     - the default and proposed modes (if any) of the interface,
     - the optical and / or serial line baud rate and 
     - the response time and turnaround times (Tat for optical interface or Tat1 / Tat2 for serial line).
     */
    public class DlmsIecLocalPortSetup: DlmsObject
    {
        /// <summary>
        /// Attribute ids 2 to 9; PASS_P3_ATTR_ID doubles as LastAttributeId, and every switch in
        /// the class keys on these constants.
        /// </summary>
        public const sbyte DEFAULT_MODE_ATTR_ID = 2;
        public const sbyte DEFAULT_BAUDRATE_ATTR_ID = 3;
        public const sbyte PROP_BAUDRATE_ATTR_ID = 4;
        public const sbyte RESP_TIME_ATTR_ID = 5;
        public const sbyte DEVICE_ADDR_ATTR_ID = 6;
        public const sbyte PASS_P1_ATTR_ID = 7;
        public const sbyte PASS_P2_ATTR_ID = 8;
        public const sbyte PASS_P3_ATTR_ID = 9;

        public const ushort CLASS_ID = 19;

        public DlmsIecLocalPortSetup() : base()
        {

        }

        public DlmsIecLocalPortSetup(DlmsTypeOctetString logicalName): base(logicalName)
        {

        }

        public DlmsIecLocalPortSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
        {

        }

        /*
            The default_mode attribute specifies the default protocol the server uses to communicate to the optical / electrical local port 
            when no protocol spoofing is used:

            0 - Protocol according to IEC 62056 - 21: 2002(modes A…E);
            1 - Protocol according to Clause 8 of DLMS UA 1000 - 2 Ed. 8.0 : 2014;
            2 - Protocol not specified
            The default_baud attribute specifies the baudrate that the interface sets up initially, i.e. at the time of power up 
            or when the parameters are set during mode “C”.
            
            0 – 300 bd; 
            1 – 600 bd; 
            2 – 1 200 bd; 
            3 – 2 400 bd; 
            4 – 4 800 bd; 
            5 – 9 600 bd; 
            6 – 19 200 bd;
            7 – 38 400 bd;
            8 – 57 600 bd;
            9 –  115 200 bd
        */
        public DlmsTypeEnum DefaultMode { get; set; }  //Attribute 2
        public DlmsTypeEnum DefaultBaud { get; set; }   //Attribute 3
        public DlmsTypeEnum PropBaud { get; set; }  //Attribute 4
        public DlmsTypeEnum ResponseTime { get; set; }  //Attribute 5
        public DlmsTypeOctetString DeviceAddr { get; set; } //Attribute 6
        public DlmsTypeOctetString PassP1 { get; set; }  //Attribute 7
        public DlmsTypeOctetString PassP2 { get; set; }  //Attribute 8
        public DlmsTypeOctetString PassP3 { get; set; }  //Attribute 9

        /// <summary>
        /// Codes of the default_mode attribute as listed in the comment above DefaultMode. The
        /// property itself is a DlmsTypeEnum, so these C# enums serve the static description
        /// helpers and are not applied to the properties anywhere in this class.
        /// </summary>
        public enum DefaultModeEnum: byte
        {
            IEC62056 = 0,
            Clause8ofDLMSUA10002 = 1,
            ProtocolNotSpecified = 2
        }

        /// <summary>
        /// Baud rate codes 0 to 9, one per rate in the DefaultBaud comment;
        /// GetDefaultBaudDescription turns a code into text, for example 5 gives "9 600 bd".
        /// </summary>
        public enum DefaulBaudEnum: byte
        {
            Baud300 = 0,
            Baud600 = 1,
            Baud1200 = 2,
            Baud2400 = 3,
            Baud4800 = 4,
            Baud9600 = 5,
            Baud19200 = 6,
            Baud38400 = 7,
            Baud57600 = 8,
            Baud115200 = 9,
        }

        /// <summary>
        /// Response time codes: 0 reads as 20 ms and 1 as 200 ms in GetResponseTimeDescription.
        /// </summary>
        public enum ResponseTimeEnum: byte
        {
            ms20 = 0,
            ms200 = 1
        }

        public override ushort ClassId
        {
            get
            {
                return CLASS_ID;
            }
        }

        public override string DisplayDescription
        {
            get
            {
                // Only default_mode and device_addr feed the display text.
                return getAttributeDescriptions(new sbyte[] { DEFAULT_MODE_ATTR_ID, DEVICE_ADDR_ATTR_ID});
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Only version 1 of this class is accepted.
            return (version == 1);
        }

        public override int LastAttributeId
        {
            // Highest attribute id of the class, 9.
            get  => PASS_P3_ATTR_ID; 
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch(attributeId)
            {
                case DEFAULT_MODE_ATTR_ID:
                    return "default_mode";
                case DEFAULT_BAUDRATE_ATTR_ID:
                    return "default_baud";
                case PROP_BAUDRATE_ATTR_ID:
                    return "prop_baud";
                case RESP_TIME_ATTR_ID:
                    return "response_time";
                case DEVICE_ADDR_ATTR_ID:
                    return "device_addr";
                case PASS_P1_ATTR_ID:
                    return "pass_p1";
                case PASS_P2_ATTR_ID:
                    return "pass_p2";
                case PASS_P3_ATTR_ID:
                    return "pass_p3";
                default:
                    // Ids outside 2 to 9, such as attribute 1, go to the base class.
                    return base.GetAttributeName(attributeId);
            }
        }

        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch(id)
            {
                case DEFAULT_MODE_ATTR_ID:
                    return DefaultMode;
                case DEFAULT_BAUDRATE_ATTR_ID:
                    return DefaultBaud;
                case PROP_BAUDRATE_ATTR_ID:
                    return PropBaud;
                case RESP_TIME_ATTR_ID:
                    return ResponseTime;
                case DEVICE_ADDR_ATTR_ID:
                    return DeviceAddr;
                case PASS_P1_ATTR_ID:
                    return PassP1;
                case PASS_P2_ATTR_ID:
                    return PassP2;
                case PASS_P3_ATTR_ID:
                    return PassP3;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case DEFAULT_MODE_ATTR_ID:
                    // Each case follows one pattern: null clears the attribute, a value of the
                    // expected DlmsType is stored as the same object, and any other type throws
                    // InvalidDataFormat naming that type. Attributes 2 to 5 expect DlmsTypeEnum.
                    if (value == null)
                        DefaultMode = null;
                    else if (value is DlmsTypeEnum)
                        DefaultMode = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DefaultMode.", GetType().Name, value.GetType().Name));
                    break;
                case DEFAULT_BAUDRATE_ATTR_ID:
                    if (value == null)
                        DefaultBaud = null;
                    else if (value is DlmsTypeEnum)
                        DefaultBaud = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DefaultBaud.", GetType().Name, value.GetType().Name));
                    break;
                case PROP_BAUDRATE_ATTR_ID:
                    if (value == null)
                        PropBaud = null;
                    else if (value is DlmsTypeEnum)
                        PropBaud = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PropBaud.", GetType().Name, value.GetType().Name));
                    break;
                case RESP_TIME_ATTR_ID:
                    if (value == null)
                        ResponseTime = null;
                    else if (value is DlmsTypeEnum)
                        ResponseTime = (DlmsTypeEnum)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ResponseTime.", GetType().Name, value.GetType().Name));
                    break;
                // From device_addr on, the expected type is DlmsTypeOctetString instead of
                // DlmsTypeEnum.
                case DEVICE_ADDR_ATTR_ID:
                    if (value == null)
                        DeviceAddr = null;
                    else if (value is DlmsTypeOctetString)
                        DeviceAddr = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for DeviceAddr.", GetType().Name, value.GetType().Name));
                    break;
                case PASS_P1_ATTR_ID:
                    if (value == null)
                        PassP1 = null;
                    else if (value is DlmsTypeOctetString)
                        PassP1 = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PassP1.", GetType().Name, value.GetType().Name));
                    break;
                case PASS_P2_ATTR_ID:
                    if (value == null)
                        PassP2 = null;
                    else if (value is DlmsTypeOctetString)
                        PassP2 = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PassP2.", GetType().Name, value.GetType().Name));
                    break;
                case PASS_P3_ATTR_ID:
                    if (value == null)
                        PassP3 = null;
                    else if (value is DlmsTypeOctetString)
                        PassP3 = (DlmsTypeOctetString)value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PassP13", GetType().Name, value.GetType().Name));
                    break;
                default:
                    // Unlisted ids go to the base class unchanged.
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names need a base name; without one the method throws before any id is
            // examined.
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsIecLocalPortSetup.GetAttributeVariableName: BaseName is null.", GetType().Name));

            // Every listed case uses the same formula, 8 times (id - 1) added to the base name:
            // with BaseName 0x2000, DEVICE_ADDR_ATTR_ID 6 gives offset 40 and short name 0x2028.
            // Ids outside 2 to 9 are left to the base class, and the ushort cast keeps only the
            // low 16 bits.
            switch(id)
            {
                case DEFAULT_MODE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (DEFAULT_MODE_ATTR_ID - 1)));
                case DEFAULT_BAUDRATE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (DEFAULT_BAUDRATE_ATTR_ID - 1)));
                case PROP_BAUDRATE_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (PROP_BAUDRATE_ATTR_ID - 1)));
                case RESP_TIME_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (RESP_TIME_ATTR_ID - 1)));
                case DEVICE_ADDR_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (DEVICE_ADDR_ATTR_ID - 1)));
                case PASS_P1_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (PASS_P1_ATTR_ID - 1)));
                case PASS_P2_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (PASS_P2_ATTR_ID - 1)));
                case PASS_P3_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + 8 * (PASS_P3_ATTR_ID - 1)));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsIecLocalPortSetup.GetAttributeId: BaseName is null.", GetType().Name));

            // The ushort cast wraps a short name below BaseName to a large offset, which matches
            // no case and reaches the base class. Example: BaseName 0x2000 and short name 0x2010
            // give offset 16, which is 8 * (3 - 1), so attribute 3.
            var relativeShortName = new DlmsTypeLong((ushort)(shortName - BaseName.Value));

            // Only exact multiples of 8 from 8 to 64 match; an offset such as 9, or 0 for
            // attribute 1, goes to the base class.
            switch (relativeShortName.Value)
            {
                case 8 * (DEFAULT_MODE_ATTR_ID - 1):
                    return DEFAULT_MODE_ATTR_ID;
                case 8 * (DEFAULT_BAUDRATE_ATTR_ID - 1):
                    return DEFAULT_BAUDRATE_ATTR_ID;
                case 8 * (PROP_BAUDRATE_ATTR_ID - 1):
                    return PROP_BAUDRATE_ATTR_ID;
                case 8 * (RESP_TIME_ATTR_ID - 1):
                    return RESP_TIME_ATTR_ID;
                case 8 * (DEVICE_ADDR_ATTR_ID - 1):
                    return DEVICE_ADDR_ATTR_ID;
                case 8 * (PASS_P1_ATTR_ID - 1):
                    return PASS_P1_ATTR_ID;
                case 8 * (PASS_P2_ATTR_ID - 1):
                    return PASS_P2_ATTR_ID;
                case 8 * (PASS_P3_ATTR_ID - 1):
                    return PASS_P3_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        /// <summary>
        /// Returns fixed text for codes 0 to 2; any other value cast to the enum falls to ToString,
        /// which prints an undefined value as its number, for example 7 gives "7".
        /// </summary>
        public static string GetDefaultModeDescription(DefaultModeEnum mode)
        {
            switch (mode)
            {
                case DefaultModeEnum.IEC62056:                  return "Protocol according to IEC 62056-21:2002 (modes A…E)";
                case DefaultModeEnum.Clause8ofDLMSUA10002:      return "Protocol according to Clause 8 of DLMS UA 1000-2 Ed. 8.0:2014";
                case DefaultModeEnum.ProtocolNotSpecified:      return "Protocol not specified";    

                default:return mode.ToString();
            }
        }

        /// <summary>
        /// Text for codes 0 to 9 uses a space as the thousands separator, as in "115 200 bd"; an
        /// undefined code such as 12 prints as "12".
        /// </summary>
        public static string GetDefaultBaudDescription(DefaulBaudEnum mode)
        {
            switch (mode)
            {
                case DefaulBaudEnum.Baud300:        return "300 bd";
                case DefaulBaudEnum.Baud600:        return "600 bd";
                case DefaulBaudEnum.Baud1200:       return "1 200 bd";
                case DefaulBaudEnum.Baud2400:       return "2 400 bd";
                case DefaulBaudEnum.Baud4800:       return "4 800 bd";
                case DefaulBaudEnum.Baud9600:       return "9 600 bd";
                case DefaulBaudEnum.Baud19200:      return "19 200 bd";
                case DefaulBaudEnum.Baud38400:      return "38 400 bd";
                case DefaulBaudEnum.Baud57600:      return "57 600 bd";
                case DefaulBaudEnum.Baud115200:     return "115 200 bd";

                default: return mode.ToString();
            }
        }

        /// <summary>
        /// Text for codes 0 and 1; any other value prints through ToString as its number.
        /// </summary>
        public static string GetResponseTimeDescription(ResponseTimeEnum mode)
        {
            switch (mode)
            {
                case ResponseTimeEnum.ms20:         return "20 ms";
                case ResponseTimeEnum.ms200:        return "200 ms";

                default: return mode.ToString();
            }
        }
    }
}
