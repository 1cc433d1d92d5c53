/*
 * Holds a list of key-transfer entries and can build one by wrapping plaintext keys under a
 * key-encryption key with the BouncyCastle AES key wrap. The static builder wraps each supplied
 * key with one shared wrapper and tags it with a fixed key id. It then passes the list through the
 * array constructor, which validates each element again as a DlmsTypeKeyTransferData.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.Collections.Generic;
#pragma warning disable CS1591

namespace SelmeVia.Protocols.DLMS
{
    public class DlmsTypeKeyTransferDataArray : DlmsTypeArray
    {
        public DlmsTypeKeyTransferDataArray() { }

        public DlmsTypeKeyTransferDataArray(DlmsTypeArray source)
        {
            if (source == null)
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                $"{nameof(DlmsTypeCertificateInfoArray)}: Source is null.");

            values = new DlmsType[source.Count];
            for (int ak = 0; ak < source.Count; ak++)
            {
                if (source[ak] != null && !(source[ak] is DlmsTypeStructure))
                    throw new DlmsException(DlmsExceptionKind.InvalidDataFormat,
                        $"{nameof(DlmsTypeCertificateInfoArray)}: Invalid type of item in Source.");

                // A null element passes the check above but is rejected by the entry constructor
                // with a DlmsException.
                values[ak] = new DlmsTypeKeyTransferData((DlmsTypeStructure)source[ak]);
            }
        }

        public DlmsTypeKeyTransferData this[int index]
        {
            get { return (DlmsTypeKeyTransferData)ValueAsArray[index]; }
        }
        
        /// <summary>
        /// Creates the ak key transfer data.
        /// </summary>
        /// <param name="ak">The ak.</param>
        /// <param name="ekUnicast">The ek unicast.</param>
        /// <param name="newKek">The new kek.</param>
        /// <param name="ekBroadcast">The ek broadcast.</param>
        [Obsolete("Do not use this method because it does not use DLMS Security Suite settings")]
        public static DlmsTypeKeyTransferDataArray CreateAesKeyTransferData(byte[] kek, byte[] ak, 
            byte[] ekUnicast = null, byte[] newKek = null, byte[] ekBroadcast = null)
        {
            IWrapper w = new AesWrapEngine();
            ICipherParameters parameters = new KeyParameter(kek);
            // Initialised once for wrapping (true); the same wrapper then serves every key below.
            w.Init(true, parameters);

            // Entries are added in the order ekUnicast (id 0), ekBroadcast (id 1), ak (id 2),
            // newKek (id 3), whatever the parameter order. A null key is left out, so passing only
            // ak yields one entry with id 2.
            List<DlmsTypeKeyTransferData> result = new List<DlmsTypeKeyTransferData>();
            if (ekUnicast != null)
                result.Add(wrapKey(0, ekUnicast, w));

            if (ekBroadcast != null)
                result.Add(wrapKey(1, ekBroadcast, w));

            if (ak != null)
                result.Add(wrapKey(2, ak, w));

            if(newKek != null)
                result.Add(wrapKey(3, newKek, w));

            // The list goes into a plain DlmsTypeArray and is then rebuilt by the validating
            // constructor, so each entry is re-created as a new DlmsTypeKeyTransferData.
            return new DlmsTypeKeyTransferDataArray(new DlmsTypeArray(result.ToArray()));
        }

        /// <summary>
        /// Wrap the given key according to rfc3394 and return it as DlmsTypeKeyTransferData
        /// </summary>
        private static DlmsTypeKeyTransferData wrapKey(byte keyId, byte[] plainKey, IWrapper wrapper)
        {
            // RFC 3394 output is eight bytes longer than its input, so a 16-byte key becomes a
            // 24-byte wrapped key.
            byte[] cipherKey = wrapper.Wrap(plainKey, 0, plainKey.Length);
            return new DlmsTypeKeyTransferData(keyId, cipherKey);
        }
    }
}
