using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    /// <summary>
    /// The Live sign-in addresses and the settings of a OneDrive storage. Each call of
    /// GetStandardConfiguration returns a new instance, so a caller may change its callback.
    /// </summary>
    public class OneDriveConfiguration : ICloudStorageConfiguration
    {
        public Uri AuthorizationCodeUrl
        {
            get { return new Uri("https://login.live.com/oauth20_authorize.srf"); }
        }

        public Uri AccessTokenUrl
        {
            get { return new Uri("https://login.live.com/oauth20_token.srf"); }
        }

        public Uri LogoutUrl
        {
            get { return new Uri("https://login.live.com/oauth20_logout.srf"); }
        }

        public OneDriveConfiguration()
            : this(new Uri(OneDriveStorageProviderService.OneDriveBaseUrl))
        {
        }

        /// <summary>
        /// Redirect target for the OAuth authorization step; it is a public field, so callers can
        /// replace it. The default is the desktop page of Live.
        /// </summary>
        public Uri AuthorizationCallBack = new Uri(OneDriveStorageProviderTools.GetDesktopRedirectUrl());

        public OneDriveConfiguration(Uri ServiceLocator)
        {
            this.ServiceLocator = ServiceLocator;
        }

        public static OneDriveConfiguration GetStandardConfiguration()
        {
            return new OneDriveConfiguration();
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
                    MaxUploadFileSize = 100 * 1024 * 1024
                };
            }
        }

        public Uri ServiceLocator { get; private set; }

        /// <summary>
        /// The state GetOneDriveAuthorizationUrl sends when the caller gives none; the callbacks
        /// compare the returned state with it.
        /// </summary>
        public string State { get { return "authenticated"; } }
    }
}
