/*
 * Models the DLMS security setup object (class 64). It holds the security policy, security suite,
 * client and server system titles and certificate list as DLMS-typed attributes, maps them to
 * attribute ids and short names, and names eight methods. Generic access runs through
 * GetAttributeValue and SetAttributeValue, which switch on the same attribute ids; any id they do
 * not handle goes to the DlmsObject base. The static helpers read and build the security policy
 * byte, whose meaning depends on the object version: version 0 treats it as an enumeration from 0
 * to 3, and version 1 treats it as bit flags. The instance flag properties pair the stored
 * SecurityPolicy with the Version field to choose between the two.
 */
namespace SelmeVia.Protocols.DLMS
{
	public class DlmsSecuritySetup : DlmsObject
	{
      public enum SecuritySuiteType : byte { Suite0 = 0, Suite1 = 1, Suite2 = 2 }

	  public const ushort CLASS_ID = 64;

	  public const sbyte SECURITY_POLICY_ATTR_ID = 2;
	  public const sbyte SECURITY_SUITE_ATTR_ID = 3;
	  public const sbyte CLIENT_SYSTEM_TITLE_ATTR_ID = 4;
	  public const sbyte SERVER_SYSTEM_TITLE_ATTR_ID = 5;
	  public const sbyte CERTIFICATES_ATTR_ID = 6;

	  public const sbyte SECURITY_ACTIVATE_METH_ID = 1;
      public const sbyte KEY_TRANSFER_METH_ID = 2;
      public const sbyte KEY_AGREEMENT_METH_ID = 3;
      public const sbyte GENERATE_KEY_PAIR_METH_ID = 4;
      public const sbyte GENERATE_CERTIFICATE_REQUEST_METH_ID = 5;
      public const sbyte IMPORT_CERTIFICATE_METH_ID = 6;
      public const sbyte EXPORT_CERTIFICATE_METH_ID = 7;
      public const sbyte REMOVE_CERTIFICATEMETH_ID = 8;

	  /// <summary>
	  /// Bit positions in a version 1 security policy byte, counted from the least significant bit.
	  /// The helpers below neither read nor set bits 0 and 1.
	  /// </summary>
	  public const int SECURITY_POLICY_AUTH_REQ_BIT_NO = 2;
	  public const int SECURITY_POLICY_ENCRYPT_REQ_BIT_NO = 3;
      public const int SECURITY_POLICY_SIGN_REQ_BIT_NO = 4;
	  public const int SECURITY_POLICY_AUTH_RESP_BIT_NO = 5;
      public const int SECURITY_POLICY_ENCRYPT_RESP_BIT_NO = 6;
      public const int SECURITY_POLICY_SIGN_RESP_BIT_NO = 7;

      /// <summary>
      /// Returns fixed text for the three known suites. Any other numeric value falls to the enum's
      /// ToString, so (SecuritySuiteType)5 yields just "5".
      /// </summary>
      public static string GetSecuritySuiteDescription(SecuritySuiteType value)
      {
        switch (value)
        {
          case SecuritySuiteType.Suite0: return "AES-GCM-128 authenticated encryption and AES-128 key wrap";
          case SecuritySuiteType.Suite1: return "AES-GCM-128 authenticated encryption, ECDSA P-256 digital signature, ECDH P-256 key agreement, SHA-256 hash, V.44 compression and AES-128 key wrap";
          case SecuritySuiteType.Suite2: return "AES-GCM-256 authenticated encryption, ECDSA P-384 digital signature, ECDH P-384 key agreement, SHA-384 hash, V.44 compression and AES-256 key wrap";
          default:
            return value.ToString();
        }
      }

      private static string rsValueNotRead
      {
        get { return rm.GetString("ValueNotRead"); }
      }

      private static System.Resources.ResourceManager rm = new CompactResourceManager(typeof(DlmsData));

	  /// <summary>
	  /// Chooses how the flag properties decode SecurityPolicy: 0 selects the enumerated form and
	  /// any other value the bit-flag form. The default is 1.
	  /// </summary>
	  public byte Version = 1;

      public DlmsSecuritySetup()
		{}

      public DlmsSecuritySetup(DlmsTypeOctetString logicalName)
        : base(logicalName)
      { }

