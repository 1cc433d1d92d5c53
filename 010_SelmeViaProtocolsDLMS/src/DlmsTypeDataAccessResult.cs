/*
 * Turns a DLMS data-access-result code into readable text. The type stores the code as an enum
 * byte. Its ValueAsString passes that byte to a static lookup, which switches over the
 * DlmsDataAccessResult members and reads the matching text from a resource manager by key. Codes
 * outside the listed members are not rejected; they produce a formatted unknown-result message
 * built with the number.
 */
using System.Text;

#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeDataAccessResult : DlmsTypeEnum
    {
        public DlmsTypeDataAccessResult() { }
        public DlmsTypeDataAccessResult(byte value) : base(value) { }

        public override string ValueAsString
        {
            get
            {
                // Delegates to the static lookup, so an instance and a bare byte get the same
                // text.
                return GetDataAccessResultDescription(this.value);
            }
        }

        /// <summary>
        /// Static, so callers that hold only the raw byte can describe it without building an
        /// instance.
        /// </summary>
        public static string GetDataAccessResultDescription(byte dataAccessResult)
        {
            // Each case compares against the member's numeric value cast to byte, so the match is
            // on the raw code, not on an enum instance.
            switch (dataAccessResult)
            {
                case (byte)DlmsDataAccessResult.Success:
                    return rsSuccess;

                case (byte)DlmsDataAccessResult.HardwareFault:
                    return rsHardwareFault;

                case (byte)DlmsDataAccessResult.TemporaryFailure:
                    return rsTemporaryFailure;

                case (byte)DlmsDataAccessResult.ReadWriteDenied:
                    return rsReadWriteDenied;

                case (byte)DlmsDataAccessResult.ObjectUndefined:
                    return rsObjectUndefined;

                case (byte)DlmsDataAccessResult.ObjectClassInconsistent:
                    return rsObjectClassInconsistente;

                case (byte)DlmsDataAccessResult.ObjectUnavailable:
                    return rsObjectUnavailable;

                case (byte)DlmsDataAccessResult.TypeUnmatched:
                    return rsTypeUnmatched;

                case (byte)DlmsDataAccessResult.ScopeOfAccessViolated:
                    return rsScopeOfAccessViolated;

                case (byte)DlmsDataAccessResult.DataBlockUnavailable:
                    return rsDataBlockUnavailable;

                case (byte)DlmsDataAccessResult.LongGetAborted:
                    return rsLongGetAborted;

                case (byte)DlmsDataAccessResult.NoLongGetInProgress:
                    return rsNoLongGetInProgress;

                case (byte)DlmsDataAccessResult.LongSetAborted:
                    return rsLongSetAborted;

                case (byte)DlmsDataAccessResult.NoLongSetInProgress:
                    return rsNoLongSetInProgress;

                case (byte)DlmsDataAccessResult.DataBlockNumberInvalid:
                    return rsDataBlockNumberInvalid;

                case (byte)DlmsDataAccessResult.OtherReason:
                    return rsOtherReason;

            }
             
            // Reached for any byte not listed above. The code is passed as the format argument, so
            // the UnknownResult resource text decides where the number appears.
            return string.Format(rsUnknownResult, dataAccessResult);
        }

        /// <summary>
        /// One resource manager shared by all the text properties below, created by the static
        /// initializer before the type is first used.
        /// </summary>
        private static System.Resources.ResourceManager rm = new SelmeVia.CompactResourceManager(typeof(DlmsTypeDataAccessResult));
        /// <summary>
        /// Each property fetches its text on every access and does not cache it. The keys repeat
        /// the DlmsDataAccessResult member names, so a new member needs a case above, a property
        /// here and a resource entry under the same key.
        /// </summary>
        private static string rsDataBlockNumberInvalid { get { return rm.GetString("DataBlockNumberInvalid"); } }
        private static string rsDataBlockUnavailable { get { return rm.GetString("DataBlockUnavailable"); } }
        private static string rsHardwareFault { get { return rm.GetString("HardwareFault"); } }
        private static string rsLongGetAborted { get { return rm.GetString("LongGetAborted"); } }
        private static string rsLongSetAborted { get { return rm.GetString("LongSetAborted"); } }
        private static string rsNoLongGetInProgress { get { return rm.GetString("NoLongGetInProgress"); } }
        private static string rsNoLongSetInProgress { get { return rm.GetString("NoLongSetInProgress"); } }
        private static string rsObjectClassInconsistente { get { return rm.GetString("ObjectClassInconsistent"); } }
        private static string rsObjectUnavailable { get { return rm.GetString("ObjectUnavailable"); } }
        private static string rsObjectUndefined { get { return rm.GetString("ObjectUndefined"); } }
        private static string rsOtherReason { get { return rm.GetString("OtherReason"); } }
        private static string rsReadWriteDenied { get { return rm.GetString("ReadWriteDenied"); } }
        private static string rsScopeOfAccessViolated { get { return rm.GetString("ScopeOfAccessViolated"); } }
        private static string rsSuccess { get { return rm.GetString("Success"); } }
        private static string rsTemporaryFailure { get { return rm.GetString("TemporaryFailure"); } }
        private static string rsTypeUnmatched { get { return rm.GetString("TypeUnmatched"); } }
        private static string rsUnknownResult { get { return rm.GetString("UnknownResult"); } }
    }
}
