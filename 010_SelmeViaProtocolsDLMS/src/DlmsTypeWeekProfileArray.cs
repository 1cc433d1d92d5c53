namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Week profile array - see <seealso cref="DlmsTypeWeekProfile"/>.
    /// </summary>
    public class DlmsTypeWeekProfileArray : DlmsTypeArray
    {
        /// <summary>
        /// Creates instance.
        /// </summary>
        public DlmsTypeWeekProfileArray()
        {
        }

        /// <summary>
        /// Creates array from array.
        /// </summary>
        /// <param name="source">Array with contains array of source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeWeekProfileArray(DlmsTypeArray source) 
        {
            // Null is rejected. An empty source gives an empty array.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeWeekProfileArray: Source is null.");
            }

            // The result has the same length and order as the source.
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Only structures, or nulls, pass this check. Each one must then have exactly
                // eight items.
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeWeekProfileArray: Invalid type of item in Source.");
                }

                // One malformed profile makes the whole array construction throw.
                this.values[i] = new DlmsTypeWeekProfile((DlmsTypeStructure)source[i]);
            }
        }

        /// <summary>
        /// Gets week profile at specified parameter.
        /// </summary>
        /// <param name="index">Zero based index in the list.</param>
        /// <returns>Week profile.</returns>
        public DlmsTypeWeekProfile this[int index]
        {
            get
            {
                // The cast holds for arrays built from a source, where every slot is a week
                // profile.
                return (DlmsTypeWeekProfile)this.ValueAsArray[index];
            }
        }
    }
}
