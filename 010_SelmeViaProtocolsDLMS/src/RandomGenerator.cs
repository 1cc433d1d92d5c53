using System.Security.Cryptography;

namespace SelmeVia.Protocols.DLMS
{
    /// <summary>
    /// Random texts from a cryptographic generator, such as the client-to-server challenge of HLS.
    /// </summary>
    public static class RandomGenerator
    {
        private const string CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Letters and digits only, so each character is one byte of the octet string it goes into.
        /// </summary>
        public static string GenerateRandomString(int length)
        {
            return RandomNumberGenerator.GetString(CHARACTERS, length);
        }
    }
}
