namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Data of the LCP callback option: the callback operation and its message.
    /// </summary>
    public class DlmsTypeCallbackData : DlmsTypeStructure
    {
        public DlmsTypeCallbackData()
            : this(new DlmsTypeUnsigned(), new DlmsTypeOctetString())
        {
        }

        public DlmsTypeCallbackData(DlmsTypeUnsigned operation, DlmsTypeOctetString message)
            : base(new DlmsType[] { operation, message })
        {
        }

        /// <summary>
        /// Bytes of the encoded structure, as the option's own Length counts its parts (an
        /// operation 0 with no message gives 6).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeUnsigned Length
        {
            get { return new DlmsTypeUnsigned((byte)DlmsFrame.CreateRawDataWithTag(this).Count); }
        }
    }
}
