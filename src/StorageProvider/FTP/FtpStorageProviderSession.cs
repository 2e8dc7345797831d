/*
 * Bundles the access token, the FTP configuration and the service for one FTP session; the
 * constructor sets all three, and code outside the class cannot change them afterwards.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.FTP
{
    /// <summary>
    /// A signed-in FTP connection
    /// </summary>
    internal class FtpStorageProviderSession : IStorageProviderSession
    {
        public FtpStorageProviderSession(ICloudStorageAccessToken token, FtpConfiguration configuration, IStorageProviderService service)
        {
            SessionToken = token;
            ServiceConfiguration = configuration;
            Service = service;
        }

        public ICloudStorageAccessToken SessionToken { get; private set; }
        public IStorageProviderService Service { get; private set; }
        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }
    }
}