      public DlmsSecuritySetup(DlmsTypeLong baseName, DlmsTypeOctetString logicalName)
        : base(baseName, logicalName)
      { }

      #region Properties

	  /// <summary>
	  /// Attributes stay null until set. With a null policy, every flag property below reports
	  /// false.
	  /// </summary>
	  public DlmsTypeEnum SecurityPolicy { get; set; }

      public DlmsTypeEnum SecuritySuite { get; set; }

      public DlmsTypeOctetString ClientSystemTitle { get; set; }

      public DlmsTypeOctetString ServerSystemTitle { get; set; }

      public DlmsTypeCertificateInfoArray Certificates { get; set; }

      /// <summary>
      /// Each flag passes this object's Version to the static helper, so changing Version changes
      /// how the same stored policy is read.
      /// </summary>
      public bool AuthenticatedRequest { get { return IsAuthenticatedReq(SecurityPolicy, Version); } }
      public bool AuthenticatedResponse { get { return IsAuthenticatedResp(SecurityPolicy, Version); } }
      public bool EncryptRequest { get { return IsEncryptedReq(SecurityPolicy, Version); } }
      public bool EncryptResponse { get { return IsEncryptedResp(SecurityPolicy, Version); } }
      public bool DigitallySignedRequest { get { return IsSignedReq(SecurityPolicy, Version); } }
      public bool DigitallySignedResponse { get { return IsSignedResp(SecurityPolicy, Version); } }

      public override ushort ClassId
      {
        get { return CLASS_ID; }
      }

      public override string DisplayDescription
      {
        // The summary covers only the policy and suite attributes.
        get { return getAttributeDescriptions(new sbyte[] { SECURITY_POLICY_ATTR_ID, SECURITY_SUITE_ATTR_ID }); }
      }

      public override bool ClassVersionSupported(byte version)
      {
        // Accepts class versions 0 and 1, the two policy forms the static helpers decode.
        return version <= 1;
      }

      public override int LastAttributeId
      {
        get { return CERTIFICATES_ATTR_ID; }
      }

      public override string GetAttributeName(sbyte attributeId)
      {
        switch (attributeId)
        {
          case SECURITY_POLICY_ATTR_ID: return "security_policy";
          case SECURITY_SUITE_ATTR_ID: return "security_suite";
          case CLIENT_SYSTEM_TITLE_ATTR_ID: return "client_system_title";
          case SERVER_SYSTEM_TITLE_ATTR_ID: return "server_system_title";
          case CERTIFICATES_ATTR_ID: return "certificates";
          default:
            return base.GetAttributeName(attributeId);
        }
      }

      public override DlmsType GetAttributeValue(sbyte id)
      {
        switch (id)
        {
          case SECURITY_POLICY_ATTR_ID: return SecurityPolicy;
          case SECURITY_SUITE_ATTR_ID: return SecuritySuite;
          case CLIENT_SYSTEM_TITLE_ATTR_ID: return ClientSystemTitle;
          case SERVER_SYSTEM_TITLE_ATTR_ID: return ServerSystemTitle;
          case CERTIFICATES_ATTR_ID: return Certificates;
          default:
            return base.GetAttributeValue(id);
        }
      }

