/*
 * Holds what the storage service needs for one Evernote sign-in: the access token, the
 * configuration, the OAuth consumer context and the service, all handed in by the constructor.
 */
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic
{
    /// <summary>
    /// The token, configuration and service of one signed-in Evernote account
    /// </summary>
    internal class EvernoteStorageProviderSession : IStorageProviderSession
    {
        public EvernoteStorageProviderSession(EvernoteToken token, EvernoteConfiguration config, OAuthConsumerContext context, IStorageProviderService service)
        {
            SessionToken = token;
            ServiceConfiguration = config;
            Context = context;
            Service = service;
        }

        /// <summary>
        /// Unlike the other members, the consumer context has a public setter, so it can be
        /// replaced after the session is built.
        /// </summary>
        public OAuthConsumerContext Context { get; set; }

        public ICloudStorageAccessToken SessionToken { get; private set; }
        public IStorageProviderService Service { get; private set; }
        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }
    }
}
