using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    /// <summary>
    /// A request to Live: sign-in or the Live Connect REST API. It sends as oAuth2Request does.
    /// </summary>
    internal class OneDriveRequest : oAuth2Request
    {
        public OneDriveRequest(string url)
            : base(url)
        {
        }

        public OneDriveRequest(string url, string accessToken)
            : base(url, accessToken)
        {
        }
    }
}
