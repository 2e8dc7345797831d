namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token
{
    /// <summary>
    /// An OAuth token and its secret; an OAuth 2 token has no secret
    /// </summary>
    public class OAuthToken
    {
        public OAuthToken(string tokenKey, string tokenSecret)
        {
            TokenKey = tokenKey;
            TokenSecret = tokenSecret;
        }

        public string TokenKey { get; protected set; }

        public string TokenSecret { get; protected set; }
    }
}
