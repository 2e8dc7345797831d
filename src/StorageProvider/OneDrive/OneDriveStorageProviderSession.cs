/*
 * Holds what one provider session needs: the access token, the service that created it and its
 * configuration, all fixed at construction, plus a settable oAuth consumer context.
 */
using AppLimit.CloudComputing.SharpBox;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.StorageProvider;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    internal class OneDriveStorageProviderSession : IStorageProviderSession
    {
        #region ### Constrctor ###
        /// <summary>
        /// Token, service and configuration are stored as given, and none of them is checked for
        /// null here.
        /// </summary>
        public OneDriveStorageProviderSession(OneDriveToken token, IStorageProviderService service, OneDriveConfiguration config)
        {
            this.SessionToken = token;
            this.ServiceConfiguration = config;
            this.Service = service;
        }
        #endregion

        #region ### Session Token ###

        /// <summary>
        /// Setter for the context property
        /// </summary>
        public OAuthConsumerContext Context { get; set; }

        public ICloudStorageAccessToken SessionToken { get; private set; }

        public IStorageProviderService Service { get; private set; }

        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }
        #endregion
    }
}
