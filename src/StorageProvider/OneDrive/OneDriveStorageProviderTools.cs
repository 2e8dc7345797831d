/*
 * Builds the OAuth 2 browser URLs for sign-in and sign-out, and turns an authorization code or a
 * refresh token into a OneDriveToken by calling the configured token endpoint. The URL builders
 * only join a configured base address with a query string. The exchange methods send a request
 * through oAuth2Client and hand the raw response body to the OneDriveToken JSON constructor, which
 * throws if no access token came back. The redirect URI given to the code exchange must equal the
 * one sent in the authorization URL, as OAuth 2 requires.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    using AppLimit.CloudComputing.SharpBox;
    using AppLimit.CloudComputing.SharpBox.Common.Net;
    using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth;
    using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
    using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
    using AppLimit.CloudComputing.SharpBox.Exceptions;
    using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
    using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
    using System;
    using System.Collections.Specialized;
    public static class OneDriveStorageProviderTools
    {
        /// <summary>
        /// The redirect_uri is the configured callback, the same one the authorization URL uses
        /// when no redirectUrl is given.
        /// </summary>
        public static string GetLogoutUrl(OneDriveConfiguration configuration, string ClientID)
        {
            NameValueCollection query = new NameValueCollection();

            query.Add("client_id", ClientID);
            query.Add("redirect_uri", configuration.AuthorizationCallBack.ToString());

            return configuration.LogoutUrl + "?" + HttpUtilityEx.ConstructQueryString(query);
        }

        /// <summary>
        /// Returns a fixed desktop redirect URI that can be passed as redirectUrl to
        /// GetOneDriveAuthorizationUrl by clients that have no callback of their own.
        /// </summary>
        public static string GetDesktopRedirectUrl()
        {
            return "https://login.live.com/oauth20_desktop.srf";
        }

        /// <summary>
        /// Build an url to oAuth2 autorize token endpoint
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="ClientID"></param>
        /// <param name="identify"></param>
        /// <param name="redirectUrl">own defination redirect url for oAuth2, default is "configuration.AuthorizationCallBack.ToString()", on iOS, set redirectUrl="https://login.live.com/oauth20_desktop.srf"</param>
        /// <returns></returns>
        public static string GetOneDriveAuthorizationUrl(OneDriveConfiguration configuration, string ClientID, string identify = "", string redirectUrl = "")
        {
            NameValueCollection query = new NameValueCollection();

            // An empty identify falls back to a fixed value, so the state parameter is always sent
            // and the caller can compare it with the state returned to the redirect URI.
            if (string.IsNullOrEmpty(identify))
            {
                identify = "authenticated";
            }

            query.Add("state", identify);
            query.Add("response_type", "code");
            query.Add("client_id", ClientID);
            if (string.IsNullOrEmpty(redirectUrl))
            {
                redirectUrl = configuration.AuthorizationCallBack.ToString();
            }
            query.Add("redirect_uri", redirectUrl);
            // All scopes are sent as one space-separated value.
            query.Add("scope", "wl.offline_access wl.skydrive wl.skydrive_update");

            return configuration.AuthorizationCodeUrl + "?" + HttpUtilityEx.ConstructQueryString(query);
        }

        public static ICloudStorageAccessToken ExchangeAuthCodeForAccessToken(OneDriveConfiguration configuration, string ConsumerKey, string ConsumerSecret, string AuthorizationCode, string redirectUri)
        {
            LogManager.Log("***Enter***", LogLevel.Debug);
            // Authorization-code grant: a POST to the token URL carrying the code, the client
            // credentials and the redirect URI.
            oAuth2Request request = new oAuth2Request(configuration.AccessTokenUrl.ToString())
            {
                Method = Method.POST
            };
            request.AddParameter("grant_type", "authorization_code");
            request.AddParameter("code", AuthorizationCode);
            request.AddParameter("client_id", ConsumerKey);
            request.AddParameter("client_secret", ConsumerSecret);
            request.AddParameter("redirect_uri", redirectUri);
            // The response body goes straight to the JSON constructor; a body without access_token
            // makes that constructor throw ErrorAuthTokenMissing.
            oAuth2Response response = oAuth2Client.Execute(request);
            OneDriveToken accessToken = new OneDriveToken(response.Content);
            LogManager.Log("***Exit***", LogLevel.Debug);
            return accessToken;
        }

        public static OneDriveToken ExchangeRefreshTokenForAccessToken(OneDriveConfiguration configuration, string ConsumerKey, string ConsumerSecret, ICloudStorageAccessToken oldtoken)
        {
            OneDriveToken refreshableToken = oldtoken as OneDriveToken;
            // A null token, a token of another type or an empty refresh token all end here before
            // any request is sent.
            if ((refreshableToken == null)
                || string.IsNullOrEmpty(refreshableToken.RefreshToken))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorRefreshTokenNeed, new ArgumentException("The authorization code cannot be empty"));
            }

            OneDriveRequest request = new OneDriveRequest(configuration.AccessTokenUrl.ToString())
            {
                Method = Method.GET
            };

            // The four values are added as URL segments of a GET request rather than as POST
            // parameters.
            request.AddUrlSegment("client_id", ConsumerKey);
            request.AddUrlSegment("client_secret", ConsumerSecret);
            request.AddUrlSegment("refresh_token", refreshableToken.RefreshToken);
            request.AddUrlSegment("grant_type", "refresh_token");

            oAuth2Response response = oAuth2Client.Execute(request);

            // A failure reported through InnerException is wrapped as ErrorCouldNotObtainToken.
            if (response.InnerException != null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "Failed to get GoogleDrive access token", response.InnerException);
            }

            // The old refresh token is copied onto the new token after the constructor runs,
            // replacing any refresh_token in the reply, so later refreshes keep using the original
            // one.
            return new OneDriveToken(response.Content)
            {
                RefreshToken = refreshableToken.RefreshToken
            };

        }
    }
}
