/*
 * Models the TCP/UDP over IP setup object (class id 42, version 0) as a DlmsObject with nine
 * attributes, ids 2 to 10, each kept in its own backing field and exposed through a property.
 * Reads by attribute id go through the switch in GetAttributeValue. Writes go through
 * SetAttributeValue, which maps the id to a property name and assigns it by reflection in
 * setAttributeProperty, turning any failure into a DlmsException. Short-name addressing places
 * attribute n at BaseName plus 8*(n-1), and GetAttributeId inverts that arithmetic, while ids the
 * switches do not list are passed to the base class. GetIpAddress turns a stored 32-bit attribute
 * into a System.Net.IPAddress.
 */
using System;
using System.Net;
using System.Reflection;

namespace SelmeVia.Protocols.DLMS
{
    /*
        This IC is used to model the configuration of the TCP / UDP over IP network communication profile.
     */
    public class DlmsIPv4Setup : DlmsObject
    {
        /// <summary>
        /// Attribute ids 2 to 10; every switch in the class keys on these, and
        /// SecondaryDnsIpAddressAttribute doubles as LastAttributeId.
        /// </summary>
        private const int DlReferenceAttribute = 2;
        public const int IpAddressAttribute = 3;
        private const int MulticastIpAddresAttribute = 4;
        private const int IpOptionsAttribute = 5;
        private const int SubnetMaskAttribute = 6;
        private const int GatewayIpAddressAttribute = 7;
        private const int UseDhcpAttribute = 8;
        private const int PrimaryDnsIpAddressAttribute = 9;
        private const int SecondaryDnsIpAddressAttribute = 10;

        public const ushort CLASS_ID = 42;

        /// <summary>
        /// Backing fields for the attributes; each stays null until set through its property or
        /// SetAttributeValue, and GetAttributeValue hands that null back as is.
        /// </summary>
        private DlmsTypeOctetString _DlReference;
        private DlmsTypeDoubleLongUnsigned _IpAddress;
        private DlmsTypeArray _MulticastIpAddress;
        private DlmsTypeArray _IpOptions;
        private DlmsTypeDoubleLongUnsigned _SubnetMask;
        private DlmsTypeDoubleLongUnsigned _GatewayIpAddress;
        private DlmsTypeBoolean _UseDhcp;
        private DlmsTypeDoubleLongUnsigned _PrimaryDnsIpAddress;
        private DlmsTypeDoubleLongUnsigned _SecondaryDnsIpAddress;

        public DlmsIPv4Setup() : base()
        {
        }

        public DlmsIPv4Setup(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        public DlmsIPv4Setup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
        {
        }

        /*
            Reference to the IEC 61334-4-41 “LLC Type 1” IC used by the TCP-UDP over IP encapsulation
         */
        public DlmsTypeOctetString DlReference { get => _DlReference; set => _DlReference = value; }


        /*
            The attributes IP_address ... secondary_DNS_address are structures providing input by equipment users necessary to configure and operate the IP module. 
            It includes base and relative names of supported IC and, if needed, physical ports.

            Attribute 3: IP_address, DoubleLongUnsigned
            This is a 32-bit integer, held in the first four bytes of the octet string.
            Example: 1.2.3.4 is coded as 01 02 03 04H. It is the server’s 32 - bit IP address 
            that may be set by an IP configuration DHCP server. Default value is 0000 0000H.
         */
        public DlmsTypeDoubleLongUnsigned IpAddress { get => _IpAddress; set => _IpAddress = value; }

        /*
            Attribute 4: multicast_IP_address, Array (structure of double-long-unsigned)
            This is an array that holds 32-bit unsigned integer values.Each element is the 32-bit IP address that a server may read to select a multicast group to join.
            Default value is NULL - ARRAY.
         */
        public DlmsTypeArray MulticastIpAddress { get => _MulticastIpAddress; set => _MulticastIpAddress = value; }


        public DlmsTypeArray IpOptions { get => _IpOptions; set => _IpOptions = value; }
        public DlmsTypeDoubleLongUnsigned SubnetMask { get => _SubnetMask; set => _SubnetMask = value; }
        public DlmsTypeDoubleLongUnsigned GatewayIpAddress { get => _GatewayIpAddress; set => _GatewayIpAddress = value; }
        public DlmsTypeBoolean UseDhcp { get => _UseDhcp; set => _UseDhcp = value; }
        public DlmsTypeDoubleLongUnsigned PrimaryDnsIpAddress { get => _PrimaryDnsIpAddress; set => _PrimaryDnsIpAddress = value; }
        public DlmsTypeDoubleLongUnsigned SecondaryDnsIpAddress { get => _SecondaryDnsIpAddress; set => _SecondaryDnsIpAddress = value; }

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
                // Passes the ids of IP_address, subnet_mask, gateway_IP_address and use_DHCP_flag
                // to the base helper, so only these four attributes feed the display text.
                return getAttributeDescriptions(new sbyte[] { IpAddressAttribute, SubnetMaskAttribute, GatewayIpAddressAttribute, UseDhcpAttribute});
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Only version 0 of the class is accepted.
            return (version == 0);
        }

