using System;
using System.Security.Cryptography;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Key lengths and algorithms of the security suites: suite 0 AES-GCM-128 only, suite 1
    /// AES-GCM-128 with ECDH/ECDSA on P-256 and SHA-256, suite 2 AES-GCM-256 with P-384 and SHA-384.
    /// </summary>
    public static class DlmsSecuritySuiteSettings
    {
        private const uint BCRYPT_ECDH_PUBLIC_P256_MAGIC = 0x314B4345;
        private const uint BCRYPT_ECDH_PUBLIC_P384_MAGIC = 0x334B4345;
        private const uint BCRYPT_ECDSA_PRIVATE_P256_MAGIC = 0x32534345;
        private const uint BCRYPT_ECDSA_PRIVATE_P384_MAGIC = 0x34534345;

        /// <summary>
        /// Bytes of the block cipher key (global, dedicated and authentication keys).
        /// </summary>
        public static int GetEncryptionKeyLength(byte securitySuiteId)
        {
            switch (securitySuiteId)
            {
                case 0:
                case 1:
                    return 16;
                case 2:
                    return 32;
                default:
                    throw unknownSuite(securitySuiteId);
            }
        }

        /// <summary>
        /// The key-encryption key has the length of the keys it wraps.
        /// </summary>
        public static int GetWrapperKeyLength(byte securitySuiteId)
        {
            return GetEncryptionKeyLength(securitySuiteId);
        }

        /// <summary>
        /// Bytes of one coordinate (and of the private key) of the suite's curve.
        /// </summary>
        public static int GetEcdhPrivateKeyLength(byte securitySuiteId)
        {
            switch (securitySuiteId)
            {
                case 1:
                    return 32;
                case 2:
                    return 48;
                default:
                    throw unknownSuite(securitySuiteId);
            }
        }

        public static int GetEcdsaPrivateSigningKeyLength(byte securitySuiteId)
        {
            return GetEcdhPrivateKeyLength(securitySuiteId);
        }

        public static HashAlgorithmName GetEcdsaHashAlgorithm(byte securitySuiteId)
        {
            return GetEcdhPrivateKeyLength(securitySuiteId) == 32 ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA384;
        }

        public static CngAlgorithm GetEcdhKeyDerivationHashAlgorithm(byte securitySuiteId)
        {
            return GetEcdhPrivateKeyLength(securitySuiteId) == 32 ? CngAlgorithm.Sha256 : CngAlgorithm.Sha384;
        }

        /// <summary>
        /// Key blob of a public ECDH key: magic, coordinate length, then X and Y as the meter sends
        /// them.
        /// </summary>
        public static byte[] CreateEcdhPublicKeyBlob(byte securitySuiteId, ByteBuffer eccPublicKey)
        {
            int keyLength = GetEcdhPrivateKeyLength(securitySuiteId);
            if (eccPublicKey == null || eccPublicKey.Count != 2 * keyLength)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                    "DlmsSecuritySuiteSettings.CreateEcdhPublicKeyBlob: Invalid public key length, expecting {0} bytes for security suite {1}",
                    2 * keyLength, securitySuiteId));
            return createBlob(keyLength == 32 ? BCRYPT_ECDH_PUBLIC_P256_MAGIC : BCRYPT_ECDH_PUBLIC_P384_MAGIC, keyLength, eccPublicKey);
        }

        /// <summary>
        /// Key blob of a private ECDSA key: magic, coordinate length, X, Y of the public point
        /// worked out from the private key, then the private key.
        /// </summary>
        public static byte[] CreateEcdsaPrivateKeyBlob(byte securitySuiteId, ByteBuffer privateSigningKey)
        {
            int keyLength = GetEcdsaPrivateSigningKeyLength(securitySuiteId);
            ECParameters parameters = new ECParameters();
            parameters.Curve = keyLength == 32 ? ECCurve.NamedCurves.nistP256 : ECCurve.NamedCurves.nistP384;
            parameters.D = privateSigningKey;
            using (ECDsa ecdsa = ECDsa.Create(parameters))
            {
                ECParameters full = ecdsa.ExportParameters(true);
                ByteBuffer key = new ByteBuffer(full.Q.X);
                key.Add(full.Q.Y);
                key.Add(privateSigningKey);
                return createBlob(keyLength == 32 ? BCRYPT_ECDSA_PRIVATE_P256_MAGIC : BCRYPT_ECDSA_PRIVATE_P384_MAGIC, keyLength, key);
            }
        }

        private static byte[] createBlob(uint magic, int keyLength, ByteBuffer key)
        {
            ByteBuffer blob = new ByteBuffer(BitConverter.GetBytes(magic));
            blob.Add(BitConverter.GetBytes(keyLength));
            blob.Add(key);
            return blob;
        }

        private static DlmsException unknownSuite(byte securitySuiteId)
        {
            return new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                "DlmsSecuritySuiteSettings: Security suite {0} is not supported", securitySuiteId));
        }
    }
}
