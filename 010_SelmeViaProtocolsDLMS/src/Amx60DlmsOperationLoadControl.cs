/*
 * Gives typed access to a four-item DLMS structure holding load control operation parameters: a
 * double-long-unsigned duration, a boolean restore flag, an unsigned tariff and an octet string of
 * relay changes. The default constructor builds a template of default-valued items and passes it
 * through the cloning constructor, so both paths run the same count and type checks. The
 * properties then read and write inherited values slots 0 to 3 by position, casting each to its
 * expected DLMS type.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// @summary Load control parameters for AMX60 model's customized operation ACD Comp TOU ctrl
    /// </summary>
    public class Amx60DlmsOperationLoadControl : DlmsTypeStructure
    {
        /// <summary>
        /// @brief Default constructor
        /// </summary>
        public Amx60DlmsOperationLoadControl()
            : this(new DlmsTypeStructure(new DlmsType[] {
                new DlmsTypeDoubleLongUnsigned(),
                new DlmsTypeBoolean(),
                new DlmsTypeUnsigned(),
				new DlmsTypeOctetString()
			}))
        {
        }

        /// <summary>
        /// @brief Cloning constructor
        /// </summary>
        /// <param name="source">Source array</param>
        /// <exception cref="DlmsException">In case of invalidly specified source</exception>
        public Amx60DlmsOperationLoadControl(DlmsTypeStructure? source)
            : base(source?.ValueAsArray)
        {
            // The item count must be exactly 4; a structure of 3 or 5 items is rejected before any
            // slot is inspected, which keeps the fixed-index properties in range.
            if (4 != source.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"Amx60DlmsOperationControl: Invalid count in items in Source, expecting 4.");

            // Each slot may be null or of its expected type; any other DLMS type raises
            // InvalidDataFormat, so the casts in the property getters only meet null or the right
            // type.
            if (null != source[0] && source[0] is not DlmsTypeDoubleLongUnsigned)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"Amx60DlmsOperationControl: Invalid type in Source.");

            if (null != source[1] && source[1] is not DlmsTypeBoolean)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"Amx60DlmsOperationControl: Invalid type in Source.");

            if (null != source[2] && source[2] is not DlmsTypeUnsigned)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"Amx60DlmsOperationControl: Invalid type in Source.");

            if (null != source[3] && source[3] is not DlmsTypeOctetString)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"Amx60DlmsOperationControl: Invalid type in Source.");
        }

        /// <summary>
        /// Returns a fixed label instead of rendering the four item values.
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                return "DLMS Operation control";
            }
        }

        /// <summary>
        /// Duration
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeDoubleLongUnsigned Duration
        {
            get { return (DlmsTypeDoubleLongUnsigned)values[0]; }
            set { values[0] = value; }
        }

        /// <summary>
        /// Restore state when duration expires
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeBoolean Restore
        {
            get { return (DlmsTypeBoolean)values[1]; }
            set { values[1] = value; }
        }
        
        /// <summary>
        /// Tariff maps to slot 2; like the other properties it is excluded from XML serialization
        /// and only views the shared values array.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Tariff
        {
            get { return (DlmsTypeUnsigned)values[2]; }
            set { values[2] = value; }
        }
        
        /// <summary>
        /// Relay changes
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeOctetString Relays
        {
            get { return (DlmsTypeOctetString)values[3]; }
            set { values[3] = value; }
        }
    }
}
