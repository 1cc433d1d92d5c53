/*
 * Describes the auto-answer status enum value as text. Inactive, Active and Locked come from
 * resources bound to this type, and any other code is shown as its plain number. ValueAsString
 * casts the stored byte to Status and uses that mapping.
 */
using System.Resources;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAutoAnswerStatus : DlmsTypeEnum
    {
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAutoAnswerStatus));
        private static string rsInactive { get { return rm.GetString("Inactive"); } }
        private static string rsActive { get { return rm.GetString("Active"); } }
        private static string rsLocked { get { return rm.GetString("Locked"); } }

        public static string GetModeDescription(Status value)
        {
            switch (value)
            {
                case Status.Inactive:
                    return rsInactive;
                case Status.Active:
                    return rsActive;
                case Status.Locked:
                    return rsLocked;
                default:
                    // Codes without a case, such as 3, are undefined in Status, so ToString
                    // returns their digits, here "3".
                    return value.ToString();
            }
        }

        public enum Status : byte
        {
            Inactive = 0,
            Active = 1,
            Locked = 2,
        }

        public DlmsTypeAutoAnswerStatus()
        {
        }

        public DlmsTypeAutoAnswerStatus(byte value) 
            : base(value)
        {
        }

        public override string ValueAsString => GetModeDescription((Status)value);
    }
}
