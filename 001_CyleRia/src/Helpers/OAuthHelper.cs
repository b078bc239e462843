/*
 * Signs outgoing HTTP requests with an OAuth 1.0 HMAC-SHA1 Authorization header. AddOAuthHeader
 * collects the fixed oauth_ parameters and the request's query parameters in sorted key order.
 * From these it builds the signature base string out of the method, the URL without its query, and
 * the parameter string, then signs it with GenerateSignature. GenerateHeader builds the header
 * from the oauth_ parameters alone plus the signature. The same request object is returned with
 * the header added.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace CyleRia.Helpers
{
    public class OAuthHelper
    {
        readonly string _token;
        readonly string _secretToken;
        readonly string _consumerKey;
        readonly string _consumerKeySecret;

        public OAuthHelper(string token, string secretToken, string consumerKey, string consumerKeySecret)
        {
            _token = token;
            _secretToken = secretToken;
            _consumerKey = consumerKey;
            _consumerKeySecret = consumerKeySecret;
        }

        public HttpRequestMessage AddOAuthHeader(HttpRequestMessage req)
        {
            // SortedDictionary keeps the keys sorted, so the base string lists parameters in key
            // order. The nonce is a random integer from 123400 to 9999998.
            SortedDictionary<string, string> sd = new SortedDictionary<string, string>
            {
                {"oauth_consumer_key", _consumerKey},
                {"oauth_nonce", random.Next(123400, 9999999).ToString()},
                {"oauth_signature_method", "HMAC-SHA1"},
                {"oauth_timestamp", GenerateTimeStamp()},
                {"oauth_token", _token},
                {"oauth_version", "1.0"},
            };

            // Copied before the query parameters are merged, so the header carries only the oauth_
            // values while the signature covers both.
            SortedDictionary<string, string> oauthParams = new SortedDictionary<string, string>(sd);

            if (!string.IsNullOrEmpty(req.RequestUri.Query))
            {
                foreach (KeyValuePair<string, string> item in ParseParams(req.RequestUri.Query.TrimStart('?')))
                {
                    // Add throws ArgumentException when a query key matches a key already present.
                    sd.Add(item.Key, item.Value);
                }
            }

            string baseString = "";
            foreach (KeyValuePair<string, string> item1 in sd)
            {
                // Builds "k1=v1&k2=v2&" with query values exactly as they appear in the URL; the
                // trailing '&' is cut off below.
                baseString += item1.Key + "=" + item1.Value + "&";
            }

            // The result is the method, the URL-encoded address before '?', and the URL-encoded
            // parameter string, joined by '&'. For a GET with query x=1 the last part encodes
            // "oauth_consumer_key=...&oauth_version=1.0&x=1".
            baseString = req.Method + "&" +
                WebUtility.UrlEncode(req.RequestUri.OriginalString.Split('?')[0]) + "&" +
                WebUtility.UrlEncode(baseString.Substring(0, baseString.LastIndexOf('&')));
            string signature = GenerateSignature(baseString);
            signature = WebUtility.UrlEncode(signature);
            string header = GenerateHeader(oauthParams, signature);
            req.Headers.Add("Authorization", header);
            return req;
        }

        string GenerateSignature(string basestring)
        {
            // The signing key is the consumer secret and the token secret joined by '&'. The
            // Base64 digest is URL-encoded by the caller before it goes into the header.
            string key = _consumerKeySecret + "&" + _secretToken;
            HMACSHA1 hmacsha1 = new HMACSHA1
            {
                Key = Encoding.UTF8.GetBytes(key)
            };
            byte[] dataBuffer = Encoding.UTF8.GetBytes(basestring);
            byte[] hashBytes = hmacsha1.ComputeHash(dataBuffer);
            return Convert.ToBase64String(hashBytes);
        }

        string GenerateHeader(SortedDictionary<string, string> oauthParams, string signature)
        {
            string result = "OAuth ";
            foreach (KeyValuePair<string, string> item in oauthParams)
            {
                // Produces OAuth key="value", ... pairs and ends with oauth_signature; values are
                // inserted without further encoding.
                result += $"{item.Key}=\"{item.Value}\", ";
            }
            return result + $"oauth_signature=\"{signature}\"";
        }

        /// <summary>
        /// Pairs without exactly one '=' are skipped, and a key repeated in the string makes
        /// Dictionary.Add throw.
        /// </summary>
        Dictionary<string, string> ParseParams(string paramstring)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(paramstring))
            {
                string[] split = paramstring.Split('&');
                foreach (string item in split)
                {
                    string[] param = item.Split('=');
                    if (param.Length == 2)
                    {
                        dic.Add(param[0], param[1]);
                    }
                }
            }

            return dic;
        }

        string GenerateTimeStamp()
        {
            DateTime baseDate = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
            // part to the nearest whole second.
            return Convert.ToInt64((DateTime.UtcNow - baseDate).TotalSeconds).ToString();
        }

        static Random random = new Random();
    }
}
