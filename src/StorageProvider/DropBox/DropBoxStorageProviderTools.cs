using System;
using System.Collections.Specialized;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Common.Net.Json;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// The OAuth 2 sign-in against Dropbox: the authorization URL and the code exchange
    /// </summary>
    public static class DropBoxStorageProviderTools
    {
        /// <summary>
        /// An URL to open in the user's browser; an empty identify sends the configuration's state.
        /// </summary>
        public static string GetDropBoxAuthorizationUrl(DropBoxConfiguration configuration, string ConsumerKey, string identify = "")
        {
            var query = new NameValueCollection();
            query.Add("response_type", "code");
            query.Add("client_id", ConsumerKey);
            query.Add("redirect_uri", configuration.AuthorizationCallBack.ToString());
            query.Add("state", string.IsNullOrEmpty(identify) ? configuration.State : identify);
            return configuration.AuthorizationCodeUrl + "?" + HttpUtilityEx.ConstructQueryString(query);
        }

        /// <summary>
        /// Trades the code from the callback for a DropBoxToken that carries the application's key
        /// and secret.
        /// </summary>
        public static ICloudStorageAccessToken ExchangeAuthCodeForAccessToken(DropBoxConfiguration configuration, string ConsumerKey, string ConsumerSecret, string AuthorizationCode)
        {
            if (string.IsNullOrEmpty(AuthorizationCode))
            {
                var argex = new ArgumentException("The authorization code cannot be empty");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, argex);
            }

            var request = new oAuth2Request(configuration.AccessTokenUrl.ToString()) { Method = Method.POST };
            var query = new NameValueCollection();
            query.Add("code", AuthorizationCode);
            query.Add("grant_type", "authorization_code");
            query.Add("client_id", ConsumerKey);
            query.Add("client_secret", ConsumerSecret);
            // The same redirect_uri as in the authorization URL, or the code is refused.
            query.Add("redirect_uri", configuration.AuthorizationCallBack.ToString());
            request.AddRequestBodyString(HttpUtilityEx.ConstructQueryString(query));

            var response = oAuth2Client.Execute(request);
            var jhelper = new JsonHelper();
            if (response.InnerException != null || !jhelper.ParseJsonMessage(response.Content) || string.IsNullOrEmpty(jhelper.GetProperty("access_token")))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get DropBox access token", response.InnerException);
            }

            var tokenInformation = new DropBoxBaseTokenInformation { ConsumerKey = ConsumerKey, ConsumerSecret = ConsumerSecret };
            return new DropBoxToken(jhelper.GetProperty("access_token"), null, tokenInformation);
        }
    }
}
