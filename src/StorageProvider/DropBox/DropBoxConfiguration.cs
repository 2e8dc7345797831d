using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// Where Dropbox is and how its OAuth 2 sign-in is reached. Each call of
    /// GetStandardConfiguration gives a new instance, so a caller can set its own callback.
    /// </summary>
    public class DropBoxConfiguration : ICloudStorageConfiguration
    {
        /// <summary>
        /// Redirect target of the authorization step
        /// </summary>
        public Uri AuthorizationCallBack = new Uri("http://oauth-callback.example");

        public DropBoxConfiguration()
        {
            ServiceLocator = new Uri("https://api.dropbox.com/1/");
        }

        public static DropBoxConfiguration GetStandardConfiguration()
        {
            return new DropBoxConfiguration();
        }

        public Uri AuthorizationCodeUrl
        {
            get { return new Uri("https://www.dropbox.com/1/oauth2/authorize"); }
        }

        public Uri AccessTokenUrl
        {
            get { return new Uri("https://api.dropbox.com/1/oauth2/token"); }
        }

        public Uri ServiceLocator { get; private set; }

        public bool TrustUnsecureSSLConnections
        {
            get { return false; }
        }

        public CloudStorageLimits Limits
        {
            get
            {
                return new CloudStorageLimits()
                {
                    MaxDownloadFileSize = -1,
                    MaxUploadFileSize = 150 * 1024 * 1024
                };
            }
        }

        /// <summary>
        /// The state sent with the authorization URL and expected back on the callback
        /// </summary>
        public string State { get { return "authenticated"; } }
    }
}
