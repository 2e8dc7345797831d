/*
 * Creates directory and file entries bound to a session's service and session, and links each one
 * into a parent directory when one is given; it also edits existing entries in place by emptying a
 * directory's children or setting a file's length.
 */
using System;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider
{
    /// <summary>
    /// Builds the entries of a session's service; an entry made with a parent becomes its child.
    /// </summary>
    public static class GenericStorageProviderFactory
    {
        public static ICloudDirectoryEntry CreateDirectoryEntry(IStorageProviderSession session, string name, ICloudDirectoryEntry parent = null)
        {
            // The modification time defaults to the current local time.
            return CreateDirectoryEntry(session, name, DateTime.Now, parent);
        }

        public static ICloudDirectoryEntry CreateDirectoryEntry(IStorageProviderSession session, string name, DateTime modified, ICloudDirectoryEntry parent)
        {
            // A directory entry always starts with length 0.
            var entry = new BaseDirectoryEntry(name, 0, modified, session.Service, session);
            AddToParent(entry, parent);
            return entry;
        }

        public static ICloudFileSystemEntry CreateFileSystemEntry(IStorageProviderSession session, string name, DateTime modified, long size, ICloudDirectoryEntry parent)
        {
            var entry = new BaseFileEntry(name, size, modified, session.Service, session);
            AddToParent(entry, parent);
            return entry;
        }

        public static void ClearAllChilds(ICloudDirectoryEntry dir)
        {
            (dir as BaseDirectoryEntry).ClearChilds();
        }

        /// <summary>
        /// The entry must be a BaseFileEntry, because the cast is what reaches the Length setter.
        /// </summary>
        public static void ModifyFileSystemEntryLength(ICloudFileSystemEntry fsentry, long newLength)
        {
            (fsentry as BaseFileEntry).Length = newLength;
        }

        private static void AddToParent(BaseFileEntry entry, ICloudDirectoryEntry parent)
        {
            // A null parent leaves the entry unattached; a non-null parent must be a
            // BaseDirectoryEntry.
            if (parent != null)
            {
                (parent as BaseDirectoryEntry).AddChild(entry);
            }
        }
    }
}
