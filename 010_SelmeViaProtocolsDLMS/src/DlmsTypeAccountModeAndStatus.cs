/*
 * Wraps a two-item DLMS structure whose items are enumerations for payment mode and account
 * status, validating the shape on construction and exposing each slot as a typed property. The
 * nested byte enums and the two static describe methods turn raw enum values into display text;
 * the properties return the DLMS enum type, not these nested enums.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// @brief DLMS payload type, compound account mode and payment mode
    /// </summary>
    public class DlmsTypeAccountModeAndStatus : DlmsTypeStructure
    {
        /// <summary>
        /// Byte-backed so a raw DLMS enum value of 0 or 1 maps directly onto a member.
        /// </summary>
        public enum PaymentModes : byte
        {
            Credit = 0,
            Prepayment = 1,
        }

        public enum AccountStatuses : byte
        {
            NewAccount = 0,
            AccountActive = 1,
            AccountClosed = 2,
        }

        /// <summary>
        /// @brief Default constructor
        /// </summary>
        public DlmsTypeAccountModeAndStatus()
            : this(new DlmsTypeStructure(new DlmsType[] {
                new DlmsTypeEnum(),
                new DlmsTypeEnum()
                }))
        {
        }

        /// <summary>
        /// @brief Cloning constructor
        /// </summary>
        /// <param name="source">Source array</param>
        /// <exception cref="DlmsException">In case of invalidly specified source</exception>
        public DlmsTypeAccountModeAndStatus(DlmsTypeStructure? source)
            : base(source?.ValueAsArray)
        {
            // Exactly two items are required; either may be null, but a non-null item of any type
            // other than DlmsTypeEnum is rejected, so the casts in PaymentMode and AccountStatus
            // never fail on a wrong type.
            if (2 != source.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAccountModeAndStatus)}: Invalid count in items in Source, expecting {2}.");

            if (null != source[0] && source[0] is not DlmsTypeEnum)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAccountModeAndStatus)}: Invalid type in Source.");

            if (null != source[1] && source[1] is not DlmsTypeEnum)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{nameof(DlmsTypeAccountModeAndStatus)}: Invalid type in Source.");
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeEnum PaymentMode
        {
            get { return (DlmsTypeEnum)values[0]; }
            set { values[0] = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public DlmsTypeEnum AccountStatus
        {
            get { return (DlmsTypeEnum)values[1]; }
            set { values[1] = value; }
        }

        public static string GetPaymentModeDescription(PaymentModes mode)
        {
            switch (mode)
            {
                case PaymentModes.Credit:
                    return "Credit";
                case PaymentModes.Prepayment:
                    return "Prepayment";
            }
            // Values with no case fall back to the enum's own ToString, which for an undefined
            // value such as (PaymentModes)5 yields "5".
            return mode.ToString();
        }

        public static string GetStatusDescription(AccountStatuses status)
        {
            switch (status)
            {
                case AccountStatuses.NewAccount:
                    return "New (inactive) account";
                case AccountStatuses.AccountActive:
                    return "Account active";
                case AccountStatuses.AccountClosed:
                    return "Account closed";
            }
            // Same fallback: (AccountStatuses)2 returns "Account closed", while an undefined 7
            // returns "7".
            return status.ToString();
        }
    }
}
