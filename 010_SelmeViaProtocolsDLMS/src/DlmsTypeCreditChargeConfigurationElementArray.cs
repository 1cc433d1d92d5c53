namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Handles an array of CreditChargeConfigurationElement entities, 
	/// basically consisting of DlmsTypeStructures with three different 
	/// fields within. 
	/// </summary>
	public class DlmsTypeCreditChargeConfigurationElementArray : DlmsTypeArray
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        public DlmsTypeCreditChargeConfigurationElementArray()
            : base()
        {
        }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="source">DlmsTypeArray containing DlmsTypeCreditChargeConfigurationElements.</param>
        public DlmsTypeCreditChargeConfigurationElementArray(DlmsTypeArray source)
        {
            // A null array is rejected, but an empty one gives an empty element array.
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElementArray: Source is null.");

            values = new DlmsType[source.Count];

            for (int i = 0; i < source.Count; i++)
            {
                // Null items pass this check and then reach the element constructor, which expects
                // a non-null structure.
                if (source[i] != null && !(source[i] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElementArray: Invalid type of item in Source.");

                // Each item is wrapped so that the indexer can cast it to
                // DlmsTypeCreditChargeConfigurationElement; a wrong count or item type inside an
                // entry throws from that constructor.
                values[i] = new DlmsTypeCreditChargeConfigurationElement((DlmsTypeStructure)source[i]);
            }
        }

        /// <summary>
        /// Get DlmsCreditChargeConfigurationElement item.
        /// </summary>
        /// <param name="index">Item index.</param>
        /// <returns><see cref="DlmsTypeCreditChargeConfigurationElement"/>.</returns>
        public DlmsTypeCreditChargeConfigurationElement this[int index]
        {
            get
            {
                // The cast holds only for arrays built by the wrapping constructor; the
                // parameterless constructor leaves filling the array to the base class.
                return (DlmsTypeCreditChargeConfigurationElement)ValueAsArray[index];
            }
        }
    }
}
