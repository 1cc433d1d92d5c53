/*
 * Defines the byte tags that start DLMS APDUs, and sorts a tag into the global-ciphered (GLO_) or
 * dedicated-ciphered (DED_) family. Most protected tags are the plain service tag plus a fixed
 * offset. The plain tags are what other code compares with the first byte of an unwrapped APDU,
 * for example the event-notification check in the frame wrappers.
 */
namespace SelmeVia.Protocols.DLMS
{
    public static class DlmsFrameTags
    {
        /// <summary>
        /// Global-ciphered forms sit 8 above the plain tags, e.g. GLO_GET_REQ 200 = GET_REQ 192 + 8
        /// and GLO_SET_REQ 201 = SET_REQ 193 + 8.
        /// </summary>
        public const byte GLO_GET_REQ = 200;
        public const byte GLO_SET_REQ = 201;
        public const byte GLO_EVENT_NOTIF_REQ = 202;
        public const byte GLO_ACTION_REQ = 203;
        public const byte GLO_GET_RESP = 204;
        public const byte GLO_SET_RESP = 205;
        public const byte GLO_EVENT_NOTIF_RESP = 206;
        public const byte GLO_ACTION_RESP = 207;
        /// <summary>
        /// Initiate tags don't follow the +8 pattern: the plain initiate-request is 1, its global
        /// form 33 and its dedicated form 65, offsets of 32 and 64.
        /// </summary>
        public const byte GLO_INITIATE_REQ = 33;
        public const byte GLO_INITIATE_RESP = 40;

        /// <summary>
        /// Dedicated forms sit 16 above the plain tags, e.g. DED_GET_REQ 208 = GET_REQ 192 + 16 and
        /// DED_ACTION_REQ 211 = ACTION_REQ 195 + 16.
        /// </summary>
        public const byte DED_GET_REQ = 208;
        public const byte DED_SET_REQ = 209;
        public const byte DED_EVENT_NOTIF_REQ = 210;
        public const byte DED_ACTION_REQ = 211;
        public const byte DED_GET_RESP = 212;
        public const byte DED_SET_RESP = 213;
        public const byte DED_EVENT_NOTIF_RESP = 214;
        public const byte DED_ACTION_RESP = 215;
        public const byte DED_INITIATE_REQ = 65;
        public const byte DED_INITIATE_RESP = 72;

        public const byte INITITATE_REQ = 0x01;

        public const byte GET_REQ = 192;
        public const byte GET_RESP = 196;

        public const byte SET_REQ = 193;

        public const byte READ_REQ = 5;
        public const byte WRITE_REQ = 6;
        public const byte WRITE_RESP = 13;

        public const byte EVENT_NOTIF_REQ = 194;
        public const byte ACTION_REQ = 195;

        public const byte USER_INFORMATION_FIELD = 0xBE;

        /// <summary>
        /// Returns true only for the ten DED_ tags, so callers can tell a dedicated-key APDU from a
        /// global one. Any other byte, including the plain and GLO_ tags, gives false.
        /// </summary>
        public static bool IsDedicated(byte tag)
        {
            switch (tag)
            {
                case DED_GET_REQ:
                case DED_SET_REQ:
                case DED_ACTION_REQ:
                case DED_EVENT_NOTIF_REQ:
                case DED_GET_RESP:
                case DED_SET_RESP:
                case DED_EVENT_NOTIF_RESP:
                case DED_ACTION_RESP:
                case DED_INITIATE_REQ:
                case DED_INITIATE_RESP:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True for all twenty GLO_ and DED_ tags. Plain tags such as GET_REQ 192 or READ_REQ 5
        /// give false. IsDedicated is the narrower test within this set.
        /// </summary>
        public static bool IsProtectedApduTag(byte tag)
        {
            switch (tag)
            {
                case DlmsFrameTags.GLO_GET_REQ:
                case DlmsFrameTags.GLO_GET_RESP:
                case DlmsFrameTags.GLO_SET_REQ:
                case DlmsFrameTags.GLO_SET_RESP:
                case DlmsFrameTags.GLO_ACTION_REQ:
                case DlmsFrameTags.GLO_ACTION_RESP:
                case DlmsFrameTags.GLO_EVENT_NOTIF_REQ:
                case DlmsFrameTags.GLO_EVENT_NOTIF_RESP:
                case DlmsFrameTags.GLO_INITIATE_REQ:
                case DlmsFrameTags.GLO_INITIATE_RESP:
                case DlmsFrameTags.DED_GET_REQ:
                case DlmsFrameTags.DED_GET_RESP:
                case DlmsFrameTags.DED_SET_REQ:
                case DlmsFrameTags.DED_SET_RESP:
                case DlmsFrameTags.DED_ACTION_REQ:
                case DlmsFrameTags.DED_ACTION_RESP:
                case DlmsFrameTags.DED_EVENT_NOTIF_REQ:
                case DlmsFrameTags.DED_EVENT_NOTIF_RESP:
                case DlmsFrameTags.DED_INITIATE_REQ:
                case DlmsFrameTags.DED_INITIATE_RESP:
                    return true;
            }

            return false;
        }
    }
}
