/*
 * Holds the settings a SharePoint Online session is built from: the server address, whether the
 * site is a OneDrive for Business personal site, transfer limits, and flags for SSL trust and
 * buffered uploads. Both static factories only choose the address and site flag passed to the
 * constructor. The address is stored once and exposed both internally and as ServiceLocator.
 */
using System;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    public class SharepointOnlineConfiguration : ICloudStorageConfiguration
    {
        #region Constructor
        public SharepointOnlineConfiguration(Uri uriSharepointOnlineServer, bool isOneDriveForBusinessSite = false) {
            webServer = uriSharepointOnlineServer;
            UploadDataStreambuffered = false;
            IsOneDriveForBusinessSite = isOneDriveForBusinessSite;
        }
        #endregion
        #region Properties
        internal System.Uri webServer { get; set; }
        public bool IsOneDriveForBusinessSite { get; internal set; }
        private Boolean _TrustUnsecureSSLConnections = false;
        /// <summary>
        /// Upload limit is 10 * 1048576 = 10485760 bytes (10 MiB).
        /// </summary>
        private CloudStorageLimits _Limits = new CloudStorageLimits() { MaxDownloadFileSize = -1, MaxUploadFileSize = 10 * 1048576 };
        public Boolean TrustUnsecureSSLConnections
        {
            get
            {
                return _TrustUnsecureSSLConnections;
            }
            set
            {
                _TrustUnsecureSSLConnections = value;
            }
        }
        public Boolean UploadDataStreambuffered { get; set; }
        #endregion
        #region Methods
        public static SharepointOnlineConfiguration GetStandardConfiguration(Uri uriSharepointOnlineServer) {
            return new SharepointOnlineConfiguration(uriSharepointOnlineServer, false);
        }
        public static SharepointOnlineConfiguration GetOneDriveForBusinessConfiguration(Uri baseUrl, String username) {
            return new SharepointOnlineConfiguration(new Uri("https://"+baseUrl.DnsSafeHost.Split('.')[0]+"-my.sharepoint.com/personal/"+username.Replace('.', '_').Replace('@','_')+"/"), true);
        }
        #endregion

        #region ICloudStorageConfiguration Members
        /// <summary>
        /// get or set the limits for the cloud service
        /// </summary>
        public CloudStorageLimits Limits
        {
            get
            {
                return _Limits;
            }
            set
            {
                _Limits = value;
            }
        }

        public Uri ServiceLocator
        {
            get { return webServer; }
            set { webServer = value; }
        }
        #endregion
    }
}
