namespace SelmeVia.Protocols.DLMS
{
    using System;
    using System.Linq;

    /// <summary>
    /// Array with DlmsTypeUserListEntry.
    /// </summary>
    public class DlmsTypeUserListEntryArray : DlmsTypeArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUserListEntryArray"/> class.
        /// Creates the instance.
        /// </summary>
        public DlmsTypeUserListEntryArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUserListEntryArray"/> class.
        /// Creates instance from array.
        /// </summary>
        /// <param name="source">Array with conains source data.</param>
        /// <exception cref="DlmsException">Invalid data format.</exception>
        public DlmsTypeUserListEntryArray(DlmsTypeArray source)
        {
            // Null is rejected. An empty source gives an empty array.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeUserListEntryArray: Source is null.");
            }

            // The result has the same length and order as the source.
            this.values = new DlmsType[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Only structures, or nulls, pass this check. Each one must then have exactly two
                // items.
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeUserListEntryArray: Invalid type of item in Source.");
                }

                // Each structure is wrapped in a DlmsTypeUserListEntry, so one bad entry fails the
                // whole array.
                this.values[i] = new DlmsTypeUserListEntry((DlmsTypeStructure)source[i]);
            }
        }

        /// <summary>
        /// Gets user list entry at specified index.
        /// </summary>
        /// <param name="index">Zeto based index in the list.</param>
        /// <returns>User list entry at specified index.</returns>
        public DlmsTypeUserListEntry this[int index]
        {
            get
            {
                // The cast holds for arrays built from a source, where every slot is an entry.
                return (DlmsTypeUserListEntry)this.ValueAsArray[index];
            }
        }
    }
}
