/*
 * Binds the generic storage provider to Google Drive by handing it a new
 * GoogleDriveStorageProviderService.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    internal class GoogleDriveStorageProvider : GenericStorageProvider
    {
        public GoogleDriveStorageProvider()
            : base(new GoogleDriveStorageProviderService())
        {
        }
    }
}
