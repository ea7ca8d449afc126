// Stand-in for VLAuthorization, the sign-in service's request signing: a MAC authorization for the signed-in user.
using System;
using System.Security.Cryptography;
using System.Text;
using Context;

namespace VLAuthorization
{
    public class Authorization
    {
        private static Authorization _ins;

        public static Authorization Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new Authorization();
                }

                return _ins;
            }
        }

        /// <summary>
        /// MAC id="access token",nonce="...",mac="HMAC-SHA256 of nonce, method, uri and host, keyed with the mac key".
        /// </summary>
        public string GetAuthorization(string method, string uri, string host)
        {
            Bundle bundle = ApplicationContext.Instance.GetBundle();
            string token = bundle.GetValue("UserInfo.AccessToken")?.ToString();
            string macKey = bundle.GetValue("UserInfo.MacKey")?.ToString() ?? string.Empty;
            string nonce = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ":" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
            string content = nonce + "\n" + method.ToUpperInvariant() + "\n" + uri + "\n" + host + "\n";
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(macKey)))
            {
                string mac = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(content)));
                return "MAC id=\"" + token + "\",nonce=\"" + nonce + "\",mac=\"" + mac + "\"";
            }
        }
    }
}