      /// <summary>
      /// Null clears an attribute, and a value of the wrong DLMS type throws InvalidDataFormat. Ids
      /// not handled here, attribute 1 among them, go to the base class.
      /// </summary>
      public override void SetAttributeValue(sbyte id, DlmsType value)
      {
        switch (id)
        {
          case SECURITY_POLICY_ATTR_ID:
            if (value == null) SecurityPolicy = null;
            else if (value is DlmsTypeEnum) SecurityPolicy = (DlmsTypeEnum)value;
            else
              throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SecurityPolicy.", this.GetType().Name, value.GetType().Name));
            break;
          case SECURITY_SUITE_ATTR_ID:
            if (value == null) SecuritySuite = null;
            else if (value is DlmsTypeEnum) SecuritySuite = (DlmsTypeEnum)value;
            else
              throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for SecuritySuite.", this.GetType().Name, value.GetType().Name));
            break;
          case CLIENT_SYSTEM_TITLE_ATTR_ID:
            if (value == null) ClientSystemTitle = null;
            else if (value is DlmsTypeOctetString) ClientSystemTitle = (DlmsTypeOctetString)value;
            else
              throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ClientSystemTitle.", this.GetType().Name, value.GetType().Name));
            break;
          case SERVER_SYSTEM_TITLE_ATTR_ID:
            if (value == null) ServerSystemTitle = null;
            else if (value is DlmsTypeOctetString) ServerSystemTitle = (DlmsTypeOctetString)value;
            else
              throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for ServerSystemTitle.", this.GetType().Name, value.GetType().Name));
            break;
          case CERTIFICATES_ATTR_ID:
            // A plain DlmsTypeArray is wrapped into a DlmsTypeCertificateInfoArray, so the
            // property always holds the certificate array type.
            if (value == null) Certificates = null;
            else if (value is DlmsTypeCertificateInfoArray) Certificates = (DlmsTypeCertificateInfoArray)value;
            else if (value is DlmsTypeArray) Certificates = new DlmsTypeCertificateInfoArray((DlmsTypeArray)value);
            else throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                string.Format("{0}.SetAttributeValue: Invalid value type ({1}) for Certificates.", this.GetType().Name, value.GetType().Name));
            break;
          default:
            base.SetAttributeValue(id, value);
            break;
        }
      }

      #endregion

      #region Open Functions

