using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// A Dropbox user's token with the application's key and secret. An OAuth 2 token is the
    /// token key without a secret.
    /// </summary>
    public class DropBoxToken : OAuthToken, ICloudStorageAccessToken
    {
        public DropBoxToken()
            : this(null, null, null)
        {
        }

        public DropBoxToken(string accessToken)
            : this(accessToken, null, null)
        {
        }

        public DropBoxToken(string tokenKey, string tokenSecret, DropBoxBaseTokenInformation baseTokenInformation)
            : base(tokenKey, tokenSecret)
        {
            BaseTokenInformation = baseTokenInformation;
        }

        /// <summary>
        /// The OAuth 2 name of the token key
        /// </summary>
        public string AccessToken
        {
            get { return TokenKey; }
            set { TokenKey = value; }
        }

        public DropBoxBaseTokenInformation BaseTokenInformation { get; private set; }

        public string PlaneToken { get; set; }

        public string PlaneSecret { get; set; }
    }
}
