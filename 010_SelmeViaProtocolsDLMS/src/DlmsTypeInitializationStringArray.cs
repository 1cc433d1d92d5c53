namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Handles array of InitializationStrings, which are DlmsTypeStructures containing 
	/// only OctetStrings.
	/// </summary>
	public class DlmsTypeInitializationStringArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeInitializationStringArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeArray containing DlmsTypeInitializationStrings.</param>
		public DlmsTypeInitializationStringArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationStringArray: Source is null.");

			values = new DlmsType[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationStringArray: Invalid type of item in Source.");

				values[i] = new DlmsTypeInitializationString((DlmsTypeStructure)source[i]);
			}
		}

		/// <summary>
		/// Get DlmsInitializationString item.
		/// </summary>
		/// <param name="index">Item index.</param>
		/// <returns><see cref="DlmsTypeInitializationString"/>.</returns>
		public DlmsTypeInitializationString this[int index]
		{
			get
			{
				return (DlmsTypeInitializationString)ValueAsArray[index];
			}
		}
	}
}
