/*
 * Holds a method access mode as an enum byte and describes it with text from a resource manager.
 * It can be built from an enum or a boolean. The static lookup maps the three known
 * DlmsMethodAccessMode values to their texts.
 */
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeMethodAccessMode : DlmsTypeEnum
    {
        public DlmsTypeMethodAccessMode() { }

        public DlmsTypeMethodAccessMode(DlmsTypeEnum source) 
        {
            this.value = source.Value;
        }

        public DlmsTypeMethodAccessMode(DlmsTypeBoolean source)
        {
            // True maps to 1 and false to 0; the text then depends on which DlmsMethodAccessMode
            // member has that value.
            this.value = (byte) (source.Value?1:0);
        }

        public override string ValueAsString
        {
            get
            {
                return GetAccessModeDescription(value);
            }
        }

        public static string GetAccessModeDescription(byte value)
        {
            switch (value)
            {
                case (byte)DlmsMethodAccessMode.NoAccess:
                    return rsNoAccess;
                case (byte)DlmsMethodAccessMode.Access:
                    return rsAccess;
                case (byte)DlmsMethodAccessMode.AuthenticatedAccess:
                    return rsAuthenticatedAccess;
                // Any other byte yields the generic Unknown text; no exception is thrown.
                default:
                    return rsUnknown;
            }
        }

        private static System.Resources.ResourceManager rm = new SelmeVia.CompactResourceManager(typeof(DlmsTypeMethodAccessMode));
        private static string rsNoAccess { get { return rm.GetString("NoAccess"); } }
        private static string rsAccess { get { return rm.GetString("Access"); } }
        private static string rsAuthenticatedAccess { get { return rm.GetString("AuthenticatedAccess"); } }
        private static string rsUnknown { get { return rm.GetString("Unknown"); } }
    }
}
