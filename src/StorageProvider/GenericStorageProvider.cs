/*
 * Lets a caller open and close a session on one storage service: Open asks the service for a
 * session and keeps it, and Close hands it back to the service and forgets it.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider
{
    /// <summary>
    /// A storage service together with the session opened on it
    /// </summary>
    public class GenericStorageProvider
    {
        public GenericStorageProvider(IStorageProviderService service)
        {
            Service = service;
        }

        public IStorageProviderService Service { get; private set; }

        public IStorageProviderSession Session { get; private set; }

        public ICloudStorageAccessToken Open(ICloudStorageConfiguration configuration, ICloudStorageAccessToken token)
        {
            Session = Service.CreateSession(token, configuration);
            // Returns the session's own token, not the one passed in, so the caller gets whatever
            // token the service put into the session.
            return Session.SessionToken;
        }

        public void Close()
        {
            Service.CloseSession(Session);
            Session = null;
        }
    }
}
