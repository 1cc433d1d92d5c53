using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	public class DlmsDataSecuritySettings
	{
		public DlmsDataSecuritySettings()
		{
			// Meter authentication in HLS is on by default; every other flag starts out false.
			AuthentizeMeterinHls = true;
        }

		/// <summary>
		/// Current security level with which the client accesses the data.
		/// </summary>
		[XmlAttribute]
		public DlmsSecurityType DataAccessSecurityLevel { get; set; }

		/// <summary>
		/// The password for implementing the LLS authentication.
		/// </summary>
		[XmlIgnore]
		public string LLSPassword { get; set; }

		/// <summary>
		/// The security suite id.
		/// </summary>
		[XmlAttribute]
		public byte SecuritySuiteId { get; set; }

		/// <summary>
		/// HLS authentification based on the encryption.
		/// </summary>
		[XmlAttribute]
		public CipheringType CipheringType { get; set; }

		/// <summary>
		/// Encryption key.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer EKglobal { get; set; }

		/// <summary>
		/// Encryption key string.
		/// </summary>
		[XmlIgnore]
		public string EKglobalStr
		{
			get
			{
				if (EKglobal == null)
					return null;
				else
					return EKglobal.AsHexStringLSB;
			}
		}

		/// <summary>
		/// Encryption key dedicated.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer EKdedicated { get; set; }

		/// <summary>
		/// Encryption key dedicated string.
		/// </summary>
		[XmlIgnore]
		public string EKdedicatedStr
		{
			get
			{
				if (EKdedicated == null)
					return null;
				else
					return EKdedicated.AsHexStringLSB;
			}
		}

		/// <summary>
		/// Authentication key.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer AK { get; set; }

		/// <summary>
		/// Authentication key string.
		/// </summary>
		[XmlIgnore]
		public string AKStr
		{
			get
			{
				if (AK == null)
					return null;
				else
					return AK.AsHexStringLSB;
			}
		}

		/// <summary>
		/// System title of server.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer ServerSysTitle { get; set; }

		/// <summary>
		/// System Title of the server.
		/// </summary>
		[XmlIgnore]
		public string ServerSysTitleStr
        {
            get
            {
				if (ServerSysTitle == null)
					return null;
				else
					return ServerSysTitle.AsHexStringLSB;
            }
        }

		/// <summary>
		/// System Title of the client.
		/// </summary>
		[XmlAttribute]
		public string ClientSysTitle { get; set; }

		/// <summary>
		/// This property returns a system title of the client.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer ClientSysTitleHex
        {
            get
            {
				// Each read builds a new buffer from the stored hex string, so changing the
				// returned buffer does not change the stored value.
				if (ClientSysTitleHexStr == null)
					return null;
				else
                {
					ByteBuffer b = new ByteBuffer();
                    b.AsHexStringLSB = ClientSysTitleHexStr;
					return b;
                }
            }
            set
            {
				if (value == null)
					ClientSysTitleHexStr = null;
				else
					ClientSysTitleHexStr = value.AsHexStringLSB;
            }
        }

		/// <summary>
		/// System Title of the client in string hex format.
		/// </summary>
		[XmlAttribute]
		public string ClientSysTitleHexStr { get; set; }		

		/// <summary>
		/// Client To Server Challenge.
		/// </summary>
		[XmlAttribute]
		public string CtoS { get; set; }

		/// <summary>
		/// Flag for generating Challenge.
		/// </summary>
		[XmlAttribute]
		public bool GenerateCtoS { get; set; }

		/// <summary>
		/// Server To Client Challenge.
		/// </summary>
		[XmlIgnore]
		public string StoC { get; set; }

		/// <summary>
		/// Authend meter in High level security.
		/// </summary>
		[XmlAttribute]
		public bool AuthentizeMeterinHls { get; set; }

		/// <summary>
		/// Authend architecture request.
		/// </summary>
		[XmlAttribute]
		public bool AuthentizeRequest { get; set; }

		/// <summary>
		/// Encrypt architecture request.
		/// </summary>
		[XmlAttribute]
		public bool EncryptRequest { get; set; }

		/// <summary>
		/// Authend architecture response.
		/// </summary>
		[XmlAttribute]
		public bool AuthentizeResponse { get; set; }

		/// <summary>
		/// Encrypt architecture response.
		/// </summary>
		[XmlAttribute]
		public bool EncryptResponse { get; set; }

		/// <summary>
		/// Broadcast.
		/// </summary>
		[XmlAttribute]
		public bool Broadcast { get; set; }

		/// <summary>
		/// Actual Frame counter value.
		/// </summary>
		[XmlIgnore]
		public uint FrameCounterValue { get; set; }

		/// <summary>
		/// Flag for generating dedicated key.
		/// </summary>
		[XmlAttribute]
		public bool GenerateDedicatedKey { get; set; }

		/// <summary>
		/// Private signing key.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer PrivateSigningKey { get; set; }

		/// <summary>
		/// Private Signing Key string.
		/// </summary>
		[XmlIgnore]
		public string PrivateSigningKeyStr
		{
			get
			{
				if (PrivateSigningKey == null)
					return null;
				else
					return PrivateSigningKey.AsHexStringLSB;
			}
		}

		/// <summary>
		/// Flag for exchange certificates.
		/// </summary>
		[XmlAttribute]
		public bool ExchangeCertificates { get; set; }

		/// <summary>
		/// Client signing certificate.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer ClientSigningCertificate { get; set; }

		/// <summary>
		/// Client signing certificate string.
		/// </summary>
		[XmlIgnore]
		public string ClientSigningCertificateStr
		{
			get
			{
				if (ClientSigningCertificate == null)
					return null;
				else
					return ClientSigningCertificate.AsHexStringLSB;
			}
		}

		/// <summary>
		/// Server signing certificate.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer MeterSigningCertificate { get; set; }

		/// <summary>
		/// Server signing certificate string.
		/// </summary>
		[XmlIgnore]
		public string MeterSigningCertificateStr
		{
			get
			{
				if (MeterSigningCertificate == null)
					return null;
				else
					return MeterSigningCertificate.AsHexStringLSB;
			}
		}

		/// <summary>
		/// Server CA signing certificate.
		/// </summary>
		[XmlIgnore]
		public ByteBuffer MeterSigningCa { get; set; }

		/// <summary>
		/// Server CA signing certificate string.
		/// </summary>
		[XmlIgnore]
		public string MeterSigningCaStr
		{
			get
			{
				if (MeterSigningCa == null)
					return null;
				else
					return MeterSigningCa.AsHexStringLSB;
			}
		}
		/// <summary>
		/// Flag for encrypting AARQ.
		/// </summary>
		[XmlAttribute]
		public bool EncryptAARQ { get; set; }

		/// <summary>
		/// Overrides System.Object.Equals method according to instance values.
		/// </summary>
		/// <param name="obj">
		/// Determines whether the specified Object is equal to the current Object.
		/// </param>
		/// <returns>
		/// Returns true if the other instance is of the same type and its values are equal to the calling instance.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Key and certificate buffers are compared through their hex strings, so two separate
			// buffers holding the same bytes count as equal.
			if (obj is DlmsDataSecuritySettings)
			{
				DlmsDataSecuritySettings other = obj as DlmsDataSecuritySettings;
				// GenerateCtoS, GenerateDedicatedKey, FrameCounterValue and StoC are not part of
				// the comparison.
				return  other.DataAccessSecurityLevel == DataAccessSecurityLevel &&
						other.LLSPassword == LLSPassword &&
						other.SecuritySuiteId == SecuritySuiteId &&
						other.CipheringType == CipheringType &&
						other.ServerSysTitleStr == ServerSysTitleStr &&
						other.ClientSysTitleHexStr == ClientSysTitleHexStr &&
						other.CtoS == CtoS &&
						other.AuthentizeMeterinHls == AuthentizeMeterinHls &&
						other.AuthentizeRequest == AuthentizeRequest &&
						other.EncryptRequest == EncryptRequest &&
						other.AuthentizeResponse == AuthentizeResponse &&
						other.EncryptResponse == EncryptResponse &&
						other.Broadcast == Broadcast &&
						other.EKglobalStr == EKglobalStr &&
						other.EKdedicatedStr == EKdedicatedStr &&
						other.AKStr == AKStr &&
						other.PrivateSigningKeyStr == PrivateSigningKeyStr &&
						other.ExchangeCertificates == ExchangeCertificates &&
						other.ClientSigningCertificateStr == ClientSigningCertificateStr &&
						other.MeterSigningCertificateStr == MeterSigningCertificateStr &&
						other.MeterSigningCaStr == MeterSigningCaStr &&
						other.EncryptAARQ == EncryptAARQ;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. GetHashCode is suitable for use with hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>Returns hash code of instance.</returns>
		public override int GetHashCode()
		{
			// Only members compared in Equals go into the hash, so settings that are equal also
			// hash equally. Null strings are skipped, not hashed.
			int result = DataAccessSecurityLevel.GetHashCode()	^
						 SecuritySuiteId.GetHashCode()			^
						 CipheringType.GetHashCode()			^
						 AuthentizeMeterinHls.GetHashCode()		^
						 AuthentizeRequest.GetHashCode()		^
						 EncryptRequest.GetHashCode()			^
						 AuthentizeResponse.GetHashCode()		^
						 EncryptResponse.GetHashCode()			^
						 Broadcast.GetHashCode()				^
						 ExchangeCertificates.GetHashCode()		^
						 EncryptAARQ.GetHashCode();

			if (LLSPassword != null)
				result ^= LLSPassword.GetHashCode();
			if (ServerSysTitleStr != null)
				result ^= ServerSysTitleStr.GetHashCode();
			if (ClientSysTitleHexStr != null)
				result ^= ClientSysTitleHexStr.GetHashCode();
			if (CtoS != null)
				result ^= CtoS.GetHashCode();
			if (EKglobalStr != null)
				result ^= EKglobalStr.GetHashCode();
			if (EKdedicatedStr != null)
				result ^= EKdedicatedStr.GetHashCode();
			if (AKStr != null)
				result ^= AKStr.GetHashCode();
			if (PrivateSigningKeyStr != null)
				result ^= PrivateSigningKeyStr.GetHashCode();
			if (ClientSigningCertificateStr != null)
				result ^= ClientSigningCertificateStr.GetHashCode();
			if (MeterSigningCertificateStr != null)
				result ^= MeterSigningCertificateStr.GetHashCode();
			if (MeterSigningCaStr != null)
				result ^= MeterSigningCaStr.GetHashCode();
			return result;
		}

		/// <summary>
		/// Check whether it is acceptable for broadcast communication.
		/// </summary>
		/// <param name="template">Template to compare on.</param>
		/// <param name="differentParameter">Different parameter.</param>
		/// <returns>True if it is acceptable, otherwise false.</returns>
		public bool AcceptableForBroadcast(DlmsDataSecuritySettings template, out string differentParameter)
		{
			// The checks stop at the first mismatch, so only one differing parameter is reported,
			// and an empty name means the settings match. Response flags, access level and system
			// titles are not compared.
			differentParameter = "";
			if (template.SecuritySuiteId != SecuritySuiteId)
				differentParameter = "SecuritySuiteId";
			else if (template.CipheringType != CipheringType)
				differentParameter = "CipheringType";
			else if (template.AuthentizeRequest != AuthentizeRequest)
				differentParameter = "AuthentizeRequest";
			else if (template.EncryptRequest != EncryptRequest)
				differentParameter = "EncryptRequest";
			else if (template.Broadcast != Broadcast)
				differentParameter = "Broadcast";
			else if (template.EKglobalStr != EKglobalStr)
				differentParameter = "EKglobal";
			else if (template.EKdedicatedStr != EKdedicatedStr)
				differentParameter = "EKdedicated";
			else if (template.AKStr != AKStr)
				differentParameter = "AK";
			else if (template.PrivateSigningKeyStr != PrivateSigningKeyStr)
				differentParameter = "PrivateSigningKey";
			else if (template.ExchangeCertificates != ExchangeCertificates)
				differentParameter = "ExchangeCertificates";
			else if (template.ClientSigningCertificateStr != ClientSigningCertificateStr)
				differentParameter = "ClientSigningCertificate";
			else if (template.MeterSigningCertificateStr != MeterSigningCertificateStr)
				differentParameter = "MeterSigningCertificate";
			else if (template.MeterSigningCaStr != MeterSigningCaStr)
				differentParameter = "MeterSigningCa";
			return differentParameter == "";
		}

		public void Import(DlmsDataSecuritySettings other)
		{
			// A null source leaves every value unchanged.
			if (other == null)
				return;
			DataAccessSecurityLevel = other.DataAccessSecurityLevel;
			LLSPassword = other.LLSPassword;
			SecuritySuiteId = other.SecuritySuiteId;
			CipheringType = other.CipheringType;
			// Buffers are assigned by reference, so this instance and the source share the same
			// key and certificate objects.
			EKglobal = other.EKglobal;
			EKdedicated = other.EKdedicated;
			AK = other.AK;
			ServerSysTitle = other.ServerSysTitle;
			// Copying the hex string also carries ClientSysTitleHex, which is built from it.
			// ClientSysTitle and StoC are not copied.
			ClientSysTitleHexStr = other.ClientSysTitleHexStr;
			CtoS = other.CtoS;
			GenerateCtoS = other.GenerateCtoS;
			AuthentizeMeterinHls = other.AuthentizeMeterinHls;
			AuthentizeRequest = other.AuthentizeRequest;
			AuthentizeResponse = other.AuthentizeResponse;
			EncryptRequest = other.EncryptRequest;
			EncryptResponse = other.EncryptResponse;
			Broadcast = other.Broadcast;
			FrameCounterValue = other.FrameCounterValue;
			GenerateDedicatedKey = other.GenerateDedicatedKey;
			PrivateSigningKey = other.PrivateSigningKey;
            ExchangeCertificates = other.ExchangeCertificates;
            ClientSigningCertificate = other.ClientSigningCertificate;
            MeterSigningCertificate = other.MeterSigningCertificate;
            MeterSigningCa = other.MeterSigningCa;
            EncryptAARQ = other.EncryptAARQ;
        }
        
	/// <summary>
	/// Fetches only the keys the chosen protection and access level need, through the given
	/// callbacks, and throws DlmsException when a required one is null or empty. It may also create
	/// a dedicated key and a client-to-server challenge.
	/// </summary>
	public void SetupKeys(Func<byte[]> getAk, Func<byte[]> getEkGlobal, Func<byte[]> getEkDedicated, Func<byte[]> getPrivatesigningKey, Func<byte[]> getMeterSigningCertificate, Func<byte[]> getMetersigningCa, Func<byte[]> getClientSigningCertificate)
        {
            byte[] ak = new byte[0], ekg = new byte[0], ekd = new byte[0], skey = new byte[0], msc = new byte[0], mscCa = new byte[0], csc = new byte[0];

            // Any protection of request or response needs the global encryption key; a missing or
            // empty key throws instead of going on with empty material.
            if (((AuthentizeRequest || AuthentizeResponse || EncryptRequest) || EncryptResponse))
            {
                ekg = getEkGlobal();
				if (ekg == null || ekg.Length == 0)
					throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Encryption key global.");
				// A dedicated key is required only with this ciphering type; otherwise it stays an
				// empty array.
				if (CipheringType == CipheringType.WithDedicatedKey)
				{
					if (GenerateDedicatedKey)
					{
						// The generated dedicated key takes the length of the global key, so a
						// 16-byte global key gives a 16-byte random dedicated key.
						ekd = new byte[ekg.Length];
						RandomNumberGenerator.Fill(ekd);
					}
					else
						ekd = getEkDedicated();
					if (ekd == null || ekd.Length == 0)
						throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Encryption key dedicated.");
				}
			}
			// The authentication key is fetched when either direction is authenticated, when no
			// dedicated key was set up (including every case where nothing is protected), or for
			// GMAC authentication; only encryption with a dedicated key under a non-GMAC level
			// skips it.
			if (((AuthentizeRequest || AuthentizeResponse || (ekd == null || ekd.Length == 0)) ||
                DataAccessSecurityLevel == DlmsSecurityType.HighLevelSecurityGMAC))
            {
				ak = getAk();
				if (ak == null || ak.Length == 0)
					throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Authentication key.");
			}

			// GMAC authentication fetches the global key a second time, even if the block above
			// already did, and throws if it is missing.
			if (DataAccessSecurityLevel == DlmsSecurityType.HighLevelSecurityGMAC)
			{
				ekg = getEkGlobal();
				if (ekg == null || ekg.Length == 0)
					throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Encryption key global.");
			}
			else if (DataAccessSecurityLevel == DlmsSecurityType.HighLevelSecurityECDSA)
			{
				skey = getPrivatesigningKey();
				if (skey == null || skey.Length == 0)
                    throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Private signing key.");
				// Without a certificate exchange the meter certificate must be on hand; with an
				// exchange the client certificate is required and the CA certificate is fetched
				// without any check.
				if (!ExchangeCertificates)
				{
                    msc = getMeterSigningCertificate();
					if (msc == null || msc.Length == 0)
                        throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Meter signing certificate.");
				}
				else
				{
					csc = getClientSigningCertificate();
					if (csc == null || csc.Length == 0)
                        throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "Obligatory key for selected data protection was not obtained: Client signing certificate.");
					// This result may be null; the null test further down then keeps the current
					// value of MeterSigningCa.
					mscCa = getMetersigningCa();
				}
			}

			if (GenerateCtoS)
			{
				// For numeric levels 3 to 6 the challenge length is drawn from 8 to 63, since the
				// upper bound of GetInt32 is exclusive.
				if ((byte)DataAccessSecurityLevel > 2 && (byte)DataAccessSecurityLevel < 7)
				{
					CtoS = RandomGenerator.GenerateRandomString(RandomNumberGenerator.GetInt32(8, 64));
				}
				else if (DataAccessSecurityLevel == DlmsSecurityType.HighLevelSecurityECDSA)
				{
					// ECDSA draws a longer challenge, from 32 to 63.
					CtoS = RandomGenerator.GenerateRandomString(RandomNumberGenerator.GetInt32(32, 64));
				}
			}

			// All keys are assigned only at the end, so an exception above leaves the earlier keys
			// untouched. Keys that were not required are replaced by empty buffers, not null.
			AK = (ByteBuffer)ak;
			EKglobal = (ByteBuffer)ekg;
			EKdedicated = (ByteBuffer)ekd;
			PrivateSigningKey = (ByteBuffer)skey;
			MeterSigningCertificate = (ByteBuffer)msc;
			if (mscCa != null)
				MeterSigningCa = (ByteBuffer)mscCa;
            ClientSigningCertificate = (ByteBuffer)csc;
        }

		/// <summary>
		/// Returns a readable name for the level; values not listed give "Unknown".
		/// </summary>
		public static string GetDataAccessSecurityDescription(DlmsSecurityType value)
		{
			switch (value)
			{
				case DlmsSecurityType.LowestSecurity:
					return "Lowest Security";
				case DlmsSecurityType.LowLevelSecurity:
					return "Low Level Security";
				case DlmsSecurityType.HighLevelSecurity:
					return "High Level Security";
				case DlmsSecurityType.HighLevelSecuritySHA1:
					return "High Level Security SHA1";
				case DlmsSecurityType.HighLevelSecurityMD5:
					return "High Level Security MD5";
				case DlmsSecurityType.HighLevelSecurityGMAC:
					return "High Level Security GMAC";
				case DlmsSecurityType.HighLevelSecuritySHA256:
					return "High Level Security SHA256";
				case DlmsSecurityType.HighLevelSecurityECDSA:
					return "High Level Security ECDSA";
				default:
					return "Unknown";
			}
		}	
	}
}
