namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Specifies a DLMS Certificate-Entity value, a subtype of DLMS enum.
	/// </summary>
	/// <example>
	/// <code><![CDATA[
	/// DlmsTypeCertificateEntity certEntity = new DlmsTypeCertificateEntity(DLMS_CERTIFICATE_ENTITY_SERVER);
	/// string entityDescription = DlmsTypeCertificateEntity.GetCertificateEntityDescription(DLMS_CERTIFICATE_ENTITY_SERVER);
	/// ]]></code>
	/// </example>
	public class DlmsTypeCertificateEntity : DlmsTypeEnum
	{
		/// <summary>
		/// Describe the certificate entity in words.
		/// </summary>
		/// <param name="entity">Certificate entity.</param>
		/// <returns><see cref="string"/> defining the certificate entity.</returns>
		public static string GetCertificateEntityDescription(byte entity)
		{
			// Only 0 to 3 have names; any other byte goes into the unknown-entity format string,
			// which receives the raw byte as its first argument.
			switch (entity)
			{
				case 0: return rsEntityServer;
				case 1: return rsEntityClient;
				case 2: return rsEntityAuthority;
				case 3: return rsEntityOther;
				// This assumes the EntityUnknown resource holds a format placeholder; without one
				// the number is left out.
				default: return string.Format(rsEntityUnknown, entity);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeCertificateEntity()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		public DlmsTypeCertificateEntity(byte value)
			: base(value)
		{
		}

		/// <inheritdoc/>
		public override string ValueAsString => GetCertificateEntityDescription(value);

		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeCertificateEntity));

		private static string rsEntityServer
		{
			get
			{
				return rm.GetString("EntityServer");
			}
		}
		private static string rsEntityClient
		{
			get
			{
				return rm.GetString("EntityClient");
			}
		}
		private static string rsEntityAuthority
		{
			get
			{
				return rm.GetString("EntityAuthority");
			}
		}
		private static string rsEntityOther
		{
			get
			{
				return rm.GetString("EntityOther");
			}
		}
		private static string rsEntityUnknown
		{
			get
			{
				return rm.GetString("EntityUnknown");
			}
		}
	}
}
