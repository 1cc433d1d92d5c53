namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Specifies a DLMS Certificate-Type value, a subtype of DLMS enum.
	/// </summary>
	/// <example>
	/// <code><![CDATA[
	/// DlmsTypeCertificateType certType = new DlmsTypeCertificateType(DLMS_CERTIFICATE_TYPE_DIGITAL_SIGNATURE);
	/// stringentityDescription = DlmsTypeCertificateType.GetCertificateTypeDescription(DLMS_CERTIFICATE_TYPE_DIGITAL_SIGNATURE);
	/// ]]></code>
	/// </example>
	public class DlmsTypeCertificateType : DlmsTypeEnum
	{
		/// <summary>
		/// Describe the certificate type in words.
		/// </summary>
		/// <param name="type">Certificate type.</param>
		/// <returns><see cref="string"/> defining the certificate type.</returns>
		public static string GetCertificateTypeDescription(byte type)
		{
			// Only 0 to 3 have names; any other byte is passed to the unknown-type format string.
			switch (type)
			{
				case 0: return rsTypeDigitalSignature;
				case 1: return rsTypeKeyAgreement;
				case 2: return rsTypeTls;
				case 3: return rsTypeOther;
				// This assumes the TypeUnknown resource holds a format placeholder for the raw
				// byte.
				default: return string.Format(rsTypeUnknown, type);
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeCertificateType()
			: base()
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		public DlmsTypeCertificateType(byte value)
			: base(value)
		{
		}

		/// <inheritdoc/>
		public override string ValueAsString => GetCertificateTypeDescription(value);

		private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsTypeCertificateType));

		private static string rsTypeDigitalSignature
		{
			get
			{
				return rm.GetString("TypeDigitalSignature");
			}
		}
		private static string rsTypeKeyAgreement
		{
			get
			{
				return rm.GetString("TypeKeyAgreement");
			}
		}
		private static string rsTypeTls
		{
			get
			{
				return rm.GetString("TypeTls");
			}
		}
		private static string rsTypeOther
		{
			get
			{
				return rm.GetString("TypeOther");
			}
		}
		private static string rsTypeUnknown
		{
			get
			{
				return rm.GetString("TypeUnknown");
			}
		}
	}
}
