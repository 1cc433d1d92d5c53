using System;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Alternative name: Command Target
    /// ClassId: 1 | Version: 0
    /// </summary>
    public class DlmsData : DlmsObject
    {
        #region constants

        public const sbyte VALUE_ATTR_ID = 2;

        // class id
        public const ushort CLASS_ID = 1;

        #endregion

        #region constructors

        public DlmsData()
            : base()
        {
            _Value = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsData class with specified parameter types
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        public DlmsData(DlmsTypeOctetString logicalName)
            : base(logicalName)
        {
            _Value = null;
        }

        /// <summary>
        /// Initializes a new instance of the DlmsData class with specified parameter types
        /// </summary>
        /// <param name="baseName">Base name of the object</param>
        /// <param name="logicalName">Logical name of the object (optional)</param>
        public DlmsData(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
            : base(baseName, logicalName)
        {
            _Value = null;
        }


        /// <summary>
        /// Initializes a new instance of the DlmsData class with specified parameters
        /// </summary>
        /// <param name="logicalName">Logical name of the object</param>
        /// <param name="value">Value of the data item</param>
        public DlmsData(DlmsTypeOctetString logicalName, DlmsType value)
            : base(logicalName)
        {
            _Value = value;
        }

        #endregion

        #region class overrides

        public override ushort ClassId
        {
            get { return CLASS_ID; }
        }

        DlmsType _Value;
        /// <summary>
        /// Gets or sets the Value item
        /// </summary>
        public DlmsType Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
            }
        }

        /// <summary>
        /// Gets the string representation of the Value with unit if any.
        /// </summary>
        public virtual string ValueAsString
        {
            get
            {
                // A null value gives a null string, not an empty one, so callers must check for
                // null.
                if (this.Value == null)
                    return null;
                else
                    return this.Value.ValueAsString;
            }
        }

        public override string DisplayDescription
        {
            get { return this.getAttributeDescriptions(new sbyte[] { VALUE_ATTR_ID }); }
        }

        public override bool ClassVersionSupported(byte version)
        {
            return (version == 0); // version 0 is supported
        }

        public override int LastAttributeId
        {
            // Version 0 has only logical name and value, so 2 is the last attribute id.
            get { return 2; } // version 0 has 2 attributes
        }

        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case VALUE_ATTR_ID: return "value";
                default: return base.GetAttributeName(attributeId);
            }
        }


        public override DlmsType GetAttributeValue(sbyte id)
        {
            switch (id)
            {
                case VALUE_ATTR_ID: return this.Value;
                default: return base.GetAttributeValue(id);
            }
        }

        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                // Any value type is accepted and null is stored as is; this class does no type
                // check on its single data attribute.
                case VALUE_ATTR_ID:
                    this.Value = (DlmsType)value;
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
            // Short-name addressing needs BaseName; the value attribute sits 8 above it.
            if (this.BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", this.GetType().Name));
            switch (id)
            {
                case 0x2:
                    // With BaseName 0x1000 the value attribute is at 0x1008; a base name near
                    // 65535 wraps through the ushort cast.
                    return new DlmsTypeLong((ushort)(this.BaseName.Value + 0x08));
                default:
                    return base.GetAttributeVariableName(id);
            }
        }

        public override sbyte GetAttributeId(ushort shortName)
        {
            if (this.BaseName == null)
                throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", this.GetType().Name));
            // A short name below BaseName wraps to a large offset and goes to the base class
            // instead of matching 8.
            DlmsTypeLong id = new DlmsTypeLong((ushort)(shortName - this.BaseName.Value));

            switch (id.Value)
            {
                // This is the inverse of the offset 0x08 used in GetAttributeVariableName.
                case 8:
                    return VALUE_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }

        #endregion
        #region statics

        private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsData));
        private static string rsValueNotRead { get { return rm.GetString("ValueNotRead"); } }

        #endregion
    }

}
