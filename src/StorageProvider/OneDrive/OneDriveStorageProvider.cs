namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    /// <summary>
    /// Wires the OneDrive service into the generic provider, which does all the work.
    /// </summary>
    internal class OneDriveStorageProvider : GenericStorageProvider
    {
        public OneDriveStorageProvider()
            : base(new OneDriveStorageProviderService())
        {
        }
    }
}
