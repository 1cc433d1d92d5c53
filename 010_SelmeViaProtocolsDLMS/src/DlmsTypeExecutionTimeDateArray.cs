namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Multiple DLMS TimeDate types array.
	/// </summary>
	public class DlmsTypeExecutionTimeDateArray : DlmsTypeArray
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeExecutionTimeDateArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeArray containing DlmsTypeExecutionTimeDate items.</param>
		public DlmsTypeExecutionTimeDateArray(DlmsTypeArray source)
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ": Source is null.");

			values = new DlmsType[source.Count];

			for (int i = 0; i < source.Count; i++)
			{
				// Null items pass this check, but the constructor of DlmsTypeExecutionTimeDate
				// then receives null.
				if (source[i] != null && !(source[i] is DlmsTypeStructure))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, GetType().Name + ": Invalid type of item in Source.");

				// Each structure is wrapped so that the indexer cast works.
				values[i] = new DlmsTypeExecutionTimeDate((DlmsTypeStructure)source[i]);
			}
		}

		/// <summary>
		/// Get ExecutionTime item.
		/// </summary>
		/// <param name="index">Item index.</param>
		/// <returns><see cref="DlmsTypeExecutionTimeDate"/>.</returns>
		public DlmsTypeExecutionTimeDate this[int index]
		{
			get
			{
				return (DlmsTypeExecutionTimeDate)ValueAsArray[index];
			}
		}
	}
}
