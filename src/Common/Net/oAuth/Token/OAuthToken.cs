namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token
{
    /// <summary>
    /// An OAuth 1 token: its key and its secret
    /// </summary>
    public class OAuthToken : ICloudStorageAccessToken
    {
        public OAuthToken(string tokenKey, string tokenSecret)
        {
            TokenKey = tokenKey;
            TokenSecret = tokenSecret;
        }

        public string TokenKey { get; set; }

        public string TokenSecret { get; set; }
    }
}
