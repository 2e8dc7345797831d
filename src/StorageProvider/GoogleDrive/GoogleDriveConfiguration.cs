/*
 * Supplies fixed Google Drive settings: the OAuth2 authorization and token endpoints, a callback
 * address, transfer limits and the service base address. Each Uri property builds a new Uri on
 * every read, and the parameterless constructor takes its service address from
 * GoogleDriveStorageProviderService.GoogleDriveBaseUrl.
 */
using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    public class GoogleDriveConfiguration : ICloudStorageConfiguration
    {
        public Uri AuthorizationCodeUrl
        {
          get { return new Uri("https://accounts.google.com/o/oauth2/auth"); }
        }

        public Uri AccessTokenUrl
        {
          get { return new Uri("https://accounts.google.com/o/oauth2/token"); }
        }

        /// <summary>
        /// Returns the same address as AccessTokenUrl, so token exchange and refresh go to one
        /// endpoint.
        /// </summary>
        public Uri RefreshTokenUrl
        {
          get { return new Uri("https://accounts.google.com/o/oauth2/token"); }
        }

        public GoogleDriveConfiguration()
          : this(new Uri(GoogleDriveStorageProviderService.GoogleDriveBaseUrl))
        {
        }

        /// <summary>
        /// A public field rather than a property, so callers can overwrite it directly.
        /// </summary>
        public Uri AuthorizationCallBack = new Uri("http://oauth-callback.example");

        public GoogleDriveConfiguration(Uri ServiceLocator)
        {
            this.ServiceLocator = ServiceLocator;
        }

        public static GoogleDriveConfiguration GetStandardConfiguration()
        {
            return new GoogleDriveConfiguration();
        }

        /// <summary>
        /// TrustUnsecureSSLConnections
        /// </summary>
        public bool TrustUnsecureSSLConnections
        {
            // https work without problems
            get { return false; }
        }

        /// <summary>
        /// A new limits object is built on each read; uploads are capped at 200 * 1024 * 1024 =
        /// 209,715,200 bytes.
        /// </summary>
        public CloudStorageLimits Limits
        {
            get
            {
                return new CloudStorageLimits()
                {
                    MaxDownloadFileSize = -1,
                    MaxUploadFileSize = 200 * 1024 * 1024
                };
            }
        }

        /// <summary>
        /// ServiceLocator
        /// </summary>
        public Uri ServiceLocator { get; private set; }
       
        /// <summary>
        /// State
        /// </summary>
        public string State { get { return "authenticated"; } }
    }
}
