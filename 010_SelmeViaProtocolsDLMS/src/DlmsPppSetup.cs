/*
 * Models the PPP setup object (class id 44, version 0) with four attributes, ids 2 to 5: a PHY
 * reference, LCP options, IPCP options and a PPP authentication value. GetAttributeValue returns
 * the stored value for an id. SetAttributeValue checks and converts incoming values per attribute,
 * wrapping a plain DlmsTypeArray into the matching typed options array and storing the
 * authentication value unchecked. Short names follow BaseName plus 8*(n-1) in
 * GetAttributeVariableName and its inverse GetAttributeId, and ids outside 2 to 5 are passed to
 * the base class.
 */
namespace SelmeVia.Protocols.DLMS
{
    /*
        This IC is used to model the configuration of the Point-to-Point Protocol communication profile.
    */
    public class DlmsPppSetup : DlmsObject
    {
        /// <summary>
        /// Attribute ids 2 to 5; PppAuthenticationAttribute doubles as LastAttributeId.
        /// </summary>
        public const int PhyReferenceAttribute = 2;
        public const int LcpOptionsAttribute = 3;
        public const int IpcpOptionsAttribute = 4;
        public const int PppAuthenticationAttribute = 5;

        public const ushort CLASS_ID = 44;

        private DlmsTypeOctetString _PhyReference;
        private DlmsTypeLcpOptionsArray _LcpOptions;
        private DlmsTypeIpcpOptionsArray _IpcpOptions;
        /// <summary>
        /// Typed as plain DlmsType, so PPP_authentication can hold any DLMS data value or null.
        /// </summary>
        private DlmsType? _PPPAuthentication;

        public DlmsPppSetup() : base()
        {
        }

        public DlmsPppSetup(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        public DlmsPppSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
        {
        }

        /*
            Reference to the IEC 61334 IC used by the PPP profile as I/O port.
         */
        public DlmsTypeOctetString PhyReference { get => _PhyReference; set => _PhyReference = value; }

        public DlmsTypeLcpOptionsArray LcpOptions { get => _LcpOptions; set => _LcpOptions = value; }
        public DlmsTypeIpcpOptionsArray IpcpOptions { get => _IpcpOptions; set => _IpcpOptions = value; }
        public DlmsType? PppAuthentication { get => _PPPAuthentication; set => _PPPAuthentication = value; }

        public override ushort ClassId
        {
            get
            {
                return CLASS_ID;
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Only version 0 of this class is accepted.
            return (version == 0);
        }

        public override int LastAttributeId
        {
            get { return PppAuthenticationAttribute; }
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case PhyReferenceAttribute:
                    return "PHY_reference";
                case LcpOptionsAttribute:
                    return "LCP_options";
                case IpcpOptionsAttribute:
                    return "IPCP_options";
                case PppAuthenticationAttribute:
                    return "PPP_authentication";

                default:
                    return base.GetAttributeName(attributeId);
            }
        }



        public override DlmsType? GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case PhyReferenceAttribute:
                    return PhyReference;

                case LcpOptionsAttribute:
                    return LcpOptions;

                case IpcpOptionsAttribute:
                    return IpcpOptions;

                case PppAuthenticationAttribute:
                    return PppAuthentication;

                default:
                    return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType? value)
        {
            switch (id)
            {
                case PhyReferenceAttribute:
                    if (value == null)
                        PhyReference = null;
                    else
                    {
                        // A valid value is not stored as is: its raw bytes are wrapped in a new
                        // DlmsTypeOctetString, so PhyReference is a different object from the one
                        // passed in.
                        DlmsTypeOctetString? str = value as DlmsTypeOctetString;
                        if (str != null)
                            PhyReference = new DlmsTypeOctetString((byte[])str.ValueAsRawData!);
                        else
                            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, "PhyReference"));
                    }
                    break;
                case LcpOptionsAttribute:
                    if (value == null)
                        LcpOptions = null;
                    else
                    {
                        // An already typed LCP options array is stored as the same object, and
                        // only a generic DlmsTypeArray is wrapped through the
                        // DlmsTypeLcpOptionsArray constructor; anything else throws
                        // InvalidDataFormat.
                        DlmsTypeLcpOptionsArray? lcpOptionsArray = value as DlmsTypeLcpOptionsArray;
                        if (lcpOptionsArray != null)
                            LcpOptions = lcpOptionsArray;
                        else
                        {
                            DlmsTypeArray? dlmsArray = value as DlmsTypeArray;

                            if (dlmsArray != null)
                                LcpOptions = new DlmsTypeLcpOptionsArray(dlmsArray);
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, "LcpOptions"));
                        }
                    }
                    break;
                case IpcpOptionsAttribute:
                    if (value == null)
                        IpcpOptions = null;
                    else
                    {
                        // Same two-step acceptance as LCP options: a typed IPCP array is kept, a
                        // generic DlmsTypeArray is wrapped, and anything else throws.
                        DlmsTypeIpcpOptionsArray? ipcpOptionsAray = value as DlmsTypeIpcpOptionsArray;
                        if (ipcpOptionsAray != null)
                            IpcpOptions = ipcpOptionsAray;
                        else
                        {
                            DlmsTypeArray? dlmsArray = value as DlmsTypeArray;

                            if (dlmsArray != null)
                                IpcpOptions = new DlmsTypeIpcpOptionsArray(dlmsArray);
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", GetType().Name, value.GetType().Name, "IpcpOptions"));
                        }
                    }

                    break;

                case PppAuthenticationAttribute:
                    // No type check here: any DlmsType, or null, is stored as given.
                    PppAuthentication = value;
                    break;

                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // Needs a base name; without one short-name addressing cannot work and the method
            // throws.
            if (BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", GetType().Name));

            // With BaseName 0x3000, id 4 gives offset 24 and short name 0x3018; every id is
            // mapped, even one beyond LastAttributeId.
            int absoluteShortName = (id - 1) * 8;

            return new DlmsTypeLong((ushort)(BaseName.Value + absoluteShortName));
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", GetType().Name));

            // Inverse mapping: 0x3018 - 0x3000 = 24, and 24 / 8 + 1 = 4; integer division maps
            // 0x3019 to 0x301F to 4 as well.
            return (sbyte)((shortName - BaseName.Value) / 8 + 1);
        }
    }
}
