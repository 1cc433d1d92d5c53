namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// DLMS array of DlmsTypeUnsigned.
    /// </summary>
    public class DlmsTypeUnsignedArray : DlmsTypeArray
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUnsignedArray"/> class.
        /// Creates the instance.
        /// </summary>
        public DlmsTypeUnsignedArray()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DlmsTypeUnsignedArray"/> class.
        /// Creates instance from array.
        /// </summary>
        /// <param name="source">Array with contains source data.</param>
        /// <exception cref="DlmsException">Invalud data format.</exception>
        public DlmsTypeUnsignedArray(DlmsTypeArray source)
        {
            // Null is rejected, but an empty source gives an empty array.
            if (source == null)
            {
                throw new DlmsException(
                    DlmsExceptionKind.InvalidDataFormat,
                    "DlmsTypeUnsignedArray: Source is null.");
            }

            // The backing array is typed as DlmsTypeUnsigned[]. Storing any other DlmsType in it
            // later would fail with ArrayTypeMismatchException.
            this.values = new DlmsTypeUnsigned[source.Count];
            for (int i = 0; i < source.Count; i++)
            {
                // Null items are allowed and stored as null.
                if (source[i] != null && !(source[i] is DlmsTypeUnsigned))
                {
                    throw new DlmsException(
                        DlmsExceptionKind.InvalidDataFormat,
                        "DlmsTypeUnsignedArray: Invalid type of item in Source.");
                }

                // Items are stored by reference, not copied.
                this.values[i] = source[i];
            }
        }

        /// <summary>
        /// Gets unsigned at defined index.
        /// </summary>
        /// <param name="index">Required index.</param>
        /// <returns>Value.</returns>
        public DlmsTypeUnsigned this[int index]
        {
            get
            {
                return (DlmsTypeUnsigned)this.ValueAsArray[index];
            }
        }
    }
}
