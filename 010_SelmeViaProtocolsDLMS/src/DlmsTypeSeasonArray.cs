namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Season array - see <seealso cref="DlmsTypeSeason"/>.
    /// </summary>
    public class DlmsTypeSeasonArray : DlmsTypeArray
    {
        /// <summary>
        /// Creates instance.
        /// </summary>
        public DlmsTypeSeasonArray()
        {
        }

        /// <summary>
        /// Creates array from array.
        /// </summary>
        /// <param name="source">Array with contains array of source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeSeasonArray(DlmsTypeArray source)
        {
            // Null is rejected, but an empty source gives an empty season array.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSeasonArray: Source is null.");
            }

            // Items are kept in source order, so an index here matches the index in the source.
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Null items pass this check and go on to the DlmsTypeSeason constructor, which
                // rejects null.
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeSeasonArray: Invalid type of item in Source.");
                }

                // Each structure is wrapped in a DlmsTypeSeason, so a bad season fails the whole
                // array.
                this.values[i] = new DlmsTypeSeason((DlmsTypeStructure)source[i]);
            }
        }

        /// <summary>
        /// Gets season at specified parameter.
        /// </summary>
        /// <param name="index">Zero based index in the list.</param>
        /// <returns>Season.</returns>
        public DlmsTypeSeason this[int index]
        {
            get
            {
                // The cast holds for arrays built from a source, where every slot is a
                // DlmsTypeSeason.
                return (DlmsTypeSeason)this.ValueAsArray[index];
            }
        }
    }
}
