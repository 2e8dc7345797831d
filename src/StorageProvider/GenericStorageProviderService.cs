/*
 * Default implementation of the storage service contract that concrete providers derive from.
 * Session creation, token checks, refresh, create, delete, rename, move and download are abstract.
 * The optional members do nothing (closing a session, storing a token, committing a stream),
 * return empty metadata lists, or throw ErrorOperationNotSupported. Uploading is built in:
 * UploadResourceContent passes the whole stream to UploadFile, which copies it through
 * CreateUploadStream and then calls CommitStreamOperation, so a provider that overrides those two
 * gets uploads that work.
 */
using System.Collections.Generic;
using System.IO;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider
{
    /// <summary>
    /// Base of every storage service. A service overrides what its storage can do; the rest
    /// throws ErrorOperationNotSupported.
    /// </summary>
    public abstract class GenericStorageProviderService : IStorageProviderService
    {
        public abstract bool VerifyAccessTokenType(ICloudStorageAccessToken token);

        public abstract IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration);

        /// <summary>
        /// Closing does nothing by default; a provider overrides it only if ending a session must
        /// release something.
        /// </summary>
        public virtual void CloseSession(IStorageProviderSession session)
        {
        }

        /// <summary>
        /// Adds what the service needs to rebuild the token; CloudStorage has already written
        /// "TokenCredType".
        /// </summary>
        public virtual void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata, ICloudStorageAccessToken token)
        {
        }

        /// <summary>
        /// Without an override, a token cannot be rebuilt from stored data, and loading throws.
        /// </summary>
        public virtual ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        /// <summary>
        /// Looking up an entry without a parent passes null on to the three-parameter form.
        /// </summary>
        public virtual ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name)
        {
            return RequestResource(session, name, null);
        }

        /// <summary>
        /// The three- and four-parameter forms call each other, so a service overrides either one.
        /// </summary>
        public virtual ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            return RequestResource(session, name, parent, false);
        }

        /// <summary>
        /// refreshChildren is dropped here, so a service that overrides only the three-parameter
        /// form never receives it.
        /// </summary>
        public virtual ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            return RequestResource(session, name, parent);
        }

        public virtual List<ICloudFileSystemEntry> RequestResourceWithSameName(IStorageProviderSession session, string name, ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public abstract void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource);

        public abstract ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent);

        public abstract void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry);

        public abstract void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName);

        public abstract void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent);

        /// <summary>
        /// Both copy forms throw unless overridden, and neither calls the other, so a service that
        /// copies must override the form its callers use.
        /// </summary>
        public virtual ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public abstract Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry);

        /// <summary>
        /// UploadFile depends on this, so a service that uploads through the built-in path must
        /// override it.
        /// </summary>
        public virtual Stream CreateUploadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, long uploadSize)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        /// <summary>
        /// There is nothing to finish by default; UploadFile calls this only after the upload
        /// stream has been disposed, and it passes no stream.
        /// </summary>
        public virtual void CommitStreamOperation(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection direction, Stream notDisposedStream)
        {
        }

        /// <summary>
        /// The upload size is the stream's Length, so the stream must support Length; a
        /// non-seekable stream throws NotSupportedException here.
        /// </summary>
        public virtual void UploadResourceContent(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext)
        {
            UploadFile(progressCallback, session, fileSystemEntry, targetDataStream, targetDataStream.Length);
        }

        /// <summary>
        /// Writes the data through the service's upload stream, then commits it.
        /// </summary>
        public virtual void UploadFile(FileOperationProgressChanged progressCallback, IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, long uploadSize)
        {
            // The using block disposes the upload stream before the commit, so the service is told
            // to finish only after its stream is closed.
            using (var uploadStream = CreateUploadStream(session, fileSystemEntry, uploadSize))
            {
                // CopyTo reads from the source's current position to its end, so a stream that has
                // already been read partway uploads only the rest.
                targetDataStream.CopyTo(uploadStream);
            }
            // null is passed because the upload stream is already disposed; nUpload tells the
            // service which operation to finish.
            CommitStreamOperation(session, fileSystemEntry, nTransferDirection.nUpload, null);
        }

        public virtual string GetResourceUrl(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string additionalPath)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual string GetShareLink(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        /// <summary>
        /// Both metadata list forms return an empty list instead of throwing, so any service can be
        /// asked which metadata it has; reading or writing metadata still throws unless overridden.
        /// </summary>
        public virtual List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            return new List<string>();
        }

        public virtual List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            return new List<string>();
        }

        public virtual Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, List<string> keys)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual Dictionary<string, object> SetMetaData(IStorageProviderSession session, Dictionary<string, string> metadata)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Dictionary<string, string> metadata)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual List<string> GetMetaDataSupportedValues(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string key)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }

        public virtual string GetMetaDataType(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string key)
        {
            throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationNotSupported);
        }
    }
}
