namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// An opened connection to a storage service
    /// </summary>
    public interface IStorageProviderSession
    {
        ICloudStorageAccessToken SessionToken { get; }

        IStorageProviderService Service { get; }

        ICloudStorageConfiguration ServiceConfiguration { get; }
    }
}
