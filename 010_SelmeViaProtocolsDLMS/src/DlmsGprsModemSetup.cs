/*
 * Models a DLMS object of class 45 with three attributes: apn, pin code and quality of service,
 * kept as ids 2, 3 and 4. Generic attribute access works by id. GetAttributeName,
 * GetAttributeValue and SetAttributeValue switch on the id and pass any other id to the base
 * class. Short-name addressing maps the same ids to offsets 8, 16 and 24 from BaseName.
 * GetAttributeVariableName and GetAttributeId are inverses for those offsets and need BaseName to
 * be set first.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsGprsModemSetup : DlmsObject
    {
        #region Constructor


        /// <summary>
        /// Every constructor leaves all three attributes null until they are set. The base
        /// constructor decides whether logical name or base name is filled.
        /// </summary>
        public DlmsGprsModemSetup()
            : base()
        {
            _Apn = null;
            _PinCode = null;
            _QualityOfService = null;
        }

        public DlmsGprsModemSetup(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            _Apn = null;
            _PinCode = null;
            _QualityOfService = null;
        }

        public DlmsGprsModemSetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            _Apn = null;
            _PinCode = null;
            _QualityOfService = null;
        }


        #endregion  Constructor

        #region Properties

        /// <summary>
        /// Only ids 2 and 3 have named constants. Id 4 appears as a literal in the switches below,
        /// so renumbering means editing those too.
        /// </summary>
        public const sbyte APN_ATTR_ID = 2;
        public const sbyte PIN_CODE_ATTR_ID = 3;
        public const ushort CLASS_ID = 45;

        private DlmsTypeOctetString _Apn;
        private DlmsTypeLongUnsigned _PinCode;
        private DlmsTypeQuos _QualityOfService;

        public override UInt16 ClassId
        {
            get { return CLASS_ID; }
        }


        public DlmsTypeOctetString Apn
        {
            get { return _Apn; }
            set { _Apn = value; }
        }
        public DlmsTypeLongUnsigned PinCode
        {
            get { return _PinCode; }
            set { _PinCode = value; }
        }
        public DlmsTypeQuos QualityOfService
        {
            get { return _QualityOfService; }
            set { _QualityOfService = value; }
        }


        /// <summary>
        /// Only attribute 2 is passed, so the description is built from the apn alone.
        /// </summary>
        public override string DisplayDescription
        {
            get
            {
                return getAttributeDescriptions(
                new sbyte[] { 2 });
            }
        }


        #endregion Properties

        #region Class version

        /// <summary>
        /// Class version 0 is the only version accepted.
        /// </summary>
        public override bool ClassVersionSupported(byte version)
        {
            return (version == 0);
        }

        #endregion Class version

        #region Public

        /// <summary>
        /// Ids 2 to 4 are the ones this class handles itself.
        /// </summary>
        public override int LastAttributeId
        {
            get
            {
                return 4;
            }
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case 2:
                    return "apn";

                case 3:
                    return "pin_code";

                case 4:
                    return "quality_of_service";

                default:
                    return base.GetAttributeName(attributeId);
            }
        }

        /// <summary>
        /// A returned attribute is null if it was never set or was cleared.
        /// </summary>
        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case 2:
                    return Apn;

                case 3:
                    return PinCode;

                case 4:
                    return QualityOfService;


                default:
                    return base.GetAttributeValue(id);
            }

        }

        /// <summary>
        /// For each known id, null clears the attribute and a value of the wrong type throws
        /// InvalidDataFormat naming the received type.
        /// </summary>
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case 2:
                    {
                        if (value == null)
                            Apn = null;
                        else if (value is DlmsTypeOctetString)
                            Apn = (DlmsTypeOctetString)value;
                        else
                            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Apn.",
                                    GetType().Name, value.GetType().Name));
                    }
                    break;
                case 3:
                    {
                        if (value == null)
                            PinCode = null;
                        else if (value is DlmsTypeLongUnsigned)
                            PinCode = (DlmsTypeLongUnsigned)value;
                        else
                            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for PinCode.",
                                    GetType().Name, value.GetType().Name));
                    }
                    break;
                case 4:
                    {
                        // Besides a ready DlmsTypeQuos, a plain DlmsTypeStructure is accepted and
                        // wrapped in a new DlmsTypeQuos. A caller holding a generic structure can
                        // therefore store it without converting it first.
                        if (value == null)
                            QualityOfService = null;
                        else if (value is DlmsTypeQuos)
                            QualityOfService = (DlmsTypeQuos)value;
                        else if (value is DlmsTypeStructure)
                            QualityOfService = new DlmsTypeQuos((DlmsTypeStructure)value);
                        else
                            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for QualityOfService.",
                                    GetType().Name, value.GetType().Name));
                    }
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }


        /// <summary>
        /// Each attribute's short name is BaseName plus 8 times (id minus 1). For example, BaseName
        /// 0x100 gives apn 0x108, pin code 0x110 and quality of service 0x118.
        /// </summary>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // BaseName is a precondition here. Without it no short name can be formed, so the call
            // throws instead of returning a value.
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsGprsModemSetup.GetAttributeVariableName: BaseName is null.",
                    GetType().Name));

            switch (id)
            {
                case 2:
                    // The UInt16 cast keeps only the low 16 bits if the sum exceeds 0xFFFF.
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 8));

                case 3:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 16));

                case 4:
                    return new DlmsTypeLong((UInt16)(BaseName.Value + 24));


                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        /// <summary>
        /// Reverses GetAttributeVariableName by subtracting BaseName and matching the offset.
        /// </summary>
        public override sbyte GetAttributeId(UInt16 shortName)
        {
            if (BaseName == null)
                throw new DlmsException(string.Format("DlmsGprsModemSetup.GetAttributeId: BaseName is null.",
                    GetType().Name));

            // A shortName below BaseName wraps to a large UInt16 and matches no case here. For
            // example, BaseName 0x100 and shortName 0x110 give offset 16, which maps to id 3.
            DlmsTypeLong num = new DlmsTypeLong((UInt16)(shortName - BaseName.Value));
            switch (num.Value)
            {
                case 8:
                    return 2;

                case 16:
                    return 3;

                case 24:
                    return 4;
            }
            // Offsets other than 8, 16 and 24 are resolved by the base class.
            return base.GetAttributeId(shortName);
        }
        #endregion Public
    }
}
