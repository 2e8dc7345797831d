using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote
{
    /// <summary>
    /// The OAuth 1 request token of a sign-in in progress; the user approves it, then it is
    /// exchanged with the verifier for an EvernoteToken.
    /// </summary>
    public class EvernoteRequestToken : ICloudStorageAccessToken
    {
        public EvernoteRequestToken(OAuthToken realToken)
        {
            RealToken = realToken;
        }

        public OAuthToken RealToken { get; private set; }
    }
}