      public override DlmsTypeLong GetAttributeVariableName(sbyte id)
      {
        // Short names are offsets from BaseName, so no name can be formed without one.
        if (BaseName == null)
          throw new DlmsException(string.Format("DlmsData.GetAttributeVariableName: BaseName is null.", this.GetType().Name));

        switch (id)
        {
          // Each attribute sits 8 above the one before, from 8 for attribute 2 to 40 for attribute
          // 6. With BaseName 0xFA00, the policy is at 0xFA08 and the certificates at 0xFA28.
          case SECURITY_POLICY_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 8));
          case SECURITY_SUITE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 16));
          case CLIENT_SYSTEM_TITLE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 24));
          case SERVER_SYSTEM_TITLE_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 32));
          case CERTIFICATES_ATTR_ID: return new DlmsTypeLong((ushort)(BaseName.Value + 40));
          default:
            return base.GetAttributeVariableName(id);
        }
      }

      public override sbyte GetAttributeId(ushort shortName)
      {
        if (BaseName == null)
          throw new DlmsException(string.Format("DlmsData.GetAttributeId: BaseName is null.", this.GetType().Name));

        // Reverses GetAttributeVariableName by subtracting BaseName within ushort range. For
        // example, 0xFA18 with BaseName 0xFA00 gives 24, the client system title; offsets not
        // listed go to the base.
        var baseName = new DlmsTypeLong((ushort)(shortName - BaseName.Value));
        switch (baseName.Value)
        {
          case 8: return SECURITY_POLICY_ATTR_ID;
          case 16: return SECURITY_SUITE_ATTR_ID;
          case 24: return CLIENT_SYSTEM_TITLE_ATTR_ID;
          case 32: return SERVER_SYSTEM_TITLE_ATTR_ID;
          case 40: return CERTIFICATES_ATTR_ID;
        }

        return base.GetAttributeId(shortName);
      }

      /// <summary>
      /// Lists all eight method ids, 1 to 8, in order.
      /// </summary>
      public override sbyte[] GetMethodIds()
      {
        return new sbyte[]{SECURITY_ACTIVATE_METH_ID, KEY_TRANSFER_METH_ID, KEY_AGREEMENT_METH_ID, 
          GENERATE_KEY_PAIR_METH_ID, GENERATE_CERTIFICATE_REQUEST_METH_ID, IMPORT_CERTIFICATE_METH_ID, 
          EXPORT_CERTIFICATE_METH_ID, REMOVE_CERTIFICATEMETH_ID};
      }

      public override string GetMethodName(sbyte methodId)
      {
        switch (methodId)
        {
          case SECURITY_ACTIVATE_METH_ID: return "security_activate";
          case KEY_TRANSFER_METH_ID: return "key_transfer";
          case KEY_AGREEMENT_METH_ID: return "key_agreement";
          case GENERATE_KEY_PAIR_METH_ID: return "generate_key_pair";
          case GENERATE_CERTIFICATE_REQUEST_METH_ID: return "generate_certificate_request";
          case IMPORT_CERTIFICATE_METH_ID: return "import_certificate";
          case EXPORT_CERTIFICATE_METH_ID: return "export_certificate";
          case REMOVE_CERTIFICATEMETH_ID: return "remove_certificate";
          default:
            return base.GetMethodName(methodId);
        }
      }

      #endregion

      #region Static Functions
      public static bool IsAuthenticatedReq(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false;
        // The version 0 policy is an enumeration in which 1 means authenticated, 2 encrypted and 3
        // both. Authentication therefore holds for 1 and 3, and requests and responses get the
        // same answer.
        if (version == 0) return securityPolicy.Value == 1 || securityPolicy.Value == 3;
        else return getEnumBit(SECURITY_POLICY_AUTH_REQ_BIT_NO, securityPolicy.Value);
      }

      public static bool IsAuthenticatedResp(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false; 
        if (version == 0) return securityPolicy.Value == 1 || securityPolicy.Value == 3;
        else return getEnumBit(SECURITY_POLICY_AUTH_RESP_BIT_NO, securityPolicy.Value);
      }

      public static bool IsEncryptedReq(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false; 
        // Under version 0, encryption holds for values 2 and 3.
        if (version == 0) return securityPolicy.Value == 2 || securityPolicy.Value == 3;
        else return getEnumBit(SECURITY_POLICY_ENCRYPT_REQ_BIT_NO, securityPolicy.Value);
      }

      public static bool IsEncryptedResp(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false;
        if (version == 0) return securityPolicy.Value == 2 || securityPolicy.Value == 3;
        else return getEnumBit(SECURITY_POLICY_ENCRYPT_RESP_BIT_NO, securityPolicy.Value);
      }

      public static bool IsSignedResp(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false;
        // The version 0 enumeration has no signing value, so signing is always false there.
        if (version == 0) return false;
        else return getEnumBit(SECURITY_POLICY_SIGN_RESP_BIT_NO, securityPolicy.Value);
      }

      public static bool IsSignedReq(DlmsTypeEnum securityPolicy, byte version)
      {
        if (securityPolicy == null) return false;
        if (version == 0) return false;
        else return getEnumBit(SECURITY_POLICY_SIGN_REQ_BIT_NO, securityPolicy.Value);
      }

      /// <summary>
      /// BitArray numbers bits from the least significant end. For value 12 (0x0C), bits 2 and 3
      /// are set, meaning authenticated and encrypted requests.
      /// </summary>
      private static bool getEnumBit(int bitIndex, byte value)
      {
        var b = new System.Collections.BitArray(new byte[] { value });
        return b.Get(bitIndex);
      }

      /// <summary>
      /// Builds the version 0 enumeration. Both flags together give 3, either one alone gives 1 or
      /// 2, and neither gives 0.
      /// </summary>
      public static byte CreateSecurityPolicyVersion0(bool authentize, bool encrypt)
      {
		if (authentize && encrypt) return 3;
        if (authentize) return 1;
		if (encrypt) return 2;
      
        return 0;
      }

      /// <summary>
      /// Index 0 of the BitArray becomes the least significant bit after CopyTo. Authenticated and
      /// encrypted requests with nothing else therefore yield 4 + 8 = 12.
      /// </summary>
      public static byte CreateSecurityPolicyVersion1(bool authentizeReq, bool authentizeResp,
        bool encryptReq, bool encryptResp, bool signReq, bool signResp)
      {
        var b = new System.Collections.BitArray(new bool[] 
        {
          false, // bit index 0 - reserved
          false, // bit index 1 - reserved
          authentizeReq,  // bit index 2 - Authenticated request shall be used. 
          encryptReq,  // bit index 3 - Encrypted request shall be used. 
          signReq,  // bit index 4 - Digitally signed request shall be used. 
          authentizeResp,  // bit index 5 - Authenticated response shall be used. 
          encryptResp,  // bit index 6 - Encrypted response shall be used. 
          signResp,  // bit index 7 - Digitally signed response shall be used. 
		});

        // CopyTo packs the eight flags into this single byte.
        var tmp = new byte[1];
        b.CopyTo(tmp, 0);
        return tmp[0];
      }
      #endregion
    }
}