        public override int LastAttributeId
        {
            get { return SecondaryDnsIpAddressAttribute; }
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case DlReferenceAttribute:
                    return "DL_reference";
                case IpAddressAttribute:
                    return "IP_address";
                case MulticastIpAddresAttribute:
                    return "multicast_IP_address";
                case IpOptionsAttribute:
                    return "IP_options";
                case SubnetMaskAttribute:
                    return "subnet_mask";
                case GatewayIpAddressAttribute:
                    return "gateway_IP_address";
                case UseDhcpAttribute:
                    return "use_DHCP_flag";
                case PrimaryDnsIpAddressAttribute:
                    return "primary_DNS_address";
                case SecondaryDnsIpAddressAttribute:
                    return "secondary_DNS_address";
                default:
                    // Ids outside 2 to 10, such as attribute 1, fall through to the base class
                    // naming.
                    return base.GetAttributeName(attributeId);
            }
        }



        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case DlReferenceAttribute:
                    return DlReference;

                case IpAddressAttribute:
                    return IpAddress;

                case MulticastIpAddresAttribute:
                    return MulticastIpAddress;

                case IpOptionsAttribute:
                    return IpOptions;

                case SubnetMaskAttribute:
                    return SubnetMask;

                case GatewayIpAddressAttribute:
                    return GatewayIpAddress;

                case UseDhcpAttribute:
                    return UseDhcp;

                case PrimaryDnsIpAddressAttribute:
                    return PrimaryDnsIpAddress;

                case SecondaryDnsIpAddressAttribute:
                    return SecondaryDnsIpAddress;

                default:
                    // Unlisted ids, including 1, are answered by the base class; a listed id whose
                    // field was never set returns null.
                    return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case DlReferenceAttribute:
                    // Each case passes the property name as a string literal, so it must match the
                    // property name exactly; a renamed property still compiles but then fails here
                    // at run time with a DlmsException.
                    setAttributeProperty(value, "DlReference");
                    break;
                case IpAddressAttribute:
                    setAttributeProperty(value, "IpAddress");
                    break;
                case MulticastIpAddresAttribute:
                    setAttributeProperty(value, "MulticastIpAddress");
                    break;

                case IpOptionsAttribute:
                    setAttributeProperty(value, "IpOptions");
                    break;

                case SubnetMaskAttribute:
                    setAttributeProperty(value, "SubnetMask");
                    break;

                case GatewayIpAddressAttribute:
                    setAttributeProperty(value, "GatewayIpAddress");
                    break;

                case UseDhcpAttribute:
                    setAttributeProperty(value, "UseDhcp");
                    break;

                case PrimaryDnsIpAddressAttribute:
                    setAttributeProperty(value, "PrimaryDnsIpAddress");
                    break;
                case SecondaryDnsIpAddressAttribute:
                    setAttributeProperty(value, "SecondaryDnsIpAddress");
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Short names need a base name, so an object built with only a logical name cannot be
            // addressed this way and throws.
            if (BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));

            // Attributes sit 8 apart starting at the base name: with BaseName 0x1000, id 3 gives
            // offset 16 and short name 0x1010. Any id is mapped, including ones above
            // LastAttributeId, and the ushort cast keeps only the low 16 bits of the sum.
            int absoluteShortName = (id - 1) * 8;

            return new DlmsTypeLong((ushort)(BaseName.Value + absoluteShortName));
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // Inverse of GetAttributeVariableName: with BaseName 0x1000, short name 0x1010 gives
            // 16 / 8 + 1 = 3. Integer division drops the remainder, so 0x1011 to 0x1017 also give
            // 3.
            return (sbyte)((shortName - BaseName.Value) / 8 + 1);
        }

        public static System.Net.IPAddress? GetIpAddress(DlmsTypeDoubleLongUnsigned? dlmsValue)
        {
            // A null attribute gives a null address rather than an exception.
            if (dlmsValue == null)
                return null;

            // The raw bytes go straight to the IPAddress constructor, which reads a 4-byte array
            // as IPv4 in the order held, takes 16 bytes as IPv6 and throws ArgumentException for
            // any other length.
            return new IPAddress((byte[])dlmsValue.ValueAsRawData!);
        }

        private void setAttributeProperty(DlmsType? value, string attributePropertyName)
        {
            try
            {
                // Looks the property up by name on the runtime type and assigns the value; a null
                // value clears the property, while a value of the wrong DlmsType makes SetValue
                // throw.
                PropertyInfo prop = GetType().GetProperty(attributePropertyName);
                prop.SetValue(this, value, null);
            }
            catch
            {
                // Every exception from the lookup or the assignment, including a property name
                // that is not found, ends here and is rethrown as InvalidDataFormat naming the
                // value's type, or "null".
                string valueTypeName = "null";

                if (value != null)
                    valueTypeName = value.GetType().Name;

                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, valueTypeName, attributePropertyName));
            }
        }
    }
}
