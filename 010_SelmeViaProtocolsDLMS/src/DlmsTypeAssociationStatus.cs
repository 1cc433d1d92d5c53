
/*
 * Describes a one-byte association state as localized text. ValueAsString passes the stored byte
 * to a static switch, which picks a resource key for 0, 1 or 2 and formats an unknown-status
 * message for any other byte. The copy constructor takes only the byte value of another enum, so
 * any DLMS enum can be reread as a status.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// DLMS Type AssociationStatus (IC 15), DMTF2, attribute 2 - association_status.
    /// </summary>
    public class DlmsTypeAssociationStatus : DlmsTypeEnum
    {
        #region Constructors

        public DlmsTypeAssociationStatus()
        {
        }

        public DlmsTypeAssociationStatus(byte value) : base(value)
        {
        }

        public DlmsTypeAssociationStatus(DlmsTypeEnum source)
        {
            if (source == null) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAssociationStatus: Source is null.");
            value = source.Value;
        }

        #endregion

        #region Properties

        public override string ValueAsString => GetAssociationStatusDescription(value);

        #endregion

        #region Methods

        public static string GetAssociationStatusDescription(byte associationStatus)
        {
            switch (associationStatus)
            {
                case 0: return rsNonAssociated;
                case 1: return rsAssociationPending;
                case 2: return rsAssociated;
                // For example, 3 produces the UnknownAssociationStatus resource formatted with 3.
                default: return string.Format(rsUnknownAssociationStatus, associationStatus);
            }
        }

        /// <summary>
        /// Shared by the four resource properties below, each of which asks it for its key on every
        /// read.
        /// </summary>
        private static readonly System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeAssociationStatus));

        private static string rsNonAssociated => rm.GetString("NonAssociated");
        private static string rsAssociationPending => rm.GetString("AssociationPending");
        private static string rsAssociated => rm.GetString("Associated");
        private static string rsUnknownAssociationStatus => rm.GetString("UnknownAssociationStatus");

        #endregion
    }
}
