namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Application context name of an association: the last arc of its object identifier says the
    /// referencing and whether APDUs are ciphered (1 LN, 2 SN, 3 LN ciphered, 4 SN ciphered).
    /// </summary>
    public class DlmsApplicationNameContextId
    {
        public DlmsApplicationNameContextId(byte value)
        {
            Value = value;
        }

        public DlmsApplicationNameContextId(DlmsReferencingType referencing, bool ciphering)
            : this((byte)((referencing == DlmsReferencingType.SHORT_NAME ? 2 : 1) + (ciphering ? 2 : 0)))
        {
        }

        public byte Value { get; private set; }

        public DlmsReferencingType Referencing
        {
            get { return (Value == 2 || Value == 4) ? DlmsReferencingType.SHORT_NAME : DlmsReferencingType.LOGICAL_NAME; }
        }

        public bool UseCiphering
        {
            get { return Value == 3 || Value == 4; }
        }

        public override string ToString()
        {
            return Value + " (" + Referencing + (UseCiphering ? ", ciphering" : "") + ")";
        }
    }
}
