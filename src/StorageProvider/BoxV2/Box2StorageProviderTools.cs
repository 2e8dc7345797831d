/*
 * Runs the three-legged OAuth 2.0 flow. GetBox2AuthorizationUrl builds the link the user opens. A
 * RetriveBox2AuthCode method reads the code from the redirect. ExchangeAuthCodeForAccessToken
 * turns that code into a Box2Token, and ExchangeRefreshTokenForAccessToken later turns the token's
 * refresh token into a new token. The configuration's State ties the steps together: it goes out
 * in the URL and must come back in the callback.
 */
using System.Collections.Specialized;
using System.Web;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using HttpServer;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2
{
    public static class Box2StorageProviderTools
    {
        #region Procedures for 3 legs authentication

        /// <summary>
        /// The state defaults to configuration.State. The callback readers accept only
        /// configuration.State, so a non-empty identify that differs from it makes the later check
        /// fail.
        /// </summary>
        public static string GetBox2AuthorizationUrl(Box2Configuration configuration, string ConsumerKey, string identify = "")
        {
            NameValueCollection nvc = new NameValueCollection
                                          {
                                              {"response_type", "code"},
                                              {"client_id", ConsumerKey},
                                              {"redirect_uri", configuration.AuthorizationCallBack.ToString()}
                                          };
            if (string.IsNullOrEmpty(identify))
            {
                identify = configuration.State;
            }
            nvc.Add("state", identify);

            string url = configuration.AuthorizationCodeUrl + "?" + HttpUtilityEx.ConstructQueryString(nvc);
            LogManager.Log(url, LogVerbosity.Verbose);
            return url;
        }

        /// <summary>
        /// An error parameter is checked first and reported before state is looked at. State is
        /// compared with configuration.State ignoring case, so a missing (null) state fails unless
        /// State is null as well. The code value is returned as read and is null when the query has
        /// no code.
        /// </summary>
        public static Box2AuthCode RetriveBox2AuthCode(Box2Configuration configuration, string queryString)
        {
            LogManager.Log("***Enter***", LogVerbosity.Verbose);
            LogManager.Log(queryString, LogVerbosity.Verbose);

            // The query may come as the request target ("/?state=..."), so only what follows "?" is read.
            queryString = queryString.Substring(queryString.IndexOf('?') + 1);
            // For "/cb?state=abc&code=xyz", the substring step leaves "state=abc&code=xyz". With
            // no '?', IndexOf gives -1, so the whole text is parsed.
            string state = HttpUtility.ParseQueryString(queryString).Get("state");
            if (HttpUtility.ParseQueryString(queryString).Get("error") != null)
            {
                LogManager.Log("***Exit***", LogVerbosity.Verbose);
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, HttpUtility.ParseQueryString(queryString).Get("error"));
            }
            if (string.Compare(state, configuration.State, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                LogManager.Log("***Exit***", LogVerbosity.Verbose);
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "State of the callback does not match");
            }

            LogManager.Log("***Exit***", LogVerbosity.Verbose);
            return new Box2AuthCode { Code = HttpUtility.ParseQueryString(queryString).Get("code") };
        }

        /// <summary>
        /// Applies the same state rule as RetriveBox2AuthCode but reads the values from the
        /// request's QueryString, and checks no error parameter.
        /// </summary>
        public static Box2AuthCode RetriveBox2AuthCode2(Box2Configuration configuration, IRequest request)
        {
            LogManager.Log("***Enter***", LogVerbosity.Verbose);
            if (string.Compare(request.QueryString["state"], configuration.State, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                LogManager.Log("***Exit***", LogVerbosity.Verbose);
                return new Box2AuthCode { Code = request.QueryString["code"] };
            }
            LogManager.Log("***Exit***", LogVerbosity.Verbose);
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken, "State of the callback does not match");
        }

        /// <summary>
        /// Posts the code with the consumer key and secret as form parameters to AccessTokenUrl.
        /// The Box2Response built around the reply is not kept. The token is parsed from the raw
        /// content, and its constructor throws ErrorAuthTokenMissing when no access_token comes
        /// back.
        /// </summary>
        public static Box2Token ExchangeAuthCodeForAccessToken(Box2Configuration configuration, Box2AuthCode code, string ConsumerKey, string ConsumerSecret)
        {
            LogManager.Log("***Enter***", LogVerbosity.Verbose);

            oAuth2Request request = new oAuth2Request(configuration.AccessTokenUrl.ToString()) { Method = Method.POST };
            request.AddParameter("grant_type", "authorization_code");
            request.AddParameter("code", code.Code);
            request.AddParameter("client_id", ConsumerKey);
            request.AddParameter("client_secret", ConsumerSecret);

            oAuth2Response response = oAuth2Client.Execute(request);
            new Box2Response(response);

            Box2Token token = new Box2Token(response.Content);
            LogManager.Log("***Exit***", LogVerbosity.Verbose);
            return token;
        }

        /// <summary>
        /// Does the same exchange with grant_type refresh_token against RefreshTokenUrl. The passed
        /// token is left unchanged, so callers must keep the returned token instead.
        /// </summary>
        public static Box2Token ExchangeRefreshTokenForAccessToken(Box2Configuration configuration, Box2Token token, string ConsumerKey, string ConsumerSecret)
        {
            LogManager.Log("***Enter***", LogVerbosity.Verbose);

            oAuth2Request request = new oAuth2Request(configuration.RefreshTokenUrl.ToString()) { Method = Method.POST };
            request.AddParameter("grant_type", "refresh_token");
            request.AddParameter("refresh_token", token.RefreshToken);
            request.AddParameter("client_id", ConsumerKey);
            request.AddParameter("client_secret", ConsumerSecret);

            oAuth2Response response = oAuth2Client.Execute(request);
            new Box2Response(response);

            Box2Token refreshedToken = new Box2Token(response.Content);
            LogManager.Log("***Exit***", LogVerbosity.Verbose);
            return refreshedToken;
        }
        #endregion
    }

    /// <summary>
    /// Only the access token decides validity, and RefreshToken may be null or empty. The two
    /// checking constructors throw rather than produce a token without an access token. The
    /// parameterless one leaves both values null.
    /// </summary>
    public class Box2Token : ICloudStorageAccessToken
    {
        public Box2Token()
        {
        }

        public Box2Token(string jsonString)
        {
            var helper = new AppLimit.CloudComputing.SharpBox.Common.Net.Json.JsonHelper();
            // If the text does not parse as JSON, or lacks access_token, AccessToken stays null
            // and the check below throws.
            if (helper.ParseJsonMessage(jsonString))
            {
                this.AccessToken = helper.GetProperty("access_token");
                this.RefreshToken = helper.GetProperty("refresh_token");
            }

            if (!IsValidToken())
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank", null);
            }
        }

        public Box2Token(string accessToken, string refreshToken)
        {
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;

            if (!IsValidToken())
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank", null);
            }
        }

        public bool IsValidToken()
        {
            return !string.IsNullOrEmpty(this.AccessToken);
        }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
