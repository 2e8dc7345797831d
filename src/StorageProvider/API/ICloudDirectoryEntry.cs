using System.Collections.Generic;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// A folder; its children are loaded from the service when they are first asked for.
    /// </summary>
    public interface ICloudDirectoryEntry : ICloudFileSystemEntry, IEnumerable<ICloudFileSystemEntry>
    {
        int Count { get; }

        ICloudFileSystemEntry GetChild(int index);

        /// <summary>
        /// The child with that name; a missing child gives null, or throws when throwIfMissing is set
        /// </summary>
        ICloudFileSystemEntry GetChild(string name, bool throwIfMissing);
    }
}
