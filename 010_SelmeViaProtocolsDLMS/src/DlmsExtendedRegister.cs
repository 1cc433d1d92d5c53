using System;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// ClassId: 4 | Version: 0
    /// </summary>
    public class DlmsExtendedRegister : DlmsRegister
    {
        #region constants

        // attribute ids
        public const sbyte CAPTURE_TIME_ATTR_ID = 5;
        /// <summary>
        /// Status is attribute 4, directly after the attributes from the register base class, and
        /// capture time is 5.
        /// </summary>
        public const sbyte STATUS_ATTR_ID = 4;

        // class id
        public const ushort CLASS_ID = 4;

        #endregion

        #region fields

        DlmsType _Status;

        DlmsTypeDateTime _CaptureTime;

        #endregion

        #region constructors

        public DlmsExtendedRegister()
            : base()
        {
            _Status = null;
            _CaptureTime = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsExtendedRegister class with specified parameter
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        public DlmsExtendedRegister(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            _Status = null;
            _CaptureTime = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsExtendedRegister class with specified parameters
        /// </summary>
        /// <param name="baseName">Base name of the object</param>
        /// <param name="logicalName">Logical name of the object (optional)</param>
        public DlmsExtendedRegister(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            _Status = null;
            _CaptureTime = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsExtendedRegister class with specified parameters 
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        /// <param name="value">Value item</param>
        /// <param name="scalerUnit">Scale and unit for the variable item</param>
        /// <param name="status">Status item</param>
        /// <param name="captureTime">Capture time item</param>
        public DlmsExtendedRegister(DlmsTypeOctetString logicalName, DlmsType value, DlmsTypeScalerUnit scalerUnit
            , DlmsType status, DlmsTypeDateTime captureTime)
            : base(logicalName, value, scalerUnit)
        {
            this._Status = status;
            this._CaptureTime = captureTime;
        }

        #endregion

        #region class overrides

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        /// <summary>
        /// Gets or sets the Status item
        /// </summary>
        public DlmsType Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
            }
        }

        /// <summary>
        /// Gets or sets the Capture Time item
        /// </summary>
        public DlmsTypeDateTime CaptureTime
        {
            get
            {
                return _CaptureTime;
            }
            set
            {
                _CaptureTime = value;
            }
        }

        public override string DisplayDescription
        {
            get
            {
                // The capture time is appended in parentheses only when it is set, for example a
                // value and unit followed by the date in brackets.
                string s = this.ValueWithUnit;
                if (this.CaptureTime != null)
                    s += " (" + this.CaptureTime.ValueAsString + ")";
                return s;
            }
        }

        public string ValueWithUnit
        {
            // This exposes the register's own description so the override above can build on it
            // without recursing into itself.
            get { return base.DisplayDescription; }
        }

        public override bool ClassVersionSupported(byte version)
        {
            return (version == 0); // version 0 is supported
        }

        public override int LastAttributeId
        {
            // Ids up to 3 come from the register base class; this class adds 4 and 5.
            get { return 5; } // version 0 has 5 attributes
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case STATUS_ATTR_ID: return "status";
                case CAPTURE_TIME_ATTR_ID: return "capture_time";
            }
            return base.GetAttributeName(attributeId);
        }

        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case STATUS_ATTR_ID: return this.Status;
                case CAPTURE_TIME_ATTR_ID: return this.CaptureTime;
            }
            return base.GetAttributeValue(id);
        }

        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                // Status accepts any value type, including null, while capture time below is
                // type-checked.
                case STATUS_ATTR_ID:
                    this.Status = (DlmsType)value;
                    break;
                // Capture time accepts a date-time or an octet string, which is wrapped into a new
                // date-time; null clears it and any other type throws.
                case CAPTURE_TIME_ATTR_ID:
                    if (value == null)
                        this.CaptureTime = null;
                    else
                        if (value is DlmsTypeDateTime)
                        this.CaptureTime = (DlmsTypeDateTime)value;
                    else
                        if (value is DlmsTypeOctetString)
                        this.CaptureTime = new DlmsTypeDateTime((DlmsTypeOctetString)value);
                    else
                        throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, string.Format("DlmsExtendedRegister.SetAttributeValue: Invalid value type ({0}) for CaptureTime.", value.GetType().Name));
                    break;
                default:
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        /// <summary>
        /// Gets the short name of the specified attribute using its id.
        /// Uses the object's BaseName.
        /// </summary>
        /// <param name="id">The attribute id; must be greater than 0</param>
        /// <returns>Short name for the attribute; 0 if the attribute id is invalid</returns>
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            if (this.BaseName == null)
                throw new DlmsException(string.Format("{0}.GetAttributeVariableName: BaseName is null.", this.GetType().Name));
            switch (id)
            {
                case 0x04: // status
                    // Offsets follow the same 8-per-attribute spacing as the base class, so status
                    // is BaseName + 0x18 and capture time BaseName + 0x20.
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x18));
                case 0x05: // capture time
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x20));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (this.BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", this.GetType().Name));
            // Offsets that match neither 0x18 nor 0x20, including wrapped ones from a short name
            // below BaseName, are resolved by the register base class.
            DlmsTypeLong id = new DlmsTypeLong((ushort)(shortName - this.BaseName.Value));

            switch (id.Value)
            {
                case 0x18:
                    return STATUS_ATTR_ID; // status
                case 0x20:
                    return 0x05; // capture time
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion
    }

}
