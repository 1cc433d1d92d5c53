/*
 * Models a DLMS object of class 41 holding TCP/UDP settings: port, IP reference, MSS, number of
 * simultaneous connections and inactivity timeout. Reads by id go straight to the properties.
 * Writes by id go through setAttributeProperty, which finds the property by name with reflection
 * and turns any failure into a DlmsException. Short names are computed arithmetically, 8 per
 * attribute above BaseName, rather than from a table, so the two conversion methods accept every
 * id, not only 2 to 6.
 */
using System.Reflection;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTcpUdpSetup : DlmsObject
    {
        /// <summary>
        /// These constants are int while the switches below test an sbyte id; that compiles only
        /// because each value fits in sbyte, which any new constant must too.
        /// </summary>
        public const int TcpUdpPortAttribute = 2;
        public const int IpReferenceAttribute = 3;
        public const int MssAttribute = 4;
        public const int NumberOfSimultConnectionsAttribute = 5;
        public const int InactivityTimeoutAttribute = 6;

        public const ushort CLASS_ID = 41;

        private DlmsTypeLongUnsigned _TcpUdpPort;
        private DlmsTypeOctetString _IpReference;
        private DlmsTypeLongUnsigned _Mss;
        private DlmsTypeUnsigned _NumberOfSimultConnections;
        private DlmsTypeLongUnsigned _InactivityTimeout;


        public DlmsTcpUdpSetup()
        { }

        public DlmsTcpUdpSetup(DlmsTypeOctetString logicalName) 
            : base(logicalName)
        {}

        public DlmsTcpUdpSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) 
            : base(baseName, logicalName)
        {}

        public DlmsTypeLongUnsigned TcpUdpPort
        {
            get { return _TcpUdpPort; }
            set { _TcpUdpPort = value; }
        }

        public DlmsTypeOctetString IpReference
        {
            get{ return _IpReference; }
            set { _IpReference = value; }
        }
        public DlmsTypeLongUnsigned Mss
        {
            get { return _Mss; }
            set { _Mss = value; }
        }
        public DlmsTypeUnsigned NumberOfSimultConnections
        {
            get { return _NumberOfSimultConnections; }
            set { _NumberOfSimultConnections = value; }
        }
        public DlmsTypeLongUnsigned InactivityTimeout
        {
            get { return _InactivityTimeout; }
            set { _InactivityTimeout = value; }
        }

        public override ushort ClassId => CLASS_ID;

        /// <summary>
        /// Builds the description from three attributes only, the port, the connection count and
        /// the inactivity timeout, through the inherited getAttributeDescriptions.
        /// </summary>
        public override string? DisplayDescription => getAttributeDescriptions(new sbyte[] { TcpUdpPortAttribute, NumberOfSimultConnectionsAttribute, InactivityTimeoutAttribute });



        public override bool ClassVersionSupported(byte version)
        {
            return version == 0;
        }


        /// <summary>
        /// Highest attribute id defined here (6).
        /// </summary>
        public override int LastAttributeId => InactivityTimeoutAttribute;


        public override string? GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case (TcpUdpPortAttribute): return "TCP-UDP_port";
                case (IpReferenceAttribute): return "IP_reference";
                case (MssAttribute): return "MSS";
                case (NumberOfSimultConnectionsAttribute): return "nb_of_sim_conn";
                case (InactivityTimeoutAttribute): return "inactivity_time_out";
            }
            return base.GetAttributeName(attributeId);
        }


        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case (TcpUdpPortAttribute): return TcpUdpPort;
                case (IpReferenceAttribute): return IpReference;
                case (MssAttribute): return Mss;
                case (NumberOfSimultConnectionsAttribute): return NumberOfSimultConnections;
                case (InactivityTimeoutAttribute): return InactivityTimeout;
            }
            return base.GetAttributeValue(id);
        }

        /// <summary>
        /// Owned ids are written by property name rather than by typed branches, so the accepted
        /// value type is whatever the property's declared type allows. A null value is handed on to
        /// the reflection call unchanged.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case (TcpUdpPortAttribute): setAttributeProperty(value!, nameof(TcpUdpPort)); break;
                case (IpReferenceAttribute): setAttributeProperty(value!, nameof(IpReference)); break;
                case (MssAttribute): setAttributeProperty(value!, nameof(Mss)); break;
                case (NumberOfSimultConnectionsAttribute): setAttributeProperty(value!, nameof(NumberOfSimultConnections)); break;
                case (InactivityTimeoutAttribute): setAttributeProperty(value!, nameof(InactivityTimeout)); break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// The short name is BaseName plus 8 per step above id 1: id 2 gives BaseName + 8 and id 6
        /// gives BaseName + 40. No id range is checked, so id 1 yields BaseName itself; the cast
        /// keeps the low 16 bits.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (BaseName == null) throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));
            int offs = (id - 1) * 8;
            return new DlmsTypeLong((ushort)(BaseName.Value + offs));

        }

        /// <summary>
        /// Inverse of GetAttributeVariableName using integer division. With BaseName 0x100, short
        /// name 0x118 gives 24 / 8 + 1 = 4, the MSS attribute, and 0x11C also gives 4 because the
        /// remainder is dropped.
        /// </summary>
        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null) throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));
            return (sbyte)((shortName - BaseName.Value) / 8 + 1);
        }


        /// <summary>
        /// Sets the public property named attributePropertyName on the runtime type through
        /// reflection, and nameof in the callers keeps these names in step with the properties. A
        /// value the property cannot take, or a name that finds no property, ends in the catch. The
        /// catch rethrows a DlmsException of kind InvalidDataFormat naming the value's type, or
        /// "null".
        /// </summary>
        private void setAttributeProperty(DlmsType value, string attributePropertyName)
        {
            try
            {
                PropertyInfo attribute = GetType().GetProperty(attributePropertyName)!;
                attribute.SetValue(this, value, null);
            }
            catch
            {
                string valueType = value == null ? "null" : value.GetType().Name;
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, valueType, attributePropertyName));
            }
        }

    }
}
