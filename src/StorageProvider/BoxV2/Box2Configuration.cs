using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2
{
    /// <summary>
    /// The addresses of Box's OAuth 2 sign-in and of its Content API 2.0.
    /// </summary>
    public class Box2Configuration : ICloudStorageConfiguration
    {
        public Uri AuthorizationCodeUrl
        {
            get { return new Uri("https://account.box.com/api/oauth2/authorize"); }
        }

        public Uri AccessTokenUrl
        {
            get { return new Uri("https://api.box.com/oauth2/token"); }
        }

        public Uri RefreshTokenUrl
        {
            // Refreshing uses the same endpoint as the first token exchange.
            get { return new Uri("https://api.box.com/oauth2/token"); }
        }

        public Box2Configuration()
            : this(new Uri("https://api.box.com/2.0/"))
        {
        }

        /// <summary>
        /// Redirect target for the OAuth authorization step; it is a public field, so callers can
        /// replace it.
        /// </summary>
        public Uri AuthorizationCallBack = new Uri("http://oauth-callback.example");

        public Box2Configuration(Uri ServiceLocator)
        {
            this.ServiceLocator = ServiceLocator;
        }

        /// <summary>
        /// A new configuration on each call, since callers set their own callback on it.
        /// </summary>
        public static Box2Configuration GetStandardConfiguration()
        {
            return new Box2Configuration();
        }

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
                    MaxUploadFileSize = 250 * 1024 * 1024
                };
            }
        }

        public Uri ServiceLocator { get; private set; }

        /// <summary>
        /// The state sent with the authorization URL when the caller gives none
        /// </summary>
        public string State { get { return "authenticated"; } }
    }
}
