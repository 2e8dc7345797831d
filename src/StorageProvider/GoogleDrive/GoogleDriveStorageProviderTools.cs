/*
 * Carries out the OAuth 2.0 authorization-code flow for the Drive provider.
 * GetGoogleDriveAuthorizationUrl builds the consent URL the user opens. After Google redirects
 * back, RetriveGoogleDriveCode pulls the code from the redirect URL, and
 * ExchangeAuthCodeForAccessToken posts it to the token endpoint to get a GoogleDriveToken. Because
 * the consent URL asks for offline access, that token can later be renewed with
 * ExchangeRefreshTokenForAccessToken, which keeps the old refresh token. Token requests are
 * form-encoded POSTs run through oAuth2Client, and their failures surface as SharpBoxExceptions.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    public static class GoogleDriveStorageProviderTools
    {
        /// <summary>
        /// Creates an URL, which can be opened in the user's browser to authorize.
        /// </summary>
        public static string GetGoogleDriveAuthorizationUrl(GoogleDriveConfiguration configuration, string ConsumerKey,
                                                            string identify = "")
        {
            // The redirect URI sent here must match the one ExchangeAuthCodeForAccessToken sends
            // later; both are read from the configuration's AuthorizationCallBack.
            var query = new NameValueCollection();
            query.Add("response_type", "code");
            query.Add("client_id", ConsumerKey);
            query.Add("redirect_uri", configuration.AuthorizationCallBack.ToString());
            // For hybrid flow, use identify parameter, otherwise use the default value in configuration
            if (string.IsNullOrEmpty(identify))
            {
                // An empty or null identify falls back to the configured state value, which comes
                // back with the redirect.
                identify = configuration.State;
            }
            query.Add("state", identify);

            // Requests the full read/write Drive scope.
            query.Add("scope", "https://www.googleapis.com/auth/drive");
            // Force the approval_prompt
            query.Add("approval_prompt", "force");
            // Request refresh access token
            query.Add("access_type", "offline");
            // The query is appended after a single "?", so AuthorizationCodeUrl must not already
            // carry a query string.
            return configuration.AuthorizationCodeUrl + "?" + HttpUtilityEx.ConstructQueryString(query);
        }

        /// <summary>
        /// Accepts only a GoogleDriveConfiguration and a non-empty code; otherwise it throws before
        /// any request is made.
        /// </summary>
        public static ICloudStorageAccessToken ExchangeAuthCodeForAccessToken(ICloudStorageConfiguration config, string ConsumerKey, string ConsumerSecret, string AuthorizationCode)
        {
            var gconfig = config as GoogleDriveConfiguration;
            if (gconfig == null)
            {
                var argex = new ArgumentException("The configuration is not supported");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, argex);
            }

            if (string.IsNullOrEmpty(AuthorizationCode))
            {
                var argex = new ArgumentException("The authorization code cannot be empty");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, argex);
            }
            var request = new GoogleDriveRequest(gconfig.AccessTokenUrl.ToString()) {Method = Method.POST};
            NameValueCollection query = new NameValueCollection();
            query.Add("client_id", ConsumerKey);
            query.Add("client_secret", ConsumerSecret);
            query.Add("redirect_uri", gconfig.AuthorizationCallBack.ToString());
            query.Add("grant_type", "authorization_code");
            query.Add("code", AuthorizationCode);
     
            request.AddRequestBodyString(HttpUtilityEx.ConstructQueryString(query));
            // Failures are read from InnerException on the response; when it is set, the body is
            // not used.
            oAuth2Response response = oAuth2Client.Execute(request);

            if (response.InnerException != null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get GoogleDrive access token", response.InnerException);
            }

            // The token is built from the raw response body.
            return new GoogleDriveToken(response.Content);
        }

        /// <summary>
        /// Needs a GoogleDriveToken that holds a refresh token; the request goes to
        /// RefreshTokenUrl, not AccessTokenUrl.
        /// </summary>
        public static GoogleDriveToken ExchangeRefreshTokenForAccessToken(GoogleDriveConfiguration configuration, string ConsumerKey, string ConsumerSecret, ICloudStorageAccessToken oldtoken)
        {
            var token = oldtoken as GoogleDriveToken;
            if (token == null || string.IsNullOrEmpty(token.RefreshToken))
            {
                var argex = new ArgumentException("The authorization code cannot be empty");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorRefreshTokenNeed, argex);
            }

            var request = new GoogleDriveRequest(configuration.RefreshTokenUrl.ToString()) { Method = Method.POST };
            NameValueCollection query = new NameValueCollection();
            query.Add("client_id", ConsumerKey);
            query.Add("client_secret", ConsumerSecret);
            query.Add("refresh_token", token.RefreshToken);
            query.Add("grant_type", "refresh_token");
            request.AddRequestBodyString(HttpUtilityEx.ConstructQueryString(query));

            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
            {
                // A refused client id or secret is reported as such, so callers keep the token.
                if (response.Content != null && response.Content.Contains("invalid_client"))
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, response.InnerException);
                }
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get GoogleDrive access token", response.InnerException);
            }

            var refreshedToken = new GoogleDriveToken(response.Content);
            // copy refresh token, Google doesn't return new refresh token when refreshed
            refreshedToken.RefreshToken = token.RefreshToken;
            return refreshedToken;
        }

        /// <summary>
        /// Example: "callback?state=s&amp;code=abc" gives "abc". With no "?", IndexOf returns -1
        /// and the whole URL is parsed as a query. A missing or empty code throws.
        /// </summary>
        public static String RetriveGoogleDriveCode(string url)
        {
            // ParseQueryString is given only what follows the "?", so "code" is found in any place.
            string code = System.Web.HttpUtility.ParseQueryString(url.Substring(url.IndexOf('?') + 1)).Get("code");
            if (String.IsNullOrEmpty(code))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Failed to get OAuth Code");
            }
        
            return code;
        }
    }
}
