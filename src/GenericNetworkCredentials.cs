using System;
using System.Net;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// User name and password for the services that sign in with them
    /// </summary>
    public class GenericNetworkCredentials : ICloudStorageAccessToken, ICredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The server these credentials are for; CloudStorage.Open fills it from the
        /// configuration when it is not set.
        /// </summary>
        public Uri ServerUrl { get; set; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(UserName, Password);
        }
    }
}
