namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Marker for every kind of credential a storage provider accepts when it is opened
    /// </summary>
    public interface ICloudStorageAccessToken
    {
    }
}
