/*
 * Implements the Box storage provider on top of the generic provider service. File-system
 * operations (lookup, upload, download, create, delete, move, copy, rename and metadata) become
 * Box2ContentHelper calls keyed by the item id stored in each entry's PropId property, with "0"
 * standing for the root folder. CreateSession builds a Box2StorageProviderSession and then fetches
 * the root to prove the token works before returning it. Entries carry the item's type and raw
 * JSON in properties, which later calls read to choose between folder and file APIs and to answer
 * metadata queries. Box2StorageProviderSession holds the token, service and configuration that the
 * helper calls receive.
 */
using System;
using System.Collections.Generic;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2
{
    internal class Box2StorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Dictionary keys shared by StoreToken and LoadToken; a token stored under one key name
        /// can only be loaded back with the same name.
        /// </summary>
        public const string BoxAccessToken = "BoxAccessToken";
        public const string BoxRefreshToken = "BoxRefreshToken";

        /// <summary>
        /// Only Box2Token instances pass; other token kinds return false so the caller can reject
        /// them before CreateSession casts.
        /// </summary>
        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            return (token is Box2Token);
        }

        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token,
            ICloudStorageConfiguration configuration)
        {
            // The as-cast yields null for a non-Box2Token, so this check relies on
            // VerifyAccessTokenType having passed first; a token with no access token is rejected
            // before any network call.
            if ((token as Box2Token).AccessToken == null)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation,
                    new ArgumentException("Token doesn't contain valid data"), "CreateSession");

            var session = new Box2StorageProviderSession((token as Box2Token), this, (configuration as Box2Configuration));

            // Fetching the root folder doubles as a login check: a null root means the token could
            // not read the account, and no session is returned.
            var root = GetRootBySession(session);
            if (root == null)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Create session failed", null);
            
            return session;
        }

        /// <summary>
        /// Resolves an entry either by name among a parent's children or, with no parent, by
        /// treating Name as a Box item id ("/" mapped to the root id). Returns null when no child
        /// has the given name.
        /// </summary>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string Name,
            ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            BaseFileEntry resource = null;
            try
            {
                if (parent != null)
                {
                    // The parent is re-read from Box by its id on every call, so the children come
                    // from the server, not from the cached entry tree.
                    foreach (var item in Box2ContentHelper.BuildContentModel(parent.GetPropertyValue(Box2ContentProp.PropId), this, session).Children)
                    {
                        // string.Compare without options is case-sensitive, so "Report" and
                        // "report" differ; if several children share a name, the first in server
                        // order is returned.
                        if (string.Compare(item.Name, Name) == 0)
                        {
                            // The match is fetched again by its own id so the returned entry is
                            // built from the full item model rather than the child summary from
                            // the folder listing.
                            resource = Box2ContentHelper.BuildFSEntryFromContentModel(
                                Box2ContentHelper.BuildContentModel(item.Id, this, session), this, session);
                        
                            if (resource != null)
                                resource.Parent = parent;

                            return resource;
                        }
                    }

                    // Reaching here means no child matched and resource is still null.
                    return resource;
                }

                // Without a parent, Name goes straight through as an id; GetRootBySession passes
                // "/", which becomes "0", and any other value must already be a Box item id.
                if (Name == "/")
                    Name = "0"; //means root folder

                resource = Box2ContentHelper.BuildFSEntryFromContentModel(
                                Box2ContentHelper.BuildContentModel(Name, this, session), this, session);

                return resource;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after the return value is chosen, and also when an exception leaves
                // resource null, in which case nothing happens. For a directory only its
                // non-directory children are refreshed, one extra request each, so subfolders keep
                // what the listing gave them.
                if (refreshChildren)
                {
                    if (resource is BaseDirectoryEntry)
                    {
                        var enu = (resource as BaseDirectoryEntry).GetEnumerator();
                        while (enu.MoveNext())
                        {
                            if (!(enu.Current is BaseDirectoryEntry))
                            {
                                RefreshResource(session, enu.Current);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the item by the id stored on the entry and writes the fresh model into the same
        /// object, so callers keep their reference.
        /// </summary>
        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            var model = Box2ContentHelper.BuildContentModel(resource.GetPropertyValue(Box2ContentProp.PropId), this, session);
            Box2ContentHelper.UpdateFSEntryFromContentModel(resource, model, this, session);
        }

        public override void UploadResourceContent(IStorageProviderSession session,
            ICloudFileSystemEntry fileSystemEntry, System.IO.Stream targetDataStream,
            FileOperationProgressChanged progressCallback, object progressContext)
        {
            try
            {
                // "0" is the root folder id, used when the entry has no parent.
                var folderId = "0";

                var parent = fileSystemEntry.Parent;
                if (parent == null)
                    folderId = "0";
                else
                    folderId = parent.GetPropertyValue(Box2ContentProp.PropId);
                
                // Start time and args are kept for the final callback, which computes the overall
                // rate from the elapsed time.
                DateTime start = DateTime.Now;
                FileDataTransferEventArgs args = null;

                // A 0% event goes out before the upload; the helper receives the same callback and
                // context for any progress in between. Both events read targetDataStream.Length,
                // so the stream must support Length.
                if(progressCallback != null)
                {
                    args = new FileDataTransferEventArgs();
                    args.CurrentBytes = 0;
                    args.TotalBytes = targetDataStream.Length;
                    args.PercentageProgress = 0;
                    progressCallback(this, args);
                }

                // The upload response model is copied into the entry so it gains its Box id, type
                // and JSON before the method returns.
                var model = Box2ContentHelper.UploadFileStream(targetDataStream, fileSystemEntry.Name, folderId, this,
                    session, progressCallback, progressContext);

                Box2ContentHelper.UpdateFSEntryFromContentModel(fileSystemEntry as BaseFileEntry, model, this,  session);

                if( progressCallback != null)
                {
                    DateTime end = DateTime.Now;
                    args.CurrentBytes = targetDataStream.Length;
                    args.TotalBytes = targetDataStream.Length;
                    args.PercentageProgress = 100;
                    double total = TimeSpan.FromTicks(end.Ticks - start.Ticks).TotalSeconds;
                    // Rate is in kilobits per second: bytes times 8, divided by 1000, divided by
                    // elapsed seconds. Example: 2,000,000 bytes in 4 s gives 16,000 kbit / 4 =
                    // 4,000.
                    args.TransferRateTotal = (float)( (((float)targetDataStream.Length * 8)/(float)1000)/total );
                    progressCallback(this, args);
                }
            }
            catch (Exception ex)
            {
                // Failures here, including ones thrown from the progress callback, are turned into
                // a SharpBoxException by ExceptionParser.
                throw ExceptionParser.GetSharpBoxException(ex, "", "", "");
            }
        }

        /// <summary>
        /// Creates the folder on Box and builds the local entry from the returned id instead of
        /// re-reading it, so size is 0 and the modified time comes from the local clock.
        /// </summary>
        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string Name,
            ICloudDirectoryEntry parent)
        {
            BaseDirectoryEntry resource = null;
            var parentFolderId = "0";
            if (parent == null)
                parentFolderId = "0";
            else
                parentFolderId = parent.GetPropertyValue(Box2ContentProp.PropId);
            var folderid = Box2ContentHelper.CreateFolder(session, Name, parentFolderId);
            resource = new BaseDirectoryEntry(Name, 0, DateTime.Now, this, session);

            // Attaches the new entry to the cached parent so later listings of that parent object
            // include it without a refresh.
            if (parent is BaseDirectoryEntry)
                (parent as BaseDirectoryEntry).AddChild(resource);

            // Id, name and type are set by hand because no content model exists; type "folder" is
            // what delete, move, copy and rename check to choose the folder API.
            resource.SetPropertyValue(Box2ContentProp.PropId, folderid);
            resource.SetPropertyValue(Box2ContentProp.PropName, Name);
            resource.SetPropertyValue(Box2ContentProp.PropType,Box2ContentTypeEnum.folder.ToString());
            return resource;
        }

        /// <summary>
        /// Deletes on Box by id, choosing folder or file deletion from the stored type; any entry
        /// whose type is not the folder string is deleted as a file. The cached tree is left
        /// unchanged.
        /// </summary>
        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            if (entry == null)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, 
                    new ArgumentNullException("The entry should not be empty"), "delete resource");

            var type = entry.GetPropertyValue(Box2ContentProp.PropType);
            var id = entry.GetPropertyValue(Box2ContentProp.PropId);
            if (type == Box2ContentTypeEnum.folder.ToString())
            {
                try
                {
                    Box2ContentHelper.DeleteFolder(session, id);
                }
                catch (SharpBoxException ex)
                {
                    // SharpBoxExceptions pass through unchanged; any other error is wrapped with
                    // ErrorUnKnown.
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Delete Folder Failed", e, null);
                }
            }
            else
            {
                try
                {
                    Box2ContentHelper.DeleteFile(session, id);
                }
                catch (SharpBoxException ex)
                {
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Delete File Failed", e, null);
                }
            }
        }

        /// <summary>
        /// Moves by copying to the new parent and then deleting the original, so Box gives the item
        /// a new id; the same entry object is kept, updated with the copy's id and moved between
        /// cached parents. A null newParent means the root folder.
        /// </summary>
        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
            ICloudDirectoryEntry newParent)
        {
            var parentid = "0";
            if (newParent != null)
                parentid = newParent.GetPropertyValue(Box2ContentProp.PropId);
            var thisid = fsentry.GetPropertyValue(Box2ContentProp.PropId);
            if (fsentry.GetPropertyValue(Box2ContentProp.PropType) == Box2ContentTypeEnum.folder.ToString())
            {
                try
                {
                    // Copy runs before delete: if the copy throws, the original is untouched; if
                    // the delete throws after a successful copy, both items exist on Box and the
                    // entry still holds the old id.
                    var copy = Box2ContentHelper.CopyFolder(session, thisid, fsentry.Name, parentid);
                    Box2ContentHelper.DeleteFolder(session, thisid);
                    (fsentry as BaseFileEntry).SetPropertyValue(Box2ContentProp.PropId, copy.Id);
                    // Detach from the old cached parent and attach to the new one; only PropId
                    // changed, because the copy keeps fsentry.Name.
                    if (fsentry.Parent is BaseDirectoryEntry)
                        (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
                    if (newParent != null)
                        (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
                }
                catch (SharpBoxException ex)
                {
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Move Resource Failed", e, null);
                }
            }
            else
            {
                try
                {
                    // Same copy-then-delete order as the folder branch, using the file API.
                    var copy = Box2ContentHelper.CopyFile(session, thisid, fsentry.Name, parentid);
                    Box2ContentHelper.DeleteFile(session, thisid);
                    (fsentry as BaseFileEntry).SetPropertyValue(Box2ContentProp.PropId, copy.Id);
                    // Same cache update as for folders: new id, then removal from the old parent
                    // and addition to the new one.
                    if (fsentry.Parent is BaseDirectoryEntry)
                        (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
                    if (newParent != null)
                        (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
                }
                catch (SharpBoxException ex)
                {
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Move Resource Failed", e, null);
                }
            }
        }

        /// <summary>
        /// Copies under the source's current name.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
            ICloudDirectoryEntry newParent)
        {
            return CopyResource(session, fsentry, newParent, fsentry.Name);
        }
        /// <summary>
        /// Unlike MoveResource, this returns a new entry built from the copy's model and leaves the
        /// source entry and its parent untouched. A null newParent copies into the root with
        /// nothing added to a cached tree.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
            ICloudDirectoryEntry newParent, string newname)
        {
            var parentid = "0";
            if (newParent != null)
                parentid = newParent.GetPropertyValue(Box2ContentProp.PropId);
            var thisid = fsentry.GetPropertyValue(Box2ContentProp.PropId);
            ICloudFileSystemEntry retval;
            if (fsentry.GetPropertyValue(Box2ContentProp.PropType) == Box2ContentTypeEnum.folder.ToString())
            {
                try
                {
                    var newFolder = Box2ContentHelper.BuildFSEntryFromContentModel(
                        Box2ContentHelper.CopyFolder(session, thisid, newname, parentid), this, session);
                    // The new entry is also added to the cached target parent, so the returned
                    // object and the parent's children share one instance.
                    if (newParent != null)
                        (newParent as BaseDirectoryEntry).AddChild(newFolder as BaseFileEntry);
                    retval = newFolder;
                }
                catch (SharpBoxException ex)
                {
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Copy Resource Failed", e, null);
                }
            }
            else
            {
                try
                {
                    var newFile = Box2ContentHelper.BuildFSEntryFromContentModel(
                        Box2ContentHelper.CopyFile(session, thisid, newname, parentid), this, session);
                    if (newParent != null)
                        (newParent as BaseDirectoryEntry).AddChild(newFile as BaseFileEntry);
                    retval = newFile;
                }
                catch (SharpBoxException ex)
                {
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown,
                        "Copy Resource Failed", e, null);
                }
            }
            return retval;
        }

        /// <summary>
        /// Only files can be downloaded; a folder entry raises ErrorInvalidOperation before any
        /// request is made.
        /// </summary>
        public override System.IO.Stream CreateDownloadStream(IStorageProviderSession session,
            ICloudFileSystemEntry fileSystemEntry)
        {
            if (fileSystemEntry == null)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, 
                    new ArgumentNullException("Can not download with empty filesystem entry"), "download resource");

            var type = fileSystemEntry.GetPropertyValue(Box2ContentProp.PropType);
            var id = fileSystemEntry.GetPropertyValue(Box2ContentProp.PropId);
            if (type == Box2ContentTypeEnum.folder.ToString())
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, 
                    new ArgumentException("Can not download the whole BOX folder"), "download resource");
            }
            else
                return Box2ContentHelper.CreateDownloadStream(session, id);
        }

        /// <summary>
        /// After a download the stream's length becomes the entry's size; uploads need nothing here
        /// because UploadResourceContent already updated the entry from the upload response.
        /// </summary>
        public override void CommitStreamOperation(IStorageProviderSession session,
            ICloudFileSystemEntry fileSystemEntry, nTransferDirection Direction, System.IO.Stream NotDisposedStream)
        {
            if (Direction == nTransferDirection.nDownload)
            {
                GenericStorageProviderFactory.ModifyFileSystemEntryLength(fileSystemEntry, NotDisposedStream.Length);
            }
        }

        /// <summary>
        /// Renames through the folder or file API chosen by the stored type, then copies the
        /// returned model into the entry so its name and JSON match Box.
        /// </summary>
        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            try
            {
                var id = fsentry.GetPropertyValue(Box2ContentProp.PropId);
                if (fsentry.GetPropertyValue(Box2ContentProp.PropType) == Box2ContentTypeEnum.folder.ToString())
                {
                    var model = Box2ContentHelper.RenameFolder(session, id, newName);
                    Box2ContentHelper.UpdateFSEntryFromContentModel(fsentry, model, this, session);
                }
                else
                {
                    var model = Box2ContentHelper.RenameFile(session, id, newName);
                    Box2ContentHelper.UpdateFSEntryFromContentModel(fsentry, model, this, session);
                }
            }
            catch (SharpBoxException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Rename Item failed", ex), null);
            }
        }
        /// <summary>
        /// Tokens of other types are skipped without error. Dictionary.Add throws if either key is
        /// already present, so tokendata must not hold them yet.
        /// </summary>
        public override void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata,
            ICloudStorageAccessToken token)
        {
            if (token is Box2Token)
            {
                var boxToken = token as Box2Token;

                tokendata.Add(BoxAccessToken, boxToken.AccessToken);
                tokendata.Add(BoxRefreshToken, boxToken.RefreshToken);
            }
        }

        /// <summary>
        /// Expects "TokenCredType" to hold the Box2Token type's full name; a missing key throws
        /// KeyNotFoundException from the indexer, and any other type name throws
        /// InvalidCastException.
        /// </summary>
        public override ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            if (tokendata["TokenCredType"].Equals(typeof (Box2Token).ToString()))
            {
                var AccessToken = tokendata[BoxAccessToken];
                var RefreshToken = tokendata[BoxRefreshToken];
                return new Box2Token(AccessToken, RefreshToken);
            }
            else
            {
                throw new InvalidCastException("Token type not supported through this provider");
            }
        }

        /// <summary>
        /// Account-level keys accepted by GetMetaData and SetMetaData; keys outside this list get
        /// an error object instead of a value.
        /// </summary>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            return new List<string>(new[] { "UserName", "UserID", "MaximumFileSize", "UserAvatarUrl", "UserEmailAddress" });
        }

        public override List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileObject)
        {
            return new List<string>(new[] { "ItemName", "ItemModified", "ItemSize", "ItemType", "ItemDescription" });
        }

        /// <summary>
        /// User information is fetched once for all keys. An unsupported key gets a
        /// SharpBoxException as its value rather than a throw, so the result has one entry per key;
        /// a key repeated in the list makes Add throw.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
            var retVal = new Dictionary<string, object>();
            var info = Box2ContentHelper.GetUserInformation(session);
            foreach (var key in keys)
            {
                if (!GetSupportedMetadataList(session).Contains(key))
                {
                    retVal.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                        new ArgumentException("Invalid metadata key"), key));
                    continue;
                }

                switch (key)
                {
                    case "UserName":
                        // Values come from the first element of the "entries" array in the user
                        // information JSON.
                        retVal.Add(key, (string)info["entries"][0]["name"]);
                        break;
                    case "UserID":
                        retVal.Add(key, (string)info["entries"][0]["id"]);
                        break;
                    case "MaximumFileSize":
                        // max_upload_size goes through ToString, where the other fields are cast
                        // to string.
                        retVal.Add(key, info["entries"][0]["max_upload_size"].ToString());
                        break;
                    case "UserEmailAddress":
                        retVal.Add(key, (string)info["entries"][0]["login"]);
                        break;
                    case "UserAddress":
                        retVal.Add(key, (string)info["entries"][0]["address"]);
                        break;
                    case "UserPhoneNumber":
                        retVal.Add(key, (string)info["entries"][0]["phone"]);
                        break;
                    case "UserAvatarUrl":
                        retVal.Add(key, (string)info["entries"][0]["avatar_url"]);
                        break;
                    case "UserLanguage":
                        retVal.Add(key, (string)info["entries"][0]["language"]);
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Item metadata is read from the JSON stored on the entry, which is parsed again for each
        /// supported key.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject,
            List<string> keys)
        {
            var retval = new Dictionary<string, object>();
            foreach (var key in keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    retval.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                        new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                var info = JObject.Parse(fileObject.GetPropertyValue(Box2ContentProp.PropJsonString));
                // A missing modified_at means the stored JSON is only a partial model, so the
                // entry is refreshed from Box once and the JSON parsed again.
                if (info["modified_at"] == null)
                {
                    RefreshResource(session, fileObject);
                    info = JObject.Parse(fileObject.GetPropertyValue(Box2ContentProp.PropJsonString));
                }
                switch (key)
                {
                    case "ItemName":
                        retval.Add(key, (fileObject.Name));
                        break;
                    case "ItemModified":
                        retval.Add(key, info["modified_at"].ToString());
                        break;
                    case "ItemSize":
                        retval.Add(key, info["size"].ToString());
                        break;
                    case "ItemType":
                        retval.Add(key, info["type"].ToString());
                        break;
                    case "ItemDescription":
                        retval.Add(key, info["description"].ToString());
                        break;
                }
                // Guarantees every supported key ends with a value even when the switch has no
                // case for it.
                if (!retval.ContainsKey(key))
                    retval.Add(key, "");
            }
            return retval;
        }

        /// <summary>
        /// No account-level key can be changed: supported keys get ErrorMetadataKeyReadonly and
        /// others get ErrorMetadataKeyNotSupport, each stored as the key's value in the result.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session,
            Dictionary<string, string> keyvalueDict)
        {
            var retval = new Dictionary<string, object>();
            foreach (var key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session).Contains(key))
                {
                    retval.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                            new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                retval.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                    new NotSupportedException("The metadata key is read only"), key));
            }
            return retval;
        }
        
        /// <summary>
        /// Works in two passes: the first records unsupported keys and returns early when no key is
        /// supported; the second applies the supported keys in dictionary order.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject,
            Dictionary<string, string> keyvalueDict)
        {
            var retval = new Dictionary<string, object>();
            bool noKeySupported = true;
            foreach (var key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    retval.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                            new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                noKeySupported = false;
            }

            if (noKeySupported)
                return retval;
            else
            {
                foreach (var key in keyvalueDict.Keys)
                {
                    // Skips keys that already hold an error from the first pass.
                    if (!retval.ContainsKey(key))
                    {
                        var val = keyvalueDict[key];
                        switch (key)
                        {
                            case "ItemName":
                                // Renaming updates the entry in place, so an ItemDescription
                                // update later in the same call still finds the same id.
                                RenameResource(session, fileObject, val);
                                break;
                            case "ItemDescription":
                                // The model returned by the update replaces the entry's stored
                                // properties, including its JSON.
                                var model = Box2ContentHelper.UpdateItem(session, fileObject.GetPropertyValue(Box2ContentProp.PropId), "description", val, false);
                                Box2ContentHelper.UpdateFSEntryFromContentModel(fileObject, model, this, session);
                                break;
                            case "ItemModified":
                            case "ItemSize":
                            case "ItemType":
                                // Modified time, size and type are read-only here and get an error
                                // value.
                                retval.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                                    new NotSupportedException("The metadata key is read only"), key));
                                break;
                        }
                    }
                }

                // Keys that were applied have no entry in the result; only errors appear.
                return retval;
            }
        }

        #region Login Support

        /// <summary>
        /// Requests the root with no parent, which CreateSession uses as its login check; returns
        /// null when the result is not a directory.
        /// </summary>
        private ICloudDirectoryEntry GetRootBySession(Box2StorageProviderSession session)
        {
            //get root
            return RequestResource(session, "/", null, false) as ICloudDirectoryEntry;
        }
            #endregion
    }

    /// <summary>
    /// Holds the token, service and configuration given at creation; the setters are private, so
    /// these stay fixed for the session's life.
    /// </summary>
    internal class Box2StorageProviderSession : IStorageProviderSession
    {
        #region IOpenStorageSession Members

        public Box2StorageProviderSession(Box2Token token, Box2StorageProviderService service,
            Box2Configuration config)
        {
            SessionToken = token;
            Service = service;
            ServiceConfiguration = config;
        }

        public ICloudStorageAccessToken SessionToken { get; private set; }

        public IStorageProviderService Service { get; private set; }

        public ICloudStorageConfiguration ServiceConfiguration { get; private set; }

        #endregion
    }
}
