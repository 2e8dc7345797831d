/*
 * Describes an FTP storage by its address alone; each configuration gets its own default
 * CloudStorageLimits, and insecure SSL connections are never trusted.
 */
using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.FTP
{
    /// <summary>
    /// An FTP server, given by its ftp:// address
    /// </summary>
    public class FtpConfiguration : ICloudStorageConfiguration
    {
        public FtpConfiguration(Uri serviceLocator)
        {
            ServiceLocator = serviceLocator;
            Limits = new CloudStorageLimits();
        }

        public Uri ServiceLocator { get; private set; }

        public bool TrustUnsecureSSLConnections
        {
            get { return false; }
        }

        public CloudStorageLimits Limits { get; private set; }
    }
}
