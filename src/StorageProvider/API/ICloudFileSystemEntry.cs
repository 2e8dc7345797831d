using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// A file or folder of a storage
    /// </summary>
    public interface ICloudFileSystemEntry
    {
        string Name { get; }

        string ID { get; }

        long Length { get; }

        DateTime Modified { get; }

        ICloudDirectoryEntry Parent { get; }

        /// <summary>
        /// A provider's own property as text, or null when the entry has none under that key
        /// </summary>
        string GetPropertyValue(string key);

        object GetPropertyValueInGenericType(string key);
    }
}
