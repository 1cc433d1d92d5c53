namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Handles an array of LCP options, basically 
	/// An array of DlmsTypeStructures
	/// </summary>
	public class DlmsTypeLcpOptionsArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeLcpOptionsArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeArray containing LCP options (as structures).</param>
		public DlmsTypeLcpOptionsArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLcpOptionsArray: Source is null.");

			values = new DlmsType[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeLcpOptionsArray: Invalid type of item in Source.");

				values[i] = new DlmsTypeLcpOption((DlmsTypeStructure)source[i]);
			}
		}

		/// <summary>
		/// Get DlmsTypeLcpOptionsArray item.
		/// </summary>
		/// <param name="index">Item index.</param>
		/// <returns><see cref="DlmsTypeLcpOption"/>.</returns>
		public DlmsTypeLcpOption this[int index]
		{
			get
			{
				return (DlmsTypeLcpOption)this.ValueAsArray[index];
			}
		}
	}
}
