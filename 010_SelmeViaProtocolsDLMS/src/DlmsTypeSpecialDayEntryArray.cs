namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Special day array. Array with array TypeSpecialDayEntries
    /// used in SpecialDaysTable (class-id = 11).
    /// </summary>
    public class DlmsTypeSpecialDayEntryArray : DlmsTypeArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeSpecialDayEntryArray"/> class.
        /// Creates instance.
        /// </summary>
        public DlmsTypeSpecialDayEntryArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeSpecialDayEntryArray"/> class.
        /// Creates from array.
        /// </summary>
        /// <param name="source">Array with contains array of source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeSpecialDayEntryArray(DlmsTypeArray source)
        {
            // Null is rejected. An empty source gives an empty array.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeSpecialDayEntryArray: Source is null.");
            }

            // The result has the same length and order as the source.
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Only structures, or nulls, are accepted as items. Each one must then pass the
                // entry's 3-item check.
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeSpecialDayEntryArray: Invalid type of item in Source.");
                }

                // A single malformed entry makes the whole array construction throw.
                this.values[i] = new DlmsTypeSpecialDayEntry((DlmsTypeStructure)source[i]);
            }
        }

        /// <summary>
        /// Gets special day entry at specified parameter.
        /// </summary>
        /// <param name="index">Zero based index in the list.</param>
        /// <returns>Special day entry.</returns>
        public DlmsTypeSpecialDayEntry this[int index]
        {
            get
            {
                // The cast assumes the array came from the source constructor, where every slot is
                // an entry.
                return (DlmsTypeSpecialDayEntry)this.ValueAsArray[index];
            }
        }
    }
}
