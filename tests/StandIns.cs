using System;
using System.IO;
using System.Net;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using ServiceStandIns;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// One stand-in host for every test class that talks to the played cloud services.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public StandInHost Host { get; private set; }

        public StandInFixture()
        {
            Host = StandInHost.Start();
        }

        public void Dispose()
        {
            Host.Dispose();
        }

        /// <summary>
        /// Plays the user's browser on an authorization URL: the stand-in approves at once, and
        /// the address it redirects to is returned.
        /// </summary>
        public static string Approve(string authorizationUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(authorizationUrl);
            request.AllowAutoRedirect = false;
            using (var response = request.GetResponse())
            {
                return response.Headers[HttpResponseHeader.Location];
            }
        }
    }

    public static class StorageHelper
    {
        /// <summary>
        /// The content of a file, read through the storage
        /// </summary>
        public static byte[] Download(CloudStorage storage, ICloudFileSystemEntry file)
        {
            var content = new MemoryStream();
            storage.DownloadFile(file, content);
            return content.ToArray();
        }

        /// <summary>
        /// A storage of the given cloud, opened with token
        /// </summary>
        public static CloudStorage Open(nSupportedCloudConfigurations cloud, ICloudStorageAccessToken token)
        {
            var storage = new CloudStorage();
            storage.Open(storage.GetCloudConfiguration(cloud), token);
            return storage;
        }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
