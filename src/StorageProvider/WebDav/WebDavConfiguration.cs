using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.WebDav
{
    /// <summary>
    /// A WebDAV server, given by the address of the folder that is the storage's root
    /// </summary>
    public class WebDavConfiguration : ICloudStorageConfiguration
    {
        public WebDavConfiguration(Uri serviceLocator)
        {
            ServiceLocator = serviceLocator;
            Limits = new CloudStorageLimits();
        }

        public static WebDavConfiguration GetStandardConfiguration(Uri serviceLocator)
        {
            return new WebDavConfiguration(serviceLocator);
        }

        public Uri ServiceLocator { get; private set; }

        public bool TrustUnsecureSSLConnections
        {
            get { return false; }
        }

        public CloudStorageLimits Limits { get; private set; }
    }
}
