using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// The OAuth 1 request token of a sign-in that the user has not finished yet
    /// </summary>
    public class DropBoxRequestToken : ICloudStorageAccessToken
    {
        public DropBoxRequestToken(OAuthToken realToken)
        {
            RealToken = realToken;
        }

        public OAuthToken RealToken { get; private set; }
    }
}
