namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Data-Access-Result codes of GET, SET and READ/WRITE responses.
    /// </summary>
    public enum DlmsDataAccessResult : byte
    {
        Success = 0,
        HardwareFault = 1,
        TemporaryFailure = 2,
        ReadWriteDenied = 3,
        ObjectUndefined = 4,
        ObjectClassInconsistent = 9,
        ObjectUnavailable = 11,
        TypeUnmatched = 12,
        ScopeOfAccessViolated = 13,
        DataBlockUnavailable = 14,
        LongGetAborted = 15,
        NoLongGetInProgress = 16,
        LongSetAborted = 17,
        NoLongSetInProgress = 18,
        DataBlockNumberInvalid = 19,
        OtherReason = 250
    }

    /// <summary>
    /// Method access modes of an association's object list.
    /// </summary>
    public enum DlmsMethodAccessMode : byte
    {
        NoAccess = 0,
        Access = 1,
        AuthenticatedAccess = 2
    }

    /// <summary>
    /// Authentication mechanism ids: the value is the last arc of the mechanism name sent in the
    /// AARQ and compared with the AARE.
    /// </summary>
    public enum DlmsSecurityType : byte
    {
        LowestSecurity = 0,
        None = LowestSecurity,
        LowLevelSecurity = 1,
        HighLevelSecurity = 2,
        HighLevelSecurityMD5 = 3,
        HighLevelSecuritySHA1 = 4,
        HighLevelSecurityGMAC = 5,
        HighLevelSecuritySHA256 = 6,
        HighLevelSecurityECDSA = 7
    }

    public enum DlmsReferencingType
    {
        LOGICAL_NAME,
        SHORT_NAME
    }

    /// <summary>
    /// Which key ciphers the APDUs: the global one, or the dedicated one sent in the AARQ.
    /// </summary>
    public enum CipheringType
    {
        WithGlobalKey,
        WithDedicatedKey
    }

    /// <summary>
    /// Key ids of the key transfer and key agreement methods of the security setup class.
    /// </summary>
    public static class DlmsKeyId
    {
        public const byte GlobalUnicastEncryption = 0;
        public const byte GlobalBroadcastEncryption = 1;
        public const byte GlobalAuthentication = 2;
        public const byte WrapperKeyEncryptionKey = 3;
    }

    public static class AARQ
    {
        /// <summary>
        /// A system title has 8 bytes.
        /// </summary>
        public const int SYSTEM_TITLE_LENGTH = 8;
    }

    /// <summary>
    /// Called with each item as soon as it is decoded from a long response.
    /// </summary>
    public delegate void DlmsDataParsed(DlmsType data);
}
