namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Handles array of gateway configuration element entries, which 
	/// are basically a DLMS structure containing one integer and one 
	/// DLMS octet string entry.
	/// </summary>
	public class DlmsTypeGatewayConfigurationElementArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeGatewayConfigurationElementArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeArray containing DlmsTypeGatewayConfigurationElements.</param>
		public DlmsTypeGatewayConfigurationElementArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsGatewayConfigurationElementArray: Source is null.");

			values = new DlmsType[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				// Null items pass this check and then reach the element constructor, which expects
				// a non-null structure.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsGatewayConfigurationElementArray: Invalid type of item in Source.");

				// Each item is wrapped in DlmsTypeGatewayConfigurationElement, which checks its
				// count of 2 and the types of its items.
				values[i] = new DlmsTypeGatewayConfigurationElement((DlmsTypeStructure)source[i]);
			}
		}

		/// <summary>
		/// Get DlmsGatewayConfigurationElement item.
		/// </summary>
		/// <param name="index">Item index.</param>
		/// <returns><see cref="DlmsTypeGatewayConfigurationElement"/>.</returns>
		public DlmsTypeGatewayConfigurationElement this[int index]
		{
			get
			{
				return (DlmsTypeGatewayConfigurationElement)ValueAsArray[index];
			}
		}
	}
}
