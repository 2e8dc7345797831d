/*
 * Declares the operations a storage back end carries out. Each resource call takes the
 * IStorageProviderSession that CreateSession returned, so a session must exist before any resource
 * call and is handed to CloseSession when work ends. Entries are passed as ICloudFileSystemEntry
 * objects together with their parent folders.
 */
using System.Collections.Generic;
using System.IO;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// What a storage service does; GenericStorageProviderService is its base.
    /// </summary>
    public interface IStorageProviderService
    {
        bool VerifyAccessTokenType(ICloudStorageAccessToken token);

        IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration);

        void CloseSession(IStorageProviderSession session);

        /// <summary>
        /// StoreToken writes a token into the tokendata dictionary, and LoadToken builds a token
        /// from such a dictionary.
        /// </summary>
        void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata, ICloudStorageAccessToken token);

        ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata);

        ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent);

        /// <summary>
        /// refreshChildren is optional and is false when omitted; the result is a list because
        /// several entries may be returned.
        /// </summary>
        List<ICloudFileSystemEntry> RequestResourceWithSameName(IStorageProviderSession session, string name, ICloudDirectoryEntry parent, bool refreshChildren = false);

        /// <summary>
        /// BaseDirectoryEntry calls this with its own session the first time its children are read,
        /// and expects the service to fill the folder's children.
        /// </summary>
        void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource);

        ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent);

        void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry);

        void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName);

        void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent);

        ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent);

        /// <summary>
        /// Unlike the overload above, this one gives the copy a new name.
        /// </summary>
        ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName);

        Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry);

        void CommitStreamOperation(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection direction, Stream notDisposedStream);

        /// <summary>
        /// progressCallback and progressContext are handed on for FileOperationProgressChanged
        /// reports.
        /// </summary>
        void UploadResourceContent(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext);

        string GetResourceUrl(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string additionalPath);

        string GetShareLink(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry);

        List<string> GetSupportedMetadataList(IStorageProviderSession session);

        List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry);

        /// <summary>
        /// Overloads without an entry take only the session, while those with an entry act on that
        /// entry.
        /// </summary>
        Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys);

        Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, List<string> keys);

        Dictionary<string, object> SetMetaData(IStorageProviderSession session, Dictionary<string, string> metadata);

        Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Dictionary<string, string> metadata);

        List<string> GetMetaDataSupportedValues(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string key);

        string GetMetaDataType(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string key);
    }
}
