/*
 * Bundles what the Dropbox provider needs for calls on one opened account; the constructor stores
 * its four arguments as given, and only the OAuth consumer context can be replaced afterwards.
 */
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox.Logic
{
    /// <summary>
    /// Holds the token, configuration and service of one opened Dropbox account
    /// </summary>
    internal class DropBoxStorageProviderSession : IStorageProviderSession
    {
        public DropBoxStorageProviderSession(DropBoxToken token, DropBoxConfiguration config, OAuthConsumerContext ctx, IStorageProviderService service)
        {
            SessionToken = token;
            ServiceConfiguration = config;
            Context = ctx;
            Service = service;
        }

        public OAuthConsumerContext Context { get; set; }

        public ICloudStorageAccessToken SessionToken { get; private set; }

        public IStorageProviderService Service { get; private set; }

        /// <summary>
        /// Held as the general configuration interface; the DropBoxConfiguration passed to the
        /// constructor is stored as is.
        /// </summary>
        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }
    }
}
