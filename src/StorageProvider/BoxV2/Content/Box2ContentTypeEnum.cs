namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content
{
    /// <summary>
    /// Box's item types; the names are the "type" values Box sends.
    /// </summary>
    public enum Box2ContentTypeEnum
    {
        folder,
        file
    }
}
