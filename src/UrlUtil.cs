/*
 * Opens external links with an authorization string for a host appended in Base64 form.
 */
using System;
using GameProcess.View;
using UnityEngine;

namespace GameProcess
{
    public static class UrlUtil
    {
        public static void GoLotteryAction(string url, string host = "lottery.example")
        {
            string newUrl = url + GetUcKey(host);

            // Links containing "cmp:" open unchanged, although the authorization string has
            // already been computed.
            if (url.Contains("cmp:"))
            {
                newUrl = url;
            }
            Application.OpenURL(newUrl);
        }

        public static void GoPlayVideoGame(string url)
        {
            string newUrl = GetGameUrl(url, "lottery.example");
            Application.OpenURL(newUrl);
        }

        private static string GetUcKey(string host)
        {
            string ucKey = VLAuthorization.Authorization.Instance.GetAuthorization("Get", "/", host);
            // Produces Authorization: <key>,request_uri="/",host="<host>" before encoding.
            string strBase64 = "Authorization: "+ucKey + ",request_uri=\"/\",host=\"" + host + "\"";
            strBase64 = EncodeBase64(System.Text.Encoding.UTF8, strBase64);

            return strBase64;
        }

        private static String EncodeBase64(System.Text.Encoding encode, String source)
        {
            byte[] bytes = encode.GetBytes(source);
            string result;
            try
            {
                result = Convert.ToBase64String(bytes);
            }
            catch
            {
                // If encoding fails, the plain text is returned instead.
                result = source;
            }

            return result;
        }

        private static string GetGameUrl(string url, string host = "lottery.example")
        {
            // Adds an "&uckey=" parameter, so url is expected to already carry a query string.
            return url + "&uckey=" + GetUcKey(host);
        }
    }
}
