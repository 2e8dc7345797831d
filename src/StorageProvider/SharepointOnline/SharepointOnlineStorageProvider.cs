/*
 * Binds the generic provider to a SharepointOnlineStorageProviderService by default, or to any
 * supplied IStorageProviderService, which then handles every operation.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    internal class SharepointOnlineStorageProvider : GenericStorageProvider
    {
        #region Constructor
        public SharepointOnlineStorageProvider() : base(new SharepointOnlineStorageProviderService()) { }
        public SharepointOnlineStorageProvider(IStorageProviderService svc) : base(svc) { }    
        #endregion
        
    }
}
