namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Representation of an array of DLMS unsigned double-long.
	/// </summary>
	public class DlmsTypeDoubleLongUnsignedArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeDoubleLongUnsignedArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">Source unsigned double-long numbers.</param>
		public DlmsTypeDoubleLongUnsignedArray(uint[] source)
		{
			// A null array leaves the values as the base class sets them, while an empty array
			// gives zero items.
			if (source != null)
			{
				// Each uint is wrapped in its own DlmsTypeDoubleLongUnsigned, and the order is
				// kept.
				this.values = new DlmsTypeDoubleLongUnsigned[source.Length];

				for (int i = 0; i < source.Length; i++)
					this.values[i] = new DlmsTypeDoubleLongUnsigned(source[i]);
			}

		}

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="source">Source unsigned double-long numbers.</param>
        public DlmsTypeDoubleLongUnsignedArray(DlmsTypeArray source)
        {
            // Unlike the uint[] constructor, this one throws on null.
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLongUnsignedArray: Source is null.");

            values = new DlmsTypeDoubleLongUnsigned[source.Count];

            for (int i = 0; i < source.Count; i++)
            {
                // Null items are kept as null, so the indexer can return null.
                if (source[i] != null && !(source[i] is DlmsTypeDoubleLongUnsigned))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeDoubleLongUnsignedArrayArray: Invalid type of item in Source.");

                // Items are put in by reference, not copied, so this array shares its elements
                // with the source.
                values[i] = source[i];
            }
        }

        /// <summary>
        /// Get DlmsTypeDoubleLongUnsigned item.
        /// </summary>
        /// <param name="index">Item index.</param>
        /// <returns><see cref="DlmsTypeDoubleLongUnsigned"/>.</returns>
        public DlmsTypeDoubleLongUnsigned this[int index]
        {
            get
            {
                return (DlmsTypeDoubleLongUnsigned)ValueAsArray[index];
            }
        }
    }
}
