/*
 * Applies DLMS data security to APDUs: it wraps outgoing APDUs in a protected form and unwraps
 * incoming ones. It also computes and checks HLS authentication values, wraps keys for transfer
 * and derives keys by ECDH. Protect and Extract share the settings object and the AES-GCM helpers.
 * The outgoing side builds its IV from the client system title and this object's FrameCounter. The
 * incoming side uses the server system title and the frame counter carried in the received
 * security header. The key transfer, key agreement and ECDSA parts are static, and they read their
 * sizes and hash algorithms from DlmsSecuritySuiteSettings by security suite id.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsDataSecurity
    {
        /// <summary>
        /// Size in bytes of every GCM authentication tag made or checked here. It is also the
        /// number of trailing bytes that Extract and decryptAesGcm split off as the tag.
        /// </summary>
        public const int DLMS_TAG_LENGTH = 12;

        /// <summary>
        /// Supplies the keys, system titles, challenges and the encrypt/authenticate flags read by
        /// every instance method.
        /// </summary>
        public DlmsDataSecuritySettings Settings { get; set; }

        /// <summary>
        /// Counter placed in outgoing security headers and IVs. Only the constructor replaces it;
        /// incoming data is checked against the counter parsed from its own header instead.
        /// </summary>
        public FrameCounter FrameCounter { get; private set; }


        #region - Public methods

        public DlmsDataSecurity()
        {
            FrameCounter = new FrameCounter();
            Settings = new DlmsDataSecuritySettings();
        }

        /// <summary>
        /// Returns the APDU unchanged when it is null, empty, or has a first byte that
        /// getProtectedApduTag does not map. In every other case the result is the protected tag,
        /// then its length, then the security header, then the body.
        /// </summary>
        public ByteBuffer Protect(ByteBuffer apdu)
        {
            if (apdu == null || apdu.Count == 0)
                return apdu;

            bool encrypt, authentize;
            // Picks the protected tag for the APDU's first byte and reports whether the settings
            // ask for encryption, authentication, or both.
            byte protectedApduTag = getProtectedApduTag(apdu, out encrypt, out authentize);
            if (!(encrypt || authentize))
                return apdu;

            SecurityHeader securityHeader = new SecurityHeader(Settings.SecuritySuiteId, encrypt, authentize, Settings.Broadcast, FrameCounter);
            // When only authenticating, nothing is ciphered: GCM gets an empty plaintext, so it
            // yields just a tag over the additional data.
            ByteBuffer plainText = encrypt ? apdu : new ByteBuffer();
            // The additional authenticated data starts with the security control byte followed by
            // the authentication key. In the authenticate-only case the whole cleartext APDU is
            // appended, so it is covered by the tag.
            ByteBuffer authData = authentize ? (ByteBuffer) securityHeader.SCField + Settings.AK : new ByteBuffer();
            if (authentize && !encrypt)
                authData.Add(apdu);

            ByteBuffer tag;
            // Encryption is done for every protected case, but its ciphertext is used only when
            // encrypting. When encrypting without authenticating, the tag computed here is thrown
            // away.
            ByteBuffer ciphertext = encryptAesGcm(plainText, authData, (Settings.CipheringType == CipheringType.WithGlobalKey) ? Settings.EKglobal : Settings.EKdedicated, FrameCounter, Settings.SecuritySuiteId, Settings.ClientSysTitleHex, out tag);

            // Authenticate-only sends a copy of the cleartext APDU. The copy keeps the tag append
            // on the next line from changing the caller's buffer.
            ByteBuffer protectedApdu = encrypt ? ciphertext : new ByteBuffer(apdu);
            if (authentize)
                protectedApdu.Add(tag);
            return Frame.CreateDataWithTagAndLength(protectedApduTag, securityHeader.Create() + protectedApdu);
        }

        /// <summary>
        /// Reads one protected APDU at index and advances index past it. If the first byte is not a
        /// protected tag, index is moved back and the whole input buffer is returned as it is.
        /// </summary>
        public ByteBuffer Extract(ByteBuffer data, ref int index)
        {
            byte tag = Frame.GetByte(data, ref index, "");
            if (!DlmsFrameTags.IsProtectedApduTag(tag))
            {
                index--;
                return data;
            }

            // The BER length covers the security header and the protected body, so the body length
            // is that length minus the header length. Example: a length of 30 with a 5-byte header
            // leaves 25 bytes of body.
            int length = BerEncoding.GetVariableLength(data, ref index);
            SecurityHeader securityHeader = SecurityHeader.Parse(data, ref index);

            ByteBuffer text = Frame.GetNextDataWithFixedLength(data, ref index, length - securityHeader.Length, "");
            // Authenticate-only body: cleartext followed by a 12-byte tag. In the 25-byte example,
            // 13 bytes are data and the last 12 are compared with a recomputed GMAC.
            if (securityHeader.Authentization && !securityHeader.Encryption)
            {
                ByteBuffer plainData = text.GetRange(0, text.Count - DLMS_TAG_LENGTH);

                // The tag is rebuilt the way Protect builds it, from the control byte, AK and
                // cleartext. It uses the received frame counter, the server system title, and the
                // dedicated or global key chosen by the received tag.
                ByteBuffer computedTag = calculateGmacTag(
                    (ByteBuffer)securityHeader.SCField + (ByteBuffer)Settings.AK + plainData, 
                    securityHeader.FrameCounter, 
                    Settings.ServerSysTitle, DlmsFrameTags.IsDedicated(tag) ? Settings.EKdedicated : Settings.EKglobal);
                // A tag mismatch throws instead of returning data.
                if (text.GetRange(plainData.Count).AsHexStringLSB != computedTag.AsHexStringLSB)
                    throw new DlmsException(DlmsExceptionKind.InvalidResponse, "");

                return plainData;
            }

            ByteBuffer authData = (securityHeader.Authentization) ? securityHeader.SCField + Settings.AK : new ByteBuffer();
            // Without authentication the body has no tag. Twelve zero bytes are appended so that
            // decryptAesGcm's tag split leaves the whole body as ciphertext; its counter-mode path
            // then ignores those bytes.
            if (!securityHeader.Authentization)
                text.Add(new byte[DLMS_TAG_LENGTH]);
            return decryptAesGcm(
                text,
                authData,
                DlmsFrameTags.IsDedicated(tag) ? Settings.EKdedicated : Settings.EKglobal,
                securityHeader.FrameCounter, 
                Settings.SecuritySuiteId, 
                Settings.ServerSysTitle,
                !securityHeader.Authentization);
        }

        /// <summary>
        /// Convenience overload that reads from the start of the buffer and drops the end position.
        /// </summary>
        public ByteBuffer Extract(ByteBuffer data)
        {
            int index = 0;
            return Extract(data, ref index);
        }


        /// <summary>
        /// Produces a GMAC by running AES-GCM over an empty plaintext. When no key is given, the
        /// global encryption key is used.
        /// </summary>
        private ByteBuffer calculateGmacTag(ByteBuffer authData, FrameCounter frameCounter, ByteBuffer sysTitle, ByteBuffer key = null)
        {
            ByteBuffer tag;
            encryptAesGcm(new ByteBuffer(), authData, key ?? Settings.EKglobal, frameCounter, Settings.SecuritySuiteId, sysTitle, out tag);
            return tag;
        }

        #endregion


        #region - Static : IV and encryption/decryption

        /// <summary>
        /// Builds the GCM nonce as system title followed by the frame counter's raw bytes. AesGcm
        /// accepts only a 12-byte nonce, so the two must total 12 bytes.
        /// </summary>
        private static ByteBuffer createIv(ByteBuffer sysTitle, FrameCounter frameCounter)
        {
            ByteBuffer iv = new ByteBuffer();

            iv.Add(sysTitle);
            iv.Add(frameCounter.CreateRawData());

            return iv;
        }


        /// <summary>
        /// Expects the ciphertext to end in a 12-byte tag, so the input must hold at least 12
        /// bytes. Returns the plaintext, which is 12 bytes shorter than the input.
        /// </summary>
        private static ByteBuffer decryptAesGcm(
            ByteBuffer cipheredApdu, ByteBuffer authData, ByteBuffer ek, 
            FrameCounter fc, byte securitySuiteId, ByteBuffer sysTitle,
            bool ignoreFalseAuthentizationTag)
        {
            checkEncryptionKeyLength(securitySuiteId, ek);

            byte[] plaintext = new byte[cipheredApdu.Count - DLMS_TAG_LENGTH];
            byte[] tmp = (byte[])cipheredApdu.GetRange(0, plaintext.Length);
            byte[] tag = (byte[])cipheredApdu.GetRange(plaintext.Length, DLMS_TAG_LENGTH);

            byte[] iv = (byte[])createIv(sysTitle, fc);
            // Without a tag to check, GCM is counter mode whose first counter after the IV is 2.
            if (ignoreFalseAuthentizationTag)
            {
                IBufferedCipher ctr = Org.BouncyCastle.Security.CipherUtilities.GetCipher("AES/CTR/NoPadding");
                // The 12-byte IV plus four counter bytes makes one full 16-byte AES counter block.
                ctr.Init(false, new ParametersWithIV(new KeyParameter(ek), (ByteBuffer)iv + new byte[] { 0, 0, 0, 2 }));
                return ctr.DoFinal(tmp);
            }
            // On the authenticated path, a wrong key, changed data or a bad tag makes AesGcm throw
            // CryptographicException. It is rethrown as a DlmsException.
            try
            {
                using (AesGcm aesGcm = new AesGcm(ek, DLMS_TAG_LENGTH))
                {
                    aesGcm.Decrypt(iv, tmp, tag, plaintext, authData);
                }
            }
            catch (CryptographicException err)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsDataSecurity.decryptAesGcm: Error decrypting data: " + err.Message);
            }

            return plaintext;
        }

        /// <summary>
        /// Returns ciphertext of the same length as the plaintext and puts the 12-byte tag in tag.
        /// With an empty plaintext only the tag carries information.
        /// </summary>
        private static ByteBuffer encryptAesGcm(ByteBuffer plainText, ByteBuffer authData, ByteBuffer ek, FrameCounter fc, byte securitySuiteId, ByteBuffer sysTitle, out ByteBuffer tag)
        {
            checkEncryptionKeyLength(securitySuiteId, ek);
            
            byte[] tmp1 = new byte[DLMS_TAG_LENGTH];
            byte[] tmp2 = new byte[plainText.Count];

            byte[] iv = (byte[])createIv(sysTitle, fc);
            using (AesGcm aesGcm = new AesGcm(ek, DLMS_TAG_LENGTH))
            {
                aesGcm.Encrypt(iv, plainText, tmp2, tmp1, authData);
            }

            tag = tmp1;
            return tmp2;
        }
        
        /// <summary>
        /// Maps a cleartext APDU tag to its protected counterpart, choosing the global or dedicated
        /// variant by CipheringType. The five request tags take the request flags and GET_RESP
        /// takes the response flags. Any other tag comes back as it is with both flags false, which
        /// makes Protect return the APDU unprotected.
        /// </summary>
        private byte getProtectedApduTag(ByteBuffer apdu, out bool encrypt, out bool authentize)
        {
            byte tag = apdu[0];

            switch (tag)
            {
                case DlmsFrameTags.GET_REQ:
                    encrypt = Settings.EncryptRequest;
                    authentize = Settings.AuthentizeRequest;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? DlmsFrameTags.GLO_GET_REQ : DlmsFrameTags.DED_GET_REQ;

                case DlmsFrameTags.SET_REQ:
                    encrypt = Settings.EncryptRequest;
                    authentize = Settings.AuthentizeRequest;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? DlmsFrameTags.GLO_SET_REQ : DlmsFrameTags.DED_SET_REQ;

                case DlmsFrameTags.ACTION_REQ:
                    encrypt = Settings.EncryptRequest;
                    authentize = Settings.AuthentizeRequest;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? DlmsFrameTags.GLO_ACTION_REQ : DlmsFrameTags.DED_ACTION_REQ;

                case 0xC2:
                    encrypt = Settings.EncryptRequest;
                    authentize = Settings.AuthentizeRequest;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? (byte)0xCA : (byte)0xD2;

                case DlmsFrameTags.INITITATE_REQ:
                    encrypt = Settings.EncryptRequest;
                    authentize = Settings.AuthentizeRequest;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? DlmsFrameTags.GLO_INITIATE_REQ : DlmsFrameTags.DED_INITIATE_REQ;

                case DlmsFrameTags.GET_RESP:
                    encrypt = Settings.EncryptResponse;
                    authentize = Settings.AuthentizeResponse;
                    return (Settings.CipheringType == CipheringType.WithGlobalKey) ? DlmsFrameTags.GLO_GET_RESP : DlmsFrameTags.DED_GET_RESP;
            }

            encrypt = false;
            authentize = false;
            return tag;
        }

        /// <summary>
        /// Rejects a key whose byte count differs from the length the security suite requires. The
        /// Debug.Assert is compiled out of release builds, so a null key there fails on ek.Count
        /// instead.
        /// </summary>
        private static void checkEncryptionKeyLength(byte securitySuiteId, ByteBuffer ek)
        {
            System.Diagnostics.Debug.Assert(ek != null);
            int correctLength = DlmsSecuritySuiteSettings.GetEncryptionKeyLength(securitySuiteId);
            if (correctLength != ek.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                    "DlmsDataSecurity.checkEncryptionKeyLength: Invalid encryption key length, expecting {0} bytes for security suite {1}",
                    correctLength, securitySuiteId));
        }

        #endregion


        #region - High Level Security (Authentication)

        /// <summary>
        /// Returns the value the client sends to answer the server's challenge, using the
        /// configured HLS mechanism. Any level other than the three listed throws.
        /// </summary>
        public ByteBuffer GetHlsMethodParameter()
        {
            switch (Settings.DataAccessSecurityLevel)
            {
                case DlmsSecurityType.HighLevelSecurityGMAC:
                    return getHlsGmacMethodParameter();

                case DlmsSecurityType.HighLevelSecuritySHA256:
                    return getHlsSha256MethodParameter();

                case DlmsSecurityType.HighLevelSecurityECDSA:
                    return getHlsEcdsaMethodParameter();

                default:
                    throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                        "DlmsDataSecurity.GetHlsMethodParameter: HLS authentication is not supported for authentication mechanism {0}",
                        Settings.DataAccessSecurityLevel));
            }
        }


        /// <summary>
        /// Authenticate-only header, then a GMAC over control byte, AK and the server-to-client
        /// challenge. The GMAC is keyed with the global encryption key and the client system title
        /// plus this object's frame counter.
        /// </summary>
        private ByteBuffer getHlsGmacMethodParameter()
        {
            SecurityHeader securityHeader = new SecurityHeader(Settings.SecuritySuiteId, false, true, Settings.Broadcast, FrameCounter);
            ByteBuffer authData = (ByteBuffer)securityHeader.SCField + Settings.AK + new DlmsTypeOctetString(Settings.StoC).ValueAsRawData;
            ByteBuffer tag = calculateGmacTag(authData, FrameCounter, Settings.ClientSysTitleHex);

            ByteBuffer methodParameter = new ByteBuffer(securityHeader.Create());
            methodParameter.Add(tag);
            return methodParameter;
        }

        /// <summary>
        /// SHA-256 over password, client title, server title, StoC and CtoS in that order.
        /// authentizeHlsSha256 expects the server to hash the same items with the titles and the
        /// challenges swapped.
        /// </summary>
        private ByteBuffer getHlsSha256MethodParameter()
        {
            ByteBuffer data = new ByteBuffer();
            data.Add(Settings.LLSPassword);
            data.Add(Settings.ClientSysTitleHex);
            data.Add(Settings.ServerSysTitle);
            data.Add(Settings.StoC);
            data.Add(Settings.CtoS);

            using (SHA256 hMac = SHA256.Create())
            {
                return new ByteBuffer(hMac.ComputeHash(data));
            }
        }

        /// <summary>
        /// ECDSA signature over client title, server title, StoC and CtoS, made with the client's
        /// private signing key.
        /// </summary>
        private ByteBuffer getHlsEcdsaMethodParameter()
        {
            ByteBuffer data = new ByteBuffer();
            data.Add(Settings.ClientSysTitleHex);
            data.Add(Settings.ServerSysTitle);
            data.Add(Settings.StoC);
            data.Add(Settings.CtoS);

            return createEcdsaSignature(Settings.SecuritySuiteId, data, Settings.PrivateSigningKey);
        }


        /// <summary>
        /// Checks the server's answer to the client challenge and throws AssociationError on
        /// mismatch. For any other security level the switch does nothing, so no check is made and
        /// no exception is thrown.
        /// </summary>
        public void AuthentizeHls(ByteBuffer response)
        {
            switch (Settings.DataAccessSecurityLevel)
            {
                case DlmsSecurityType.HighLevelSecurityGMAC:
                    authentizeHlsGmac(response);
                    break;

                case DlmsSecurityType.HighLevelSecuritySHA256:
                    authentizeHlsSha256(response);
                    break;

                case DlmsSecurityType.HighLevelSecurityECDSA:
                    authentizeHlsEcdsa(response);
                    break;
            }
        }

        /// <summary>
        /// The expected header is built only to compare its control byte with the received one. The
        /// received frame counter, not this object's, goes into the IV.
        /// </summary>
        private void authentizeHlsGmac(ByteBuffer response)
        {
            SecurityHeader securityHeader = new SecurityHeader(Settings.SecuritySuiteId, false, true, Settings.Broadcast, FrameCounter);

            int position = 0;
            SecurityHeader securityHeaderReceived = SecurityHeader.Parse(response, ref position);

            if (securityHeader.SCField[0] != securityHeaderReceived.SCField[0])
                throw new DlmsException(DlmsExceptionKind.AssociationError, "Device was not successfully authentized.");

            ByteBuffer authData = (ByteBuffer)securityHeaderReceived.SCField + Settings.AK + new DlmsTypeOctetString(Settings.CtoS).ValueAsRawData;
            ByteBuffer tag = calculateGmacTag(authData, securityHeaderReceived.FrameCounter, Settings.ServerSysTitle);

            // The computed tag must sit right after the parsed header. IndexOf finding it later,
            // or not at all, fails the check.
            if (response.IndexOf(tag, position) != position)
                throw new DlmsException(DlmsExceptionKind.AssociationError, "Device was not successfully authentized.");
        }

        /// <summary>
        /// Mirrors getHlsSha256MethodParameter from the server's side: server title before client
        /// title, and CtoS before StoC.
        /// </summary>
        private void authentizeHlsSha256(ByteBuffer response)
        {
            ByteBuffer data = new ByteBuffer();
            data.Add(Settings.LLSPassword);
            data.Add(Settings.ServerSysTitle);
            data.Add(Settings.ClientSysTitleHex);
            data.Add(Settings.CtoS);
            data.Add(Settings.StoC);

            ByteBuffer authenticationValue;
            using (SHA256 hMac = SHA256.Create())
            {
                authenticationValue = new ByteBuffer(hMac.ComputeHash(data));
            }

            if (!response.Equals(authenticationValue))
                throw new DlmsException(DlmsExceptionKind.AssociationError, "Device was not successfully authentized.");
        }

        /// <summary>
        /// The signed data is server title, client title, CtoS, StoC. It is checked against the
        /// public key in the meter's signing certificate.
        /// </summary>
        private void authentizeHlsEcdsa(ByteBuffer response)
        {
            ByteBuffer data = new ByteBuffer(Settings.ServerSysTitle);
            data.Add(Settings.ClientSysTitleHex);
            data.Add(Settings.CtoS);
            data.Add(Settings.StoC);

            if (!verifyEcdsaSignature(Settings.SecuritySuiteId, data, response, Settings.MeterSigningCertificate))
                throw new DlmsException(DlmsExceptionKind.AssociationError, "Device was not successfully authentized.");
        }

        #endregion


        #region - Key Transfer

        /// <summary>
        /// Wraps each supplied new key with the key-encryption key using AES key wrap. Keys are
        /// added in a fixed order: global unicast, global broadcast, authentication, then KEK. A
        /// null or empty key is skipped, so the array may be empty.
        /// </summary>
        public static DlmsTypeKeyTransferDataArray CreateAesKeyTransferData(byte securitySuiteId, ByteBuffer kek, ByteBuffer newGuek, ByteBuffer newGbek, ByteBuffer newGak, ByteBuffer newKek)
        {
            checkWrapperKeyLength(securitySuiteId, kek);
            
            IWrapper wrapEngine = new AesWrapEngine();
            wrapEngine.Init(true, new KeyParameter(kek));

            List<DlmsTypeKeyTransferData> keyList = new List<DlmsTypeKeyTransferData>();
            if (newGuek != null && newGuek.Count > 0)
                keyList.Add(wrapKey(DlmsKeyId.GlobalUnicastEncryption, newGuek, wrapEngine));
            if (newGbek != null && newGbek.Count > 0)
                keyList.Add(wrapKey(DlmsKeyId.GlobalBroadcastEncryption, newGbek, wrapEngine));
            if (newGak != null && newGak.Count > 0)
                keyList.Add(wrapKey(DlmsKeyId.GlobalAuthentication, newGak, wrapEngine));
            if (newKek != null && newKek.Count > 0)
                keyList.Add(wrapKey(DlmsKeyId.WrapperKeyEncryptionKey, newKek, wrapEngine));

            return new DlmsTypeKeyTransferDataArray(new DlmsTypeArray(keyList.ToArray()));
        }

        private static DlmsTypeKeyTransferData wrapKey(byte keyId, byte[] plainKey, IWrapper wrapper)
        {
            // AES key wrap output is 8 bytes longer than its input; a 16-byte key becomes 24
            // bytes.
            byte[] wrappedKey = wrapper.Wrap(plainKey, 0, plainKey.Length);
            return new DlmsTypeKeyTransferData(keyId, wrappedKey);
        }

        private static void checkWrapperKeyLength(byte securitySuiteId, ByteBuffer ek)
        {
            System.Diagnostics.Debug.Assert(ek != null);
            int correctLength = DlmsSecuritySuiteSettings.GetWrapperKeyLength(securitySuiteId);
            if (correctLength != ek.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                    "DlmsDataSecurity.checkWrapperKeyLength: Invalid wrapper key length, expecting {0} bytes for security suite {1}",
                    correctLength, securitySuiteId));
        }

        #endregion


        #region - Key Agreement

        /// <summary>
        /// The key size in bits is the suite's ECDH private key length times eight. For example, 32
        /// bytes gives a 256-bit curve.
        /// </summary>
        public static ECDiffieHellmanCng CreateEcdh(byte securitySuiteId)
        {
            return new ECDiffieHellmanCng(DlmsSecuritySuiteSettings.GetEcdhPrivateKeyLength(securitySuiteId) * 8);
        }


        /// <summary>
        /// The key agreement data is the ephemeral public key X||Y followed by an ECDSA signature
        /// over keyID||publicKey.
        /// </summary>
        public static DlmsTypeKeyAgreementData CreateEcdhKeyAgreemntData(byte securitySuiteId, byte keyID, ByteBuffer privateSigningKey, ECDiffieHellman dh)
        {
            ByteBuffer keyAgreementData = new ByteBuffer();
            ByteBuffer eccPublicKey = createEccPublicKey(securitySuiteId, dh);
            keyAgreementData.Add(eccPublicKey);
            keyAgreementData.Add(createKeyAgreemnetEcdsaSignature(securitySuiteId, keyID, eccPublicKey, privateSigningKey));

            return new DlmsTypeKeyAgreementData(keyID, keyAgreementData);
        }

        private static ByteBuffer createEccPublicKey(byte securitySiteId, ECDiffieHellman dh)
        {
            checkEcdhPrivateKeyLength(securitySiteId, dh);

            ByteBuffer publicKeyBlob = new ByteBuffer(dh.PublicKey.ToByteArray());
            // A CNG ECC public blob begins with two 4-byte header fields, the magic value and the
            // key length.
            return publicKeyBlob.GetRange(8);   // because the X,Y values of public key are stored at the end
        }

        private static void checkEcdhPrivateKeyLength(byte securitySuiteId, ECDiffieHellman dh)
        {
            int correctLength = DlmsSecuritySuiteSettings.GetEcdsaPrivateSigningKeyLength(securitySuiteId);
            int keyLengthInBytes = dh.KeySize / 8;
            if (correctLength != keyLengthInBytes)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                    "DlmsDataSecurity.checkEcdhPrivateKeyLength: Invalid private key length for ECDH, expecting {0} bytes for security suite {1}",
                    correctLength, securitySuiteId));
        }

        private static ByteBuffer createKeyAgreemnetEcdsaSignature(byte securitySuiteId, byte keyID, ByteBuffer eccPublicKey, ByteBuffer privateSigningKey)
        {
            ByteBuffer data = new ByteBuffer();
            data.Add(keyID);
            data.Add(eccPublicKey);

            return createEcdsaSignature(securitySuiteId, data, privateSigningKey);
        }

        /// <summary>
        /// Expects 4n bytes, where n is the suite's ECDH key length: 2n bytes of public key, then a
        /// 2n-byte r||s signature. With n = 32 that is 128 bytes, split at byte 64.
        /// </summary>
        public static bool VerifyKeyAgreementEcdsaSignature(byte securitySuiteId, byte keyID, ByteBuffer keyAgreementData, ByteBuffer publicSigningKeyCertificate)
        {
            int ecdhKeyLenInBytes = DlmsSecuritySuiteSettings.GetEcdhPrivateKeyLength(securitySuiteId);
            if (keyAgreementData.Count != 4 * ecdhKeyLenInBytes)
                throw new DlmsException(string.Format(
                    "DlmsDataSecurity.VerifyKeyAgreementEcdsaSignature: Invalid Data length, expecting {0} bytes",
                    4 * ecdhKeyLenInBytes));

            ByteBuffer eccPublicAndEcdsaSignature = keyAgreementData.GetRange(2 * ecdhKeyLenInBytes, 2 * ecdhKeyLenInBytes);

            ByteBuffer signedData = new ByteBuffer();
            signedData.Add(keyID);
            signedData.Add(keyAgreementData.GetRange(0, 2 * ecdhKeyLenInBytes));

            return verifyEcdsaSignature(securitySuiteId, signedData, eccPublicAndEcdsaSignature, publicSigningKeyCertificate);
        }

        /// <summary>
        /// Derives a key from the peer's public key using .NET's hash KDF: hash(counter || shared
        /// secret || sharedInfo). sharedInfo is the algorithm id followed by the client and server
        /// system titles. The hash output is cut to the suite's encryption key length.
        /// </summary>
        public static ByteBuffer GetGeneratedKey(byte securitySuiteId, ByteBuffer clientSysTitle, ByteBuffer serverSysTitle, byte keyID, ByteBuffer keyAgreementData, ECDiffieHellmanCng dh)
        {
            int ecdhKeyLenInBytes = DlmsSecuritySuiteSettings.GetEcdhPrivateKeyLength(securitySuiteId);
            if (keyAgreementData.Count != 4 * ecdhKeyLenInBytes)
                throw new DlmsException(string.Format(
                    "DlmsDataSecurity.GetGeneratedKey: Invalid Data length, expecting {0} bytes",
                    4 * ecdhKeyLenInBytes));
            ByteBuffer eccPublicKey = keyAgreementData.GetRange(0, 2 * ecdhKeyLenInBytes);

            byte[] algorithmID;
            // The two algorithm ids differ only in their last byte. The wrapper-key id is chosen
            // for a KEK, and the GCM id for every other key id.
            if (keyID == DlmsKeyId.WrapperKeyEncryptionKey)
                algorithmID = algorithmID_AES_Wrap_256;
            else
                algorithmID = algorithmID_AES_GCM_256;

            ByteBuffer sharedInfo = new ByteBuffer(algorithmID);
            if (clientSysTitle == null || clientSysTitle.Count != AARQ.SYSTEM_TITLE_LENGTH)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsDataSecurity.GetGeneratedKey: Invalid length of ClientSysTitle, expecting 8 bytes");
            sharedInfo.Add(clientSysTitle);
            if (serverSysTitle == null || serverSysTitle.Count != AARQ.SYSTEM_TITLE_LENGTH)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeKeyAgreementData.GetGeneratedKey: Invalid length of ServerSysTitle, expecting 8 bytes");
            sharedInfo.Add(serverSysTitle);

            dh.KeyDerivationFunction = ECDiffieHellmanKeyDerivationFunction.Hash;
            dh.SecretPrepend = counter;
            dh.SecretAppend = sharedInfo;
            dh.HashAlgorithm = DlmsSecuritySuiteSettings.GetEcdhKeyDerivationHashAlgorithm(securitySuiteId);
            // The peer's raw X||Y is turned into a CNG blob so that DeriveKeyMaterial can use it.
            using (ECDiffieHellmanPublicKey pubKey = ECDiffieHellmanCngPublicKey.FromByteArray(
                DlmsSecuritySuiteSettings.CreateEcdhPublicKeyBlob(securitySuiteId, eccPublicKey), 
                CngKeyBlobFormat.EccPublicBlob))
            {
                ByteBuffer sharedSecret = (ByteBuffer)dh.DeriveKeyMaterial(pubKey);
                return sharedSecret.GetRange(0, DlmsSecuritySuiteSettings.GetEncryptionKeyLength(securitySuiteId));
            }
        }

        #endregion


        #region - ECDSA Signature

        /// <summary>
        /// Reads the server system title from the certificate's simple name, which must be a hex
        /// string. A bad certificate is rethrown as InvalidSecuritySettings. A non-hex name throws
        /// its own DlmsException, which passes through the outer catch untouched.
        /// </summary>
        public static ByteBuffer GetServerSystemTitleFromCertificate(ByteBuffer publicSigningKeyCertificate)
        {
            try
            {
                using (X509Certificate2 certificate = new X509Certificate2(publicSigningKeyCertificate, ""))
                {
                    string simpleName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                    ByteBuffer serverSysTitle = new ByteBuffer();
                    try
                    {
                        serverSysTitle.AsHexStringLSB = simpleName;
                    }
                    catch (FormatException)
                    {
                        throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                            "DlmsDataSecurity.GetServerSystemTitleFromCertificate: Certificate simple name is not a hexadecimal value ({0})",
                            simpleName));
                    }

                    return serverSysTitle;
                }
            }
            catch (CryptographicException err)
            {
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, "DlmsDataSecurity.GetServerSystemTitleFromCertificate: Data contains invalid certificate. " + err.Message);
            }
        }

        /// <summary>
        /// Checks the raw private key length, imports it as a CNG private blob and signs with the
        /// suite's hash. The signature comes back in the fixed-length r||s form.
        /// </summary>
        private static ByteBuffer createEcdsaSignature(byte securitySuiteId, ByteBuffer data, ByteBuffer privateSigningKey)
        {
            checkEcdsaPrivateKeyLength(securitySuiteId, privateSigningKey);

            using (CngKey secretKey = CngKey.Import(
                DlmsSecuritySuiteSettings.CreateEcdsaPrivateKeyBlob(securitySuiteId, privateSigningKey),
                CngKeyBlobFormat.EccPrivateBlob))
            {
                using (ECDsaCng signingEcdsa = new ECDsaCng(secretKey))
                {
                    return new ByteBuffer(signingEcdsa.SignData(data, DlmsSecuritySuiteSettings.GetEcdsaHashAlgorithm(securitySuiteId)));
                }
            }
        }

        /// <summary>
        /// Verifies with the public key from the given certificate. ByteBuffer arguments are passed
        /// to the byte[] parameters by conversion.
        /// </summary>
        private static bool verifyEcdsaSignature(byte securitySuiteId, byte[] data, byte[] signature, byte[] publicSigningKeyCertificate)
        {
            using (X509Certificate2 serverSigningCert = new X509Certificate2(publicSigningKeyCertificate, ""))
            {
                using (ECDsa verifyingEcdsa = serverSigningCert.GetECDsaPublicKey())
                {
                    return verifyingEcdsa.VerifyData(data, signature, DlmsSecuritySuiteSettings.GetEcdsaHashAlgorithm(securitySuiteId));
                }
            }
        }

        private static void checkEcdsaPrivateKeyLength(byte securitySuiteId, ByteBuffer privateSigningKey)
        {
            int correctLength = DlmsSecuritySuiteSettings.GetEcdsaPrivateSigningKeyLength(securitySuiteId);
            if (correctLength != privateSigningKey.Count)
                throw new DlmsException(DlmsExceptionKind.InvalidSecuritySettings, string.Format(
                    "DlmsDataSecurity.checkEcdsaKeyLength: Invalid private signing key length for ECDSA, expecting {0} bytes for security suite {1}",
                    correctLength, securitySuiteId));
        }

        #endregion


        #region - Static attributes

        /// <summary>
        /// Four-byte counter placed before the shared secret in the GetGeneratedKey hash input.
        /// </summary>
        private static readonly byte[] counter = new byte[] { 0, 0, 0, 1 };
        /// <summary>
        /// Algorithm id that starts sharedInfo in GetGeneratedKey for any key other than a KEK.
        /// </summary>
        private static readonly byte[] algorithmID_AES_GCM_256 = new byte[] { 0x60, 0x85, 0x74, 0x05, 0x08, 3, 1 };
        private static readonly byte[] algorithmID_AES_Wrap_256 = new byte[] { 0x60, 0x85, 0x74, 0x05, 0x08, 3, 3 };

        #endregion
    }
}
