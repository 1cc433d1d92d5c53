namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Specifies a DLMS ExecutionTimeType value, a subtype of DLMS enum.
	/// </summary>
	public class DlmsTypeExecutionTimeType : DlmsTypeEnum
	{
		/// <summary>
		/// Describe the type in words.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <returns><see cref="string"/> defining the type.</returns>
		public static string GetExecutionTimeTypeDescription(byte type)
		{
			// No name is defined for 0; it is treated as unknown together with 6 and above.
			switch (type)
			{
				case 1: return rsExecutionTimeType1;
				case 2: return rsExecutionTimeType2;
				case 3: return rsExecutionTimeType3;
				case 4: return rsExecutionTimeType4;
				case 5: return rsExecutionTimeType5;
				// This assumes the UnknownValue resource holds a format placeholder for the raw
				// byte.
				default: return string.Format(rsUnknownValue, type);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeExecutionTimeType()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		public DlmsTypeExecutionTimeType(byte value)
			: base(value)
		{
		}

		/// <inheritdoc/>
		public override string ValueAsString
		{
			get
			{
				return GetExecutionTimeTypeDescription(value);
			}
		}

		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeExecutionTimeType));

		private static string rsExecutionTimeType1
		{
			get
			{
				return rm.GetString("ExecutionTimeType1");
			}
		}
		private static string rsExecutionTimeType2
		{
			get
			{
				return rm.GetString("ExecutionTimeType2");
			}
		}
		private static string rsExecutionTimeType3
		{
			get
			{
				return rm.GetString("ExecutionTimeType3");
			}
		}
		private static string rsExecutionTimeType4
		{
			get
			{
				return rm.GetString("ExecutionTimeType4");
			}
		}
		private static string rsExecutionTimeType5
		{
			get
			{
				return rm.GetString("ExecutionTimeType5");
			}
		}
		private static string rsUnknownValue
		{
			get
			{
				return rm.GetString("UnknownValue");
			}
		}
	}
}
