using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Represents the DLMS type don't care.
    /// </summary>
    public class DlmsTypeDontCare : DlmsTypeSimple
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDontCare"/> class.
        /// </summary>
        public DlmsTypeDontCare() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeDontCare"/> class.
        /// Parses DlmsTypeDontCare data in branch-of-bytes.
        /// </summary>
        /// <param name="rawData">Branch-of-bytes representing DlmsTypeDontCare value.</param>
        public DlmsTypeDontCare(ByteBuffer rawData)
        {
            // A don't-care value carries no payload. Only a non-null, zero-length buffer is
            // accepted; anything else throws.
            parseRawData(rawData);
        }

        #endregion

        #region Members

        /// <summary>
        /// Defines the type identifier.
        /// </summary>
        public const byte TYPE_ID = 255;
        /// <summary>
        /// Defines the fixed length of value.
        /// </summary>
        public const byte VALUE_SIZE = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type name.
        /// </summary>
        public override string TypeName => "dont-care";

        /// <summary>
        /// Gets or sets the value of the DlmsTypeDontCare in invariant string representation.
        /// </summary>
        [XmlAttribute]
        public override string ValueAsInvariantString
        {
            // There is no value to serialize, so null is returned and any assigned text is
            // discarded.
            get => null;
            set { }
        }

        /// <summary>
        /// Gets the value of the DlmsTypeDontCare in string representation.
        /// </summary>
        public override string ValueAsString => ValueAsInvariantString;

        /// <summary>
        /// Gets the value of the DlmsTypeDontCare in raw data format.
        /// </summary>
        [XmlIgnore]
        public override ByteBuffer ValueAsRawData
        {
            // Each read returns a new empty buffer, which matches VALUE_SIZE 0.
            get => createRawData();
            set => parseRawData(value);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Creates raw data from ... nothing.
        /// </summary>
        /// <returns>Empty byte buffer.</returns>
        private static ByteBuffer createRawData() { return new ByteBuffer(); }

        /// <summary>
        /// Parses raw data.
        /// </summary>
        /// <param name="rawData">Byte buffer with raw data.</param>
        private static void parseRawData(ByteBuffer rawData)
        {
            if (rawData == null) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDontCare.parseRawData: RawData is null.");
            // Any payload byte throws, because the type's fixed length is zero.
            if (rawData.Count != 0) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDontCare.parseRawData: Invalid data length.");
        }
        #endregion
    }
}
