namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Handles an array of IPCP options (strings, or option entries), basically 
	/// An array of DlmsTypeStructures
	/// </summary>
	public class DlmsTypeIpcpOptionsArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeIpcpOptionsArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeArray containing DlmsTypeIpcpOptionsStrings (as structures).</param>
		public DlmsTypeIpcpOptionsArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOptionsArray: Source is null.");

			values = new DlmsType[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				// Null items pass this check and then reach DlmsTypeIpcpOption, which throws on a
				// null source.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOptionsArray: Invalid type of item in Source.");

				// Each item is validated against its own option type, so one bad option rejects
				// the whole array.
				values[i] = new DlmsTypeIpcpOption((DlmsTypeStructure)source[i]);
			}
		}

		/// <summary>
		/// Get DlmsTypeIpcpOptionsArray item.
		/// </summary>
		/// <param name="index">Item index.</param>
		/// <returns><see cref="DlmsTypeIpcpOption"/>.</returns>
		public DlmsTypeIpcpOption this[int index]
		{
			get
			{
				return (DlmsTypeIpcpOption)this.ValueAsArray[index];
			}
		}
	}
}
