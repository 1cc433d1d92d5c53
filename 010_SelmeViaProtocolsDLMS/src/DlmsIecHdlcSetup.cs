/*
 * Models an IEC HDLC setup object of DLMS class 23. It holds the comm speed, transmit and receive
 * window sizes, maximum information-field lengths, two timeouts and the device address as typed
 * attributes 2 to 9. Generic DlmsObject code reads and writes them by id through GetAttributeValue
 * and SetAttributeValue. The setter accepts only null or the exact DLMS type of each attribute.
 * GetAttributeVariableName and GetAttributeId translate between ids and short names laid out at
 * BaseName plus (id-1)*8, so BaseName must be set first. GetCommSpeedDescription turns the
 * comm-speed code into baud-rate text.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Attributes 3 to 6 are handled by literal ids in every switch, while ids 2 and 7 to 9 use
    /// named constants.
    /// </summary>
    public class DlmsIecHdlcSetup : DlmsObject
    {
        public DlmsIecHdlcSetup()
        {
        }

        public DlmsIecHdlcSetup(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
        }

        /// <summary>
        /// Only with a baseName can the short-name methods produce results, since they throw while
        /// BaseName is null.
        /// </summary>
        public DlmsIecHdlcSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
        }

        /// <summary>
        /// Byte codes 0 to 9 map to baud rates in ascending order. The enum value is the code, not
        /// the rate, so Baud9600 is 5.
        /// </summary>
        public enum CommSpeedType : byte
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
            Baud115200 = 9
        }

        /// <summary>
        /// Attribute 2, stored as a generic DlmsTypeEnum whose byte is meant to be read as a
        /// CommSpeedType code.
        /// </summary>
        public DlmsTypeEnum CommSpeed { get; set; }

        /// <summary>
        /// Attributes 3 and 4 are both accepted only as DlmsTypeUnsigned by SetAttributeValue.
        /// </summary>
        public DlmsTypeUnsigned WindowSizeTransmit { get; set; }

        public DlmsTypeUnsigned WindowSizeReceive { get; set; }

        /// <summary>
        /// Attributes 5 and 6 hold the transmit and receive maximum lengths as
        /// DlmsTypeLongUnsigned.
        /// </summary>
        public DlmsTypeLongUnsigned MaxInfoFieldLengthTransmit { get; set; }

        public DlmsTypeLongUnsigned MaxInfoFieldLengthReceive { get; set; }

        /// <summary>
        /// InterOctetTimeOut (id 7), InactivityTimeout (8) and DeviceAddress (9) all share the
        /// DlmsTypeLongUnsigned type, and the setter rejects any other type for them.
        /// </summary>
        public DlmsTypeLongUnsigned InterOctetTimeOut { get; set; }

        public DlmsTypeLongUnsigned InactivityTimeout { get; set; }

        public DlmsTypeLongUnsigned DeviceAddress { get; set; }

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Summarises the object by comm speed and device address only, leaving window sizes,
        /// lengths and timeouts out of the display text.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                return getAttributeDescriptions(new sbyte[] {
                    COMM_SPEED_ATTR_ID, 
                    DEVICE_ADDRESS_ATTR_ID
                });
            }
        }

        /// <summary>
        /// Only class version 1 is accepted here.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return version == 1;
        }

        /// <summary>
        /// Renumbering an attribute means changing its constant or its literal in every switch
        /// below, because the name, value, setter and short-name cases all repeat the id.
        /// </summary>
        public const ushort CLASS_ID = 23;
        public const sbyte COMM_SPEED_ATTR_ID = 2;
        public const sbyte INTER_OCTET_TIMEOUT_ATTR_ID = 7;
        public const sbyte INACTIVITY_TIMEOUT_ATTR_ID = 8;
        public const sbyte DEVICE_ADDRESS_ATTR_ID = 9;

        /// <summary>
        /// Attributes end at id 9, device_address.
        /// </summary>
        public override int LastAttributeId
        {
            get { return DEVICE_ADDRESS_ATTR_ID; }
        }

        /// <summary>
        /// Ids 3 to 6 are matched as literals. Anything outside 2 to 9 goes to the base class.
        /// </summary>
        public override string GetAttributeName(sbyte attributeId)
        {
            switch(attributeId)
            {
                case COMM_SPEED_ATTR_ID:
                    return "comm_speed";
                case 3:
                    return "window_size_transmit";
                case 4:
                    return "window_size_receive";
                case 5:
                    return "max_info_field_length_transmit";
                case 6:
                    return "max_info_field_length_receive";
                case INTER_OCTET_TIMEOUT_ATTR_ID:
                    return "inter_octet_time_out";
                case INACTIVITY_TIMEOUT_ATTR_ID:
                    return "inactivity_timeout";
                case DEVICE_ADDRESS_ATTR_ID:
                    return "device_address";
                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// Returns the stored object as it is, so unread attributes come back as null.
        /// </summary>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case COMM_SPEED_ATTR_ID:
                    return CommSpeed;
                case 3:
                    return WindowSizeTransmit;
                case 4:
                    return WindowSizeReceive;
                case 5:
                    return MaxInfoFieldLengthTransmit;
                case 6:
                    return MaxInfoFieldLengthReceive;
                case INTER_OCTET_TIMEOUT_ATTR_ID:
                    return InterOctetTimeOut;
                case INACTIVITY_TIMEOUT_ATTR_ID:
                    return InactivityTimeout;
                case DEVICE_ADDRESS_ATTR_ID:
                    return DeviceAddress;
                default:
                    return base.GetAttributeValue(id);
            }
        }

        /// <summary>
        /// Each case clears the attribute on null and keeps the value only if it already has the
        /// attribute's exact type. Unlike the GSM diagnostic setter, no conversion from a generic
        /// DLMS type is tried, so a mismatch always throws InvalidDataFormat.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case COMM_SPEED_ATTR_ID:
                    if(value == null)
                        CommSpeed = null;
                    else if(value is DlmsTypeEnum)
                        CommSpeed = (DlmsTypeEnum) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for CommSpeed.",
                            GetType().Name, value.GetType().Name));
                    break;
                case 3:
                    if(value == null)
                        WindowSizeTransmit = null;
                    else if(value is DlmsTypeUnsigned)
                        WindowSizeTransmit = (DlmsTypeUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for WindowSizeTransmit.",
                            GetType().Name, value.GetType().Name));
                    break;
                case 4:
                    if(value == null)
                        WindowSizeReceive = null;
                    else if(value is DlmsTypeUnsigned)
                        WindowSizeReceive = (DlmsTypeUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for WindowSizeReceive.",
                            GetType().Name, value.GetType().Name));
                    break;
                case 5:
                    if(value == null)
                        MaxInfoFieldLengthTransmit = null;
                    else if(value is DlmsTypeLongUnsigned)
                        MaxInfoFieldLengthTransmit = (DlmsTypeLongUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for MaxInfoFieldLengthTransmit.",
                            GetType().Name, value.GetType().Name));
                    break;
                case 6:
                    if(value == null)
                        MaxInfoFieldLengthReceive = null;
                    else if(value is DlmsTypeLongUnsigned)
                        MaxInfoFieldLengthReceive = (DlmsTypeLongUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for MaxInfoFieldLengthReceive.",
                            GetType().Name, value.GetType().Name));
                    break;
                case INTER_OCTET_TIMEOUT_ATTR_ID:
                    if(value == null)
                        InterOctetTimeOut = null;
                    else if(value is DlmsTypeLongUnsigned)
                        InterOctetTimeOut = (DlmsTypeLongUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for InterOctetTimeOut.",
                            GetType().Name, value.GetType().Name));
                    break;
                case INACTIVITY_TIMEOUT_ATTR_ID:
                    if(value == null)
                        InactivityTimeout = null;
                    else if(value is DlmsTypeLongUnsigned)
                        InactivityTimeout = (DlmsTypeLongUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for InactivityTimeout.",
                            GetType().Name, value.GetType().Name));
                    break;
                case DEVICE_ADDRESS_ATTR_ID:
                    if(value == null)
                        DeviceAddress = null;
                    else if(value is DlmsTypeLongUnsigned)
                        DeviceAddress = (DlmsTypeLongUnsigned) value;
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format(
                            "{0}.SetAttributeValue: Invalid value type ({1}) for DeviceAddress.",
                            GetType().Name, value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Adds (id-1)*8 to BaseName. For example, BaseName 4096 with device_address (id 9) gives
        /// 4096 + 64 = 4160. The ushort cast wraps a sum past 65535 back into 16 bits.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Throws when BaseName is missing, because every short name is an offset from it.
            if(BaseName == null)
                throw new DlmsException(String.Format("DlmsData.GetAttributeVariableName: BaseName is null.", GetType().Name));

            switch (id)
            {
                case COMM_SPEED_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (COMM_SPEED_ATTR_ID-1)*8));
                case 3:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (3-1)*8));
                case 4:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (4-1)*8));
                case 5:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (5-1)*8));
                case 6:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (6-1)*8));
                case INTER_OCTET_TIMEOUT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (INTER_OCTET_TIMEOUT_ATTR_ID-1)*8));
                case INACTIVITY_TIMEOUT_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (INACTIVITY_TIMEOUT_ATTR_ID-1)*8));
                case DEVICE_ADDRESS_ATTR_ID:
                    return new DlmsTypeLong((ushort)(BaseName.Value + (DEVICE_ADDRESS_ATTR_ID-1)*8));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Subtracts BaseName and matches the offset. For example, 4104 - 4096 = 8, which gives
        /// comm_speed (id 2). Offsets that are not one of 8, 16 and so on up to 64 go to the base
        /// class, as does a short name below BaseName, which wraps to a large value.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            if(BaseName == null)
                throw new DlmsException(String.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            DlmsTypeLong diff = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
            
            switch (diff.Value)
            {
                case (COMM_SPEED_ATTR_ID-1)*8:
                    return COMM_SPEED_ATTR_ID;
                case (3-1)*8:
                    return 3;
                case (4-1)*8:
                    return 4;
                case (5-1)*8:
                    return 5;
                case (6-1)*8:
                    return 6;
                case (INTER_OCTET_TIMEOUT_ATTR_ID-1)*8:
                    return INTER_OCTET_TIMEOUT_ATTR_ID;
                case (INACTIVITY_TIMEOUT_ATTR_ID-1)*8:
                    return INACTIVITY_TIMEOUT_ATTR_ID;
                case (DEVICE_ADDRESS_ATTR_ID-1)*8:
                    return DEVICE_ADDRESS_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        /// <summary>
        /// Builds each text by appending " baud" to the rate for the code, so Baud19200 gives
        /// "19200 baud". An unnamed code such as 12 is returned as "12" by Enum.ToString.
        /// </summary>
        public static string GetCommSpeedDescription(CommSpeedType value)
        {
            switch(value)
            {
                case CommSpeedType.Baud300:
                    return 300.ToString() + " baud";
                case CommSpeedType.Baud600:
                    return 600.ToString() + " baud";
                case CommSpeedType.Baud1200:
                    return 1200.ToString() + " baud";
                case CommSpeedType.Baud2400:
                    return 2400.ToString() + " baud";
                case CommSpeedType.Baud4800:
                    return 4800.ToString() + " baud";
                case CommSpeedType.Baud9600:
                    return 9600.ToString() + " baud";
                case CommSpeedType.Baud19200:
                    return 19200.ToString() + " baud";
                case CommSpeedType.Baud38400:
                    return 38400.ToString() + " baud";
                case CommSpeedType.Baud57600:
                    return 57600.ToString() + " baud";
                case CommSpeedType.Baud115200:
                    return 115200.ToString() + " baud";
                default:
                    return value.ToString();
            }
        }

        private static string rsValueNotRead { get {return rm.GetString("ValueNotRead");} }
        /// <summary>
        /// Built with DlmsData's type, so this class reads its strings from the same resource set
        /// as DlmsData.
        /// </summary>
        private static System.Resources.ResourceManager rm = new SelmeVia.CompactResourceManager(typeof(DlmsData));
    }
}
