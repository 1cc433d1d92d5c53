/*
 * Turns an attribute access-mode enum value into localized text taken from a resource manager
 * bound to this type. GetAccessModeDescription maps codes 0 to 6 to their resource keys and any
 * other code to the Unknown entry; ValueAsString applies it to the current value.
 */
using System.Resources;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAttributeAccessMode : DlmsTypeEnum
    {
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAttributeAccessMode));
        /// <summary>
        /// Each of these properties calls GetString on every access, so this class caches no text.
        /// </summary>
        private static string rsNoAccess { get { return rm.GetString("NoAccess"); } }
        private static string rsReadOnly { get { return rm.GetString("ReadOnly"); } }
        private static string rsWriteOnly { get { return rm.GetString("WriteOnly"); } }
        private static string rsReadAndWrite { get { return rm.GetString("ReadAndWrite"); } }
        private static string rsAuthenticatedReadOnly { get { return rm.GetString("AuthenticatedReadOnly"); } }
        private static string rsAuthenticatedWriteOnly { get { return rm.GetString("AuthenticatedWriteOnly"); } }
        private static string rsAuthenticatedReadAndWrite { get { return rm.GetString("AuthenticatedReadAndWrite"); } }
        private static string rsUnknown { get { return rm.GetString("Unknown"); } }

        public static string GetAccessModeDescription(byte value)
        {
            switch (value)
            {
                case 0:
                    return rsNoAccess;
                case 1:
                    return rsReadOnly;
                case 2:
                    return rsWriteOnly;
                case 3:
                    return rsReadAndWrite;
                case 4:
                    return rsAuthenticatedReadOnly;
                case 5:
                    return rsAuthenticatedWriteOnly;
                case 6:
                    return rsAuthenticatedReadAndWrite;
                // Codes above 6, for example 7 or 255, all get the same Unknown text rather than
                // their number.
                default:
                    return rsUnknown;
            }
        }

        public DlmsTypeAttributeAccessMode()
        {
        }
        /// <summary>
        /// Copies only the numeric value, so the new object describes the same code using the
        /// access-mode texts.
        /// </summary>
        public DlmsTypeAttributeAccessMode(DlmsTypeEnum source)
        {
            Value = source.Value;
        }

        public override string ValueAsString => GetAccessModeDescription(value);
    }
}
