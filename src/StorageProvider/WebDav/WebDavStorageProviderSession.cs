/*
 * Holds one signed-in WebDAV account as the provider's session object. Only the constructor sets
 * the credentials, configuration and service, and the three properties hand them back through the
 * broader interface types.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.WebDav
{
    /// <summary>
    /// A signed-in WebDAV account: the credentials and the server's configuration
    /// </summary>
    internal class WebDavStorageProviderSession : IStorageProviderSession
    {
        public WebDavStorageProviderSession(GenericNetworkCredentials token, WebDavConfiguration configuration, IStorageProviderService service)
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
