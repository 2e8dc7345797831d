namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Base interface for the history service of a storage provider
    /// </summary>
    public interface ICloudStorageHistory
    {
        /// <summary>
        /// Position marker from the provider's change history. It is read-only to consumers.
        /// </summary>
        string Cursor { get;  }
    }
}
