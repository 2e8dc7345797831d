/*
 * Holds what GoogleDriveStorageProviderService.CreateSession hands over: the token, the service
 * and the configuration, all fixed at construction, plus a settable OAuth consumer context.
 */
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    internal class GoogleDriveStorageProviderSession : IStorageProviderSession
    {
        public OAuthConsumerContext Context { get; set; }

        public GoogleDriveStorageProviderSession(GoogleDriveToken token, IStorageProviderService service,
                                                 GoogleDriveConfiguration config)
        {
            SessionToken = token;
            // CreateSession casts with as, so a configuration of another type arrives here as
            // null.
            ServiceConfiguration = config;
            Service = service;
        }

        public ICloudStorageAccessToken SessionToken { get; private set; }
        public IStorageProviderService Service { get; private set; }
        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }
    }
}
