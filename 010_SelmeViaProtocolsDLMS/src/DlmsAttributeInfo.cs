namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Selector and parameters of a selective access, as a request sends them.
    /// </summary>
    public class DlmsSelectiveAccessParams
    {
        private sbyte _Selector;
        private DlmsType _Parameters;

        public DlmsSelectiveAccessParams(sbyte selector, DlmsType parameters)
        {
            _Selector = selector;
            _Parameters = parameters;
        }

        public DlmsSelectiveAccessDescriptor CreateSelectiveAccessDecriptor()
        {
            return new DlmsSelectiveAccessDescriptor((byte)_Selector, _Parameters);
        }
    }

    /// <summary>
    /// One attribute to read or write: its id, a text for status lines and an optional selective
    /// access.
    /// </summary>
    public class DlmsAttributeInfo
    {
        public DlmsAttributeInfo(sbyte id, string description)
            : this(id, description, null)
        {
        }

        public DlmsAttributeInfo(sbyte id, string description, DlmsSelectiveAccessParams selectiveAccess)
        {
            AttributeID = id;
            ShortDescription = description;
            SelectiveAccess = selectiveAccess;
        }

        public sbyte AttributeID { get; private set; }

        public DlmsSelectiveAccessParams SelectiveAccess { get; private set; }

        public string ShortDescription { get; private set; }

        public string FullDescription
        {
            get { return AttributeID + " (" + ShortDescription + ")"; }
        }

        public override string ToString()
        {
            return FullDescription;
        }
    }

    /// <summary>
    /// One method to invoke: its id, a text for status lines and optional invocation parameters.
    /// </summary>
    public class DlmsMethodInfo
    {
        public DlmsMethodInfo(sbyte id, string description)
            : this(id, description, null)
        {
        }

        public DlmsMethodInfo(sbyte id, string description, DlmsType parameters)
        {
            MethodId = id;
            ShortDescription = description;
            InvocationParameters = parameters;
        }

        public sbyte MethodId { get; private set; }

        public DlmsType InvocationParameters { get; private set; }

        public string ShortDescription { get; private set; }

        public string FullDescription
        {
            get { return MethodId + " (" + ShortDescription + ")"; }
        }
    }
}
