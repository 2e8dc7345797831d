using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote
{
    /// <summary>
    /// An Evernote access token. TokenKey is the authentication token as Evernote sends it
    /// (URL-encoded), TokenSecret carries the shard id, and the consumer key and secret travel
    /// with it. Empty values are allowed: such a token only fails when the storage is opened.
    /// </summary>
    public class EvernoteToken : OAuthToken
    {
        public EvernoteToken(string tokenKey, string tokenSecret, EvernoteBaseTokenInformation info)
            : base(tokenKey, tokenSecret)
        {
            BaseTokenInformation = info;
        }

        public EvernoteBaseTokenInformation BaseTokenInformation { get; private set; }
    }
}
