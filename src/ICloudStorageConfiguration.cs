using System;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Describes where a storage service is and what it allows
    /// </summary>
    public interface ICloudStorageConfiguration
    {
        Uri ServiceLocator { get; }

        bool TrustUnsecureSSLConnections { get; }

        CloudStorageLimits Limits { get; }
    }
}
