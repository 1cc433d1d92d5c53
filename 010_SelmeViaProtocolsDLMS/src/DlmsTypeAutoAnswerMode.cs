/*
 * Describes the auto-answer mode enum value as text. The four defined modes come from resources,
 * codes of 200 and up are shown as their number with a manufacturer-specific label, and codes 4 to
 * 199 fall back to their plain number. ValueAsString casts the stored byte to Mode and passes it
 * to GetModeDescription.
 */
using System.Resources;
using System.Text;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeAutoAnswerMode : DlmsTypeEnum
    {
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAutoAnswerMode));
        private static string rsLineDedicatedToTheDevice { get { return rm.GetString("LineDedicatedToTheDevice"); } }
        private static string rsSharedLineLimitedNumberOfCalls { get { return rm.GetString("SharedLineLimitedNumberOfCalls"); } }
        private static string rsSharedLineLimitedNumberOfSuccessfulCalls { get { return rm.GetString("SharedLineLimitedNumberOfSuccessfulCalls"); } }
        private static string rsCurrentlyNoModemConnected { get { return rm.GetString("CurrentlyNoModemConnected"); } }
        private static string rsManufacturerSpecific { get { return rm.GetString("ManufacturerSpecific"); } }

        public static string GetModeDescription(Mode value)
        {
            switch (value)
            {
                case Mode.LineDedicatedToTheDevice:
                    return rsLineDedicatedToTheDevice;
                case Mode.SharedLineLimitedNumberOfCalls:
                    return rsSharedLineLimitedNumberOfCalls;
                case Mode.SharedLineLimitedNumberOfSuccessfulCalls:
                    return rsSharedLineLimitedNumberOfSuccessfulCalls;
                case Mode.CurrentlyNoModemConnected:
                    return rsCurrentlyNoModemConnected;
                default:
                    // ManufacturerSpecific has no case label, so 200 itself lands here too; 231,
                    // for example, becomes 231 followed by the manufacturer-specific text in
                    // parentheses.
                    if (value >= Mode.ManufacturerSpecific)
                        return $"{(byte)value} ({rsManufacturerSpecific})";
                    // Enum ToString on an undefined value such as 7 yields the digits "7".
                    return value.ToString();
            }
        }

        public enum Mode : byte
        {
            LineDedicatedToTheDevice = 0,
            SharedLineLimitedNumberOfCalls = 1,
            SharedLineLimitedNumberOfSuccessfulCalls = 2,
            CurrentlyNoModemConnected = 3,
            /// <summary>
            /// Marks the start of the manufacturer range; the comparison in GetModeDescription
            /// treats every byte from here to 255 as manufacturer specific.
            /// </summary>
            ManufacturerSpecific = 200,
        }

        public DlmsTypeAutoAnswerMode()
        {
        }
        public DlmsTypeAutoAnswerMode(byte value)
            : base(value)
        {
        }

        public override string ValueAsString => GetModeDescription((Mode)value);
    }
}
