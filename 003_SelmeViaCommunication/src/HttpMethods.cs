/*
 * Builds the HTTP Host value and the base URI from an address, a port string and an SSL flag. The
 * port is left out when it is the default for the scheme. GetBaseUri calls CreateHttpHost, so both
 * follow the same port rule.
 */
using System;

namespace SelmeVia.Communication
{
    /// <summary>
    /// HTTP通信に関する汎用メソッドを集めたクラス。
    /// </summary>
    public static class HttpMethods
    {
        /// <summary>
        /// アドレス、ポート、SSLの設定をHOST値に変換する。
        /// </summary>
        /// <param name="address">アドレス。</param>
        /// <param name="port">ポート。null,空文字は未指定。</param>
        /// <param name="ssl">SSL使用設定。</param>
        /// <returns>HOST値。</returns>
        public static string CreateHttpHost(string address, string port, bool ssl)
        {
            // A null port is treated like an empty one, and either gives the bare address.
            if (port == null)
                port = "";
            string host = address;
            if (!string.IsNullOrEmpty(port))
                if (ssl)
                {
                    // Trim affects only the comparison, and a non-default port is appended
                    // untrimmed; port "80" with ssl false gives the address alone, while "8080"
                    // gives address + ":8080".
                    if (port.Trim() != "443")
                        host += ":" + port;
                }
                else
                {
                    if (port.Trim() != "80")
                        host += ":" + port;
                }
            return host;
        }

        /// <summary>
        /// アドレス、ポート、SSLの設定をUri値に変換する。
        /// </summary>
        /// <param name="address">アドレス。</param>
        /// <param name="port">ポート。null,空文字は未指定。</param>
        /// <param name="ssl">SSL使用設定。</param>
        /// <returns>Uri値。</returns>
        public static string GetBaseUri(string address, string port, bool ssl)
        {
            return (ssl ? "https://" : "http://") + CreateHttpHost(address, port, ssl) + "/";
        }
    }
}
