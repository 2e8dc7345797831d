/*
 * Implements the generic storage-provider operations for OneDrive by turning each request into
 * calls on OneDriveContentHelper and copying the returned OneDriveContentModel onto SharpBox
 * file-system entries. CreateSession must succeed first: it checks the token and fetches the root,
 * and every later call takes that session. Items are addressed by ID. The root is reached through
 * the name "/" with a null parent, and a null parent in create, move and copy targets the folder
 * ID "0". Metadata methods filter keys through GetSupportedMetadataList and return a
 * SharpBoxException per rejected key instead of throwing, and file metadata is read from the JSON
 * kept on each entry.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    using AppLimit.CloudComputing.SharpBox;
    using AppLimit.CloudComputing.SharpBox.Exceptions;
    using AppLimit.CloudComputing.SharpBox.StorageProvider;
    using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
    using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;

    internal class OneDriveStorageProviderService : GenericStorageProviderService
    {
        public const string ProductionOneDriveBaseUrl = "https://www.GoogleDrive.com";
        /// <summary>
        /// Dictionary keys under which StoreToken writes and LoadToken reads the two token strings;
        /// changing them makes token data stored earlier impossible to load.
        /// </summary>
        internal const string TokenGenericCredAccessToken = "TokenCredTokenGenericCredAccessToken";
        internal const string TokenGenericCredRefreshToken = "TokenCredTokenGenericCredRefreshToken";

        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            // Only OneDriveToken instances pass; a null token fails the is test and returns false.
            return ((token is OneDriveToken) ? true : false);
        }

        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            // A null access token is rejected before any network call is made.
            if (((token as OneDriveToken).AccessToken == null))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new ArgumentException("Token doesn't contain valid data"), "CreateSession");
            }

            OneDriveStorageProviderSession oneDriveSession = new OneDriveStorageProviderSession(token as OneDriveToken, this, configuration as OneDriveConfiguration);

            // Fetching the root through RequestResource also tests that the token works against
            // the service; a null root means the session is unusable, so it is never returned.
            if(this.GetRootBySession(oneDriveSession) == null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Create session failed");
            }

            return oneDriveSession;
        }

        /// <summary>
        /// Without a parent, only "/" is accepted and yields the root entry; with a parent, its
        /// children are listed by the parent ID and the first child whose name matches is loaded by
        /// ID.
        /// </summary>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            BaseFileEntry fsResult = null;
            if(parent != null)
            {
                foreach(OneDriveContentModel childModel in OneDriveContentHelper.GetChildrenInContentModel(parent.ID, this, session))
                {
                    
                    // String.Compare with no options is case sensitive and uses the current
                    // culture, so "a.txt" does not match "A.txt".
                    if(String.Compare(childModel.Name, Name) == 0)
                    {
                        // The matching child is fetched again by its ID, so the entry is built
                        // from a separate per-item request rather than from the listing.
                        fsResult = OneDriveContentHelper.BuildFSEntryFromContentModel(OneDriveContentHelper.BuildContentModel(childModel.Id, this, session), this, session);
                        if(fsResult != null)
                        {
                            fsResult.Parent = parent;
                        }
                        return fsResult;
                    }
                }

                // When no child has that name the result is null, not an exception.
                return fsResult;
            }
            else
            {
                if (Name == "/")
                {
                    fsResult = OneDriveContentHelper.BuildFSEntryFromContentModel(OneDriveContentHelper.GetRootContentModel(this, session), this, session);
                    return fsResult;
                }
                else
                {
                    // Any name other than "/" with a null parent throws a plain Exception, not a
                    // SharpBoxException.
                    throw new Exception("not supported for non id item");
                }
            }
            
        }

        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            // Reloads the item by ID and writes the new data into the existing entry object, so
            // references callers already hold see the update.
            OneDriveContentModel contentModel = OneDriveContentHelper.BuildContentModel(resource.ID, this, session);
            OneDriveContentHelper.UpdateFSEntryFromContentModel(resource, contentModel, this, session);
        }

        public override void UploadResourceContent(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext)
        {
            try
            {
                // An entry without a parent passes an empty folder ID to UploadFileStream.
                string folderId = "";
                ICloudDirectoryEntry parentFolder = fileSystemEntry.Parent;
                if(parentFolder != null)
                {
                    folderId = parentFolder.ID;
                }

                // Start time for the rate calculation is taken before the first progress report
                // and the upload.
                DateTime startDate = DateTime.Now;

                FileDataTransferEventArgs args = null;

                // targetDataStream.Length is read here, after the upload and in the final report,
                // so the stream must support Length, which non-seekable streams do not.
                if (progressCallback != null)
                {
                    args = new FileDataTransferEventArgs();
                    args.CurrentBytes = 0;
                    args.TotalBytes = targetDataStream.Length;
                    args.PercentageProgress = 0;
                    progressCallback(this, args);
                }

                // The callback and its context go to the helper as well, so any progress reports
                // between the 0 % report here and the 100 % report below come from it.
                OneDriveContentModel model = OneDriveContentHelper.UploadFileStream(targetDataStream, fileSystemEntry.Name, folderId, this, session, progressCallback, progressContext);
                OneDriveContentHelper.UpdateFSEntryFromContentModel(fileSystemEntry as BaseFileEntry, model, this, session);
                (fileSystemEntry as BaseFileEntry).Length = targetDataStream.Length;

                if (progressCallback != null)
                {
                    DateTime finDate = DateTime.Now;
                    args.CurrentBytes = targetDataStream.Length;
                    args.TotalBytes = targetDataStream.Length;
                    args.PercentageProgress = 100;
                    // Elapsed time comes from DateTime.Now and covers the upload request and the
                    // entry update.
                    Double diffInSec = (new TimeSpan(finDate.Ticks - startDate.Ticks)).TotalSeconds;
                    // Rate in kilobits per second as bytes × 8 / 1000 / seconds; for example
                    // 2,000,000 bytes in 4 seconds gives 16,000,000 / 1000 / 4 = 4000.
                    args.TransferRateTotal = (float)(targetDataStream.Length * 8.0f / 1000.0f / diffInSec);
                    progressCallback(this, args);
                }
            }
            catch(Exception ex)
            {
                // Any failure, including one thrown by the progress callback, is passed to
                // ExceptionParser.GetSharpBoxException and what that returns is thrown.
                throw ExceptionParser.GetSharpBoxException(ex, "", "", "");
            }
        }

        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent)
        {
            // A null parent creates the folder under the ID "0".
            string target = "0";
            if (parent == null)
            {
                target = "0";
            }
            else
            {
                target = parent.ID;
            }
            // The new folder is not added to the parent's child list here, unlike in move and
            // copy; the as cast yields null if the built entry is not a BaseDirectoryEntry.
            return OneDriveContentHelper.BuildFSEntryFromContentModel(OneDriveContentHelper.CreateFolder(session, Name, target), this, session) as BaseDirectoryEntry;
        }

        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            if (entry == null)
            {
                // A null entry is rejected with ErrorInvalidOperation before any request is sent.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new ArgumentNullException("The entry should not be empty"), "delete resource");
            }

            string id = entry.ID;

            try
            {
                OneDriveContentHelper.DeleteItem(session, id);
            }
            catch (SharpBoxException ex)
            {
                // SharpBoxExceptions from the helper pass through unchanged; any other exception
                // is wrapped as ErrorUnKnown with the original as its inner exception. Move, copy
                // and rename handle errors the same way.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Delete Item Failed", ex);
            }
        }

        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            // A null newParent moves the item to the ID "0".
            string target = "0";
            if(newParent != null)
            {
                target = newParent.ID;
            }

            string id = fsentry.ID;
            try
            {
                // The local tree is changed only after the server move returns, so a failed move
                // leaves both parents' child lists as they were.
                OneDriveContentHelper.MoveFile(session, id, target);
                // The old parent's list is updated only when that parent is a BaseDirectoryEntry.
                if (fsentry.Parent is BaseDirectoryEntry)
                {
                    (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
                }
                // With a null newParent the entry leaves its old parent's list but joins no other.
                if(newParent != null)
                {
                    (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
                }
            }
            catch(SharpBoxException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Move Resource Failed", ex);
            }
        }

        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            // Passing the source's own name makes the overload below skip the rename.
            return CopyResource(session, fsentry, newParent, fsentry.Name);
        }

        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newname)
        {
            string target = "0";
            if (newParent != null)
            {
                target = newParent.ID;
            }
            try
            {
                // The copy is made first and any new name is applied afterwards by a second
                // request.
                ICloudFileSystemEntry result = OneDriveContentHelper.BuildFSEntryFromContentModel(OneDriveContentHelper.CopyItem(session, fsentry, target), this, session);
                // Names that differ only in case, such as "Report.doc" and "report.doc", count as
                // equal here and are not renamed; an empty or null newname also keeps the source
                // name.
                if((!String.IsNullOrEmpty(newname)) && (newname.ToLower() != fsentry.Name.ToLower()))
                {
                    // RenameResource updates result in place, so the returned entry already
                    // carries the new name.
                    this.RenameResource(session, result, newname);
                }
                // The copy joins newParent's child list only when a parent was given; for the "0"
                // target nothing local changes.
                if (newParent != null)
                {
                    (newParent as BaseDirectoryEntry).AddChild(result as BaseFileEntry);
                }
                return result;
            }
            catch (SharpBoxException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Copy Resource Failed", ex);
            }
        }

        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            if(fileSystemEntry == null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new ArgumentNullException("Can not download with empty filesystem entry"), "download resource");
            }

            // The type is read from the properties stored on the entry; folders and albums have no
            // content stream, so they are refused before any request.
            string type = fileSystemEntry.GetPropertyValue(OneDriveContentProp.PropType);
            string id = fileSystemEntry.ID;

            if(type == "folder" || type == "album")
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new ArgumentException("Can not download a folder or an album"), "download resource");
            }

            return OneDriveContentHelper.CreateDownloadStream(session, id);
        }

        public override void CommitStreamOperation(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection Direction, Stream NotDisposedStream)
        {
            // Only downloads need this step: the entry's length is set from the length of the
            // stream that was read.
            if (Direction == nTransferDirection.nDownload)
            {
                GenericStorageProviderFactory.ModifyFileSystemEntryLength(fileSystemEntry, NotDisposedStream.Length);
            }
        }

        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            try
            {
                string id = fsentry.ID;
                // The rename reply is a fresh content model, copied onto fsentry so its name and
                // properties match the server.
                OneDriveContentModel model = OneDriveContentHelper.RenameItem(session, id, newName);
                OneDriveContentHelper.UpdateFSEntryFromContentModel(fsentry, model, this, session);
            }
            catch (SharpBoxException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Here the message sits on an inner Exception rather than on the SharpBoxException
                // itself.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Rename Item failed", ex));
            }
        }

        public override void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata, ICloudStorageAccessToken token)
        {
            // Other token types are ignored without error. Dictionary.Add throws if either key is
            // already present, so tokendata must not already hold OneDrive token entries.
            if (token is OneDriveToken)
            {
                OneDriveToken oneDriveToken = token as OneDriveToken;
                tokendata.Add(TokenGenericCredAccessToken, oneDriveToken.AccessToken);
                tokendata.Add(TokenGenericCredRefreshToken, oneDriveToken.RefreshToken);
            }
        }

        public override ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            // LoadToken needs a "TokenCredType" entry, which StoreToken does not write, holding
            // the full type name of OneDriveToken; if that key is missing the indexer throws
            // KeyNotFoundException.
            if (tokendata["TokenCredType"].Equals(typeof(OneDriveToken).ToString()))
            {
                string accessToken = tokendata[TokenGenericCredAccessToken];
                string refreshToken = tokendata[TokenGenericCredRefreshToken];
                // The two-string constructor throws ErrorAuthTokenMissing if the stored access
                // token is empty.
                return new OneDriveToken(accessToken, refreshToken);
            }
            throw new InvalidCastException("Token type not supported through this provider");
        }

        public override List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            // Account-level keys; GetMetaData reads each one from a single field of the user
            // information JSON.
            return new List<string>() { "UserName", "UserID", "UserLanguage" };
        }

        public override List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileObject)
        {
            // If the stored JSON has no updated_time, the entry is reloaded once and its JSON read
            // again before the key list is built.
            JObject jsonProp = fileObject.GetPropertyValueInGenericType(OneDriveContentProp.PropJsonProperties) as JObject;
            if(jsonProp["updated_time"] == null)
            {
                this.RefreshResource(session, fileObject);
                jsonProp = fileObject.GetPropertyValueInGenericType(OneDriveContentProp.PropJsonProperties) as JObject;
            }
            // Five keys are always offered. Thumbnail, width and height are added only when the
            // JSON has picture, width or height, so a photo with width and height gives seven
            // keys.
            List<string> result = new List<string>() { "ItemName", "ItemModified", "ItemSize", "ItemType", "ItemDescription" };
            if(jsonProp["picture"] != null)
            {
                result.Add("ItemThumbnailUrl");
            }
            if(jsonProp["width"] != null)
            {
                result.Add("ImageWidth");
            }
            if (jsonProp["height"] != null)
            {
                result.Add("ImageHeight");
            }
            return result;
        }

        /// <summary>
        /// Unsupported keys get a SharpBoxException as their value instead of throwing.
        /// noKeySupported stays true only when every key was rejected, and then no user request is
        /// made.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            bool noKeySupported = true;
            foreach (string key in keys)
            {
                // The supported list is rebuilt for each key, but for account keys that makes no
                // request.
                if(!GetSupportedMetadataList(session).Contains(key))
                {
                    ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                noKeySupported = false;
            }
            if(noKeySupported)
            {
                return ret;
            }
            // One request fetches the user data, which serves every supported key.
            JObject userData = OneDriveContentHelper.GetUserInformation(session);
            foreach (string key in keys)
            {
                // A supported key listed twice is added once, because the second pass finds it
                // already in ret; an unsupported key listed twice makes ret.Add in the first loop
                // throw ArgumentException.
                if(!ret.ContainsKey(key))
                {
                    switch(key)
                    {
                        case "UserName":
                            // The explicit string cast turns a missing JSON field into null, so an
                            // absent name gives a null value rather than an error.
                            ret.Add(key, (string)userData["name"]);
                            break;
                        case "UserID":
                            ret.Add(key, (string)userData["id"]);
                            break;
                        case "UserLanguage":
                            ret.Add(key, (string)userData["locale"]);
                            break;
                        default:
                            ret.Add(key, "");
                            break;
                    }
                }
            }
            return ret;
        }

        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, List<string> keys)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            bool noKeySupported = true;
            foreach (string key in keys)
            {
                // Each check calls the per-item list, which reloads the entry whenever its JSON
                // lacks updated_time.
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                noKeySupported = false;
            }
            if (noKeySupported)
            {
                return ret;
            }

            // The same refresh check is repeated here so the values below are read from JSON that
            // holds updated_time.
            JObject jsonProp = fileObject.GetPropertyValueInGenericType(OneDriveContentProp.PropJsonProperties) as JObject;
            if (jsonProp["updated_time"] == null)
            {
                this.RefreshResource(session, fileObject);
                jsonProp = fileObject.GetPropertyValueInGenericType(OneDriveContentProp.PropJsonProperties) as JObject;
            }

            foreach (string key in keys)
            {
                if (!ret.ContainsKey(key))
                {
                    switch (key)
                    {
                        case "ItemName":
                            ret.Add(key, fileObject.Name);
                            break;
                        case "ItemModified":
                            ret.Add(key, jsonProp["updated_time"].ToString());
                            break;
                        case "ItemSize":
                            ret.Add(key, jsonProp["size"].ToString());
                            break;
                        case "ItemType":
                            ret.Add(key, jsonProp["type"].ToString());
                            break;
                        case "ItemDescription":
                            ret.Add(key, jsonProp["description"].ToString());
                            break;
                        case "ItemThumbnailUrl":
                            // Thumbnail, height and width are only reached when present, because
                            // GetSupportedMetadataList offered those keys only when their fields
                            // exist.
                            ret.Add(key, jsonProp["picture"].ToString());
                            break;
                        case "ImageHeight":
                            ret.Add(key, jsonProp["height"].ToString());
                            break;
                        case "ImageWidth":
                            ret.Add(key, jsonProp["width"].ToString());
                            break;
                        default:
                            ret.Add(key, "");
                            break;
                    }
                }
            }

            return ret;
         }

        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            foreach (string key in keyvalueDict.Keys)
            {
                // All three account keys are read only, so each key gets either a not-supported or
                // a read-only exception and no request is sent.
                if (!GetSupportedMetadataList(session).Contains(key))
                {
                    ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key));
                    continue;
                }

                ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, new NotSupportedException("The metadata key is read only"), key));
            }

            return ret;
        }

        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            bool noKeySupported = true;
            foreach (string key in keyvalueDict.Keys)
            {
                // Rejected keys are recorded the same way as in GetMetaData, and when all keys are
                // rejected nothing is written.
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key));
                    continue;
                }
                noKeySupported = false;
            }
            if (noKeySupported)
            {
                return ret;
            }

            // Only ItemName and ItemDescription cause writes, and a successful write adds nothing
            // to ret, so the returned dictionary lists only the keys that failed.
            foreach (string key in keyvalueDict.Keys)
            {
                if (!ret.ContainsKey(key))
                {
                    string val = keyvalueDict[key];
                    switch (key)
                    {
                        case "ItemName":
                            // Renaming sends one request and updates fileObject in place.
                            this.RenameResource(session, fileObject, val);
                            break;
                        case "ItemDescription":
                            // The reply to the description update is written back into the entry,
                            // so a later read of ItemDescription sees the new value without a
                            // refresh.
                            OneDriveContentModel oneDriveContentModel = OneDriveContentHelper.UpdateItem(session, fileObject.ID, "description", val);
                            OneDriveContentHelper.UpdateFSEntryFromContentModel(fileObject, oneDriveContentModel, this, session);
                            break;
                        case "ItemModified":
                        case "ItemSize":
                        case "ItemType":
                        case "ItemThumbnailUrl":
                        case "ImageWidth":
                        case "ImageHeight":
                            // Keys that can be read but not written come back as
                            // ErrorMetadataKeyReadonly exceptions.
                            ret.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, new NotSupportedException("The metadata key is read only"), key));
                            break;
                        default:
                            break;
                    }
                }
            }

            return ret;
        }
#region internal methods
        private ICloudDirectoryEntry GetRootBySession(OneDriveStorageProviderSession session)
        {
            // The root is found by asking RequestResource for "/" with a null parent.
            return RequestResource(session, "/", null) as ICloudDirectoryEntry;
        }
        public static string OneDriveBaseUrl
        {
            get
            {
                return ProductionOneDriveBaseUrl;
            }
        }
#endregion
    }
}
