using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Impl;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote
{
    /// <summary>
    /// Helpers for Evernote's OAuth 1.0a sign-in: get a request token, send the user to approve
    /// it, read the verifier from the callback, and exchange both for an access token. Every call
    /// to Evernote is signed with HMAC-SHA1.
    /// </summary>
    public static class EvernoteStorageProviderTools
    {
        /// <summary>
        /// Asks for a request token, with the configuration's callback as the address Evernote
        /// returns to. A consumer key or secret that Evernote refuses gives
        /// ErrorInvalidConsumerKeyOrSecret.
        /// </summary>
        public static EvernoteRequestToken GetEvernoteRequestToken(EvernoteConfiguration configuration, string ConsumerKey, string ConsumerSecret)
        {
            var parameters = new NameValueCollection();
            parameters.Add("oauth_callback", configuration.AuthorizationCallBack.ToString());
            var consumer = new OAuthConsumerContext(ConsumerKey, ConsumerSecret, SignatureTypes.HMACSHA1);
            var response = SendSigned(EvernoteStorageProviderService.EvernoteOAuthUrl, consumer, null, parameters);

            if (response.InnerException != null)
            {
                // Only the consumer key and secret go into this call, so a refusal means them.
                var httpResponse = (response.InnerException as WebException)?.Response as HttpWebResponse;
                if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, response.InnerException);
                }
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get Evernote request token", response.InnerException);
            }

            var reply = ParseReply(response.Content);
            if (string.IsNullOrEmpty(reply["oauth_token"]))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get Evernote request token");
            }
            return new EvernoteRequestToken(new OAuthToken(HttpUtility.UrlDecode(reply["oauth_token"]), HttpUtility.UrlDecode(reply["oauth_token_secret"])));
        }

        /// <summary>
        /// The address where the user approves the request token
        /// </summary>
        public static string GetEvernoteAuthorizationUrl(EvernoteConfiguration configuration, EvernoteRequestToken requestToken)
        {
            return EvernoteStorageProviderService.EvernoteOAuthAuthTokenUrl + "?oauth_token=" + HttpUtility.UrlEncode(requestToken.RealToken.TokenKey);
        }

        /// <summary>
        /// The oauth_verifier of the callback address (a whole URL or its path and query). A
        /// callback without one, as after a declined sign-in, throws.
        /// </summary>
        public static string RetriveEvernoteOauthVerifier(string url)
        {
            int query = url.IndexOf('?');
            string verifier = HttpUtility.ParseQueryString(query < 0 ? url : url.Substring(query + 1)).Get("oauth_verifier");
            if (string.IsNullOrEmpty(verifier))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Failed to get OAuth verifier");
            }
            return verifier;
        }

        /// <summary>
        /// Exchanges the approved request token and its verifier for an access token. The token
        /// key stays URL-encoded as Evernote sends it; the shard id goes into the secret.
        /// </summary>
        public static EvernoteToken ExchangeEvernoteRequestTokenIntoAccessToken(EvernoteConfiguration configuration, string ConsumerKey, string ConsumerSecret, string oauthVerifier, EvernoteRequestToken requestToken)
        {
            var parameters = new NameValueCollection();
            parameters.Add("oauth_token", requestToken.RealToken.TokenKey);
            parameters.Add("oauth_verifier", oauthVerifier);
            var consumer = new OAuthConsumerContext(ConsumerKey, ConsumerSecret, SignatureTypes.HMACSHA1);
            var response = SendSigned(EvernoteStorageProviderService.EvernoteOAuthUrl, consumer, requestToken.RealToken, parameters);

            if (response.InnerException != null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get Evernote access token", response.InnerException);
            }

            var reply = ParseReply(response.Content);
            if (string.IsNullOrEmpty(reply["oauth_token"]))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get Evernote access token");
            }
            var info = new EvernoteBaseTokenInformation { ConsumerKey = ConsumerKey, ConsumerSecret = ConsumerSecret };
            return new EvernoteToken(reply["oauth_token"], HttpUtility.UrlDecode(reply["edam_shard"]), info);
        }

        /// <summary>
        /// Sends a GET with the OAuth parameters in the query, signed with the consumer secret
        /// and the token secret (none for the request token).
        /// </summary>
        private static oAuth2Response SendSigned(string url, OAuthConsumerContext consumer, OAuthToken token, NameValueCollection parameters)
        {
            parameters.Add("oauth_consumer_key", consumer.ConsumerKey);
            parameters.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            parameters.Add("oauth_signature_method", "HMAC-SHA1");
            parameters.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture));
            parameters.Add("oauth_version", "1.0");

            // The signature base: method, address and the parameters sorted by name, each
            // percent-encoded (RFC 5849, 3.4.1).
            var sorted = parameters.AllKeys.OrderBy(Encode, StringComparer.Ordinal).Select(key => Encode(key) + "=" + Encode(parameters[key]));
            string signatureBase = "GET&" + Encode(url) + "&" + Encode(string.Join("&", sorted));
            string signingKey = Encode(consumer.ConsumerSecret) + "&" + Encode(token == null ? "" : token.TokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(signingKey)))
            {
                parameters.Add("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase))));
            }

            var request = new oAuth2Request(url);
            foreach (string key in parameters.AllKeys)
            {
                request.AddUrlSegment(key, parameters[key]);
            }
            return oAuth2Client.Execute(request);
        }

        /// <summary>
        /// Percent-encodes all but the unreserved characters of RFC 3986, as OAuth signing needs.
        /// </summary>
        private static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The name=value pairs of a form-encoded reply, values left encoded
        /// </summary>
        private static Dictionary<string, string> ParseReply(string content)
        {
            var reply = new Dictionary<string, string> { { "oauth_token", null }, { "oauth_token_secret", null }, { "edam_shard", null } };
            foreach (string pair in (content ?? "").Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    reply[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
            }
            return reply;
        }
    }
}
