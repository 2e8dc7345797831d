using System;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote
{
    /// <summary>
    /// Where Evernote is and where its sign-in returns to. Each call of GetStandardConfiguration
    /// gives a new instance, because callers set the callback per sign-in.
    /// </summary>
    public class EvernoteConfiguration : ICloudStorageConfiguration
    {
        private readonly CloudStorageLimits _limits = new CloudStorageLimits
        {
            MaxDownloadFileSize = -1,
            // a free account's limit per note; the service may lower or raise it
            MaxUploadFileSize = 25 * 1024 * 1024
        };

        public EvernoteConfiguration()
        {
            ServiceLocator = new Uri(EvernoteStorageProviderService.EvernoteBaseUrl);
            AuthorizationCallBack = new Uri("http://oauth-callback.example");
        }

        public static EvernoteConfiguration GetStandardConfiguration()
        {
            return new EvernoteConfiguration();
        }

        /// <summary>
        /// Where Evernote sends the user after the sign-in, with oauth_token and oauth_verifier
        /// </summary>
        public Uri AuthorizationCallBack { get; set; }

        public Uri ServiceLocator { get; private set; }

        public bool TrustUnsecureSSLConnections
        {
            get { return false; }
        }

        /// <summary>
        /// One instance per configuration, so a limit written into it is kept.
        /// </summary>
        public CloudStorageLimits Limits
        {
            get { return _limits; }
        }
    }
}
