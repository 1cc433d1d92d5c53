/*
 * Typed view over a DLMS array whose items are octet strings. The source constructor checks each
 * item's type and takes the items in order, and the indexer returns them already cast.
 */
namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// DLMS array of DlmsTypeOctetString.
    /// </summary>
    public class DlmsTypeOctetStringArray : DlmsTypeArray
    {
        public DlmsTypeOctetStringArray()
        {
        }

        /// <summary>
        /// Creates instance from array; every item must be an octet string (or null).
        /// </summary>
        public DlmsTypeOctetStringArray(DlmsTypeArray source)
        {
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeOctetStringArray: Source is null.");
            }

            // Sized to the source, so an empty source gives an empty array. This constructor does
            // not chain to the parameterless one, so it allocates its own storage.
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Null items are let through and come back as null from the indexer.
                if (source[i] != null && !(source[i] is DlmsTypeOctetString))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeOctetStringArray: Invalid type of item in Source.");
                }

                this.values[i] = source[i];
            }
        }

        public DlmsTypeOctetString this[int index]
        {
            get
            {
                // Casts the stored item. Items taken in by the source constructor are octet
                // strings or null, so the cast holds for them.
                return (DlmsTypeOctetString)this.ValueAsArray[index];
            }
        }
    }
}
