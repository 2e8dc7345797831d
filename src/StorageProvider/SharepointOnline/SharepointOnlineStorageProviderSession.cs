using System.Linq;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.Common.IO;
using AppLimit.CloudComputing.SharpBox.Common.Net.Auth;


namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    /// <summary>
    /// Holds what every provider call needs: the login token, the configuration, the owning service
    /// and the SPService instance.
    /// </summary>
    internal class SharepointOnlineStorageProviderSession : IStorageProviderSession
    {
        #region Constructors
        /// <summary>
        /// default Constructor for the cookie login
        /// </summary>
        public SharepointOnlineStorageProviderSession(ICloudStorageAccessToken token, SharepointOnlineConfiguration config,IStorageProviderService service, Common.SPService spsrv)
        {
            // All four references are set only here. Their setters are private, so the session
            // never changes after construction.
            SessionToken = token;
            ServiceConfiguration = config;
            Service = service;
            SPSrv = spsrv;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The token from the login
        /// </summary>
        public ICloudStorageAccessToken SessionToken 
        {
            get;
            private set;
        }

        /// <summary>
        /// Reference back to the service object
        /// </summary>
        public IStorageProviderService Service 
        {
            get;
            private set;
        }

        /// <summary>
        /// Reference back to the service configuration
        /// </summary>
        public ICloudStorageConfiguration ServiceConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// The SPService client for this session. CreateSession uses it to check the URL before
        /// making any other request.
        /// </summary>
        public Common.SPService SPSrv
        {
            get;
            private set;
        }
        #endregion
    }
}
