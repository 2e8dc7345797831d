/*
 * Adapts Google Drive to SharpBox's generic storage-provider contract: sessions, folder lookup and
 * creation, rename, delete, copy, move, download, upload, token persistence and metadata. Most
 * operations turn an entry ID, or "root" when no parent is given, into a call on
 * GoogleDriveContentHelper, which returns a GoogleDriveContentModel. That model is then built into
 * a local BaseFileEntry or BaseDirectoryEntry, or copied onto an existing one. CreateSession comes
 * first, because the session it returns carries the token that later calls receive. Local
 * parent/child links are kept in step by hand after create, copy and move, and metadata calls
 * report per-key failures as exception objects in the returned dictionary instead of throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppLimit.CloudComputing.SharpBox.Common;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    /// <summary>
    /// Holds no instance state: every method receives the session it works on, and passes itself to
    /// the helpers as the provider service that builds entries.
    /// </summary>
    internal class GoogleDriveStorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Dictionary keys under which StoreToken writes, and LoadToken reads, the refresh and
        /// access tokens; both methods must use the same keys for a stored token to load back.
        /// </summary>
        internal const string TokenGenericCredRefreshToken = "TokenCredTokenGenericCredRefreshToken";
        internal const string TokenGenericCredAccessToken = "TokenCredTokenGenericCredAccessToken";

        // Reference is: https://developers.google.com/drive/v2/reference/

        public GoogleDriveStorageProviderService()
        {
          
        }

        /// <summary>
        /// Passed as the base URL to ExceptionParser when CreateSession fails.
        /// </summary>
        public const string ProductionGoogleDriveBaseUrl = "https://drive.google.com/";

        public static String GoogleDriveBaseUrl
        {
            get { return ProductionGoogleDriveBaseUrl; }
        }

        /// <summary>
        /// Accepts only GoogleDriveToken instances; a null token gives false because the is test
        /// fails on null.
        /// </summary>
        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            return token is GoogleDriveToken;
        }

        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token,
                                                              ICloudStorageConfiguration configuration)
        {
            // Any failure inside, including the SharpBoxExceptions thrown here, is handed to
            // ExceptionParser.GetSharpBoxException, which builds the exception finally thrown to
            // the caller.
            try
            {
                //PATCH: Google Drive access token shouldn't be null
                if ((token as GoogleDriveToken).AccessToken == null)
                {
                    var argeEx = new ArgumentException("Token doesn't contain valid data");
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, argeEx, "CreateSession");
                }

                // The configuration is cast with as, so a configuration of another type reaches
                // the session as null.
                IStorageProviderSession session = new GoogleDriveStorageProviderSession(token as GoogleDriveToken, this,
                                                                                        configuration as
                                                                                        GoogleDriveConfiguration);
                // Resolving the root folder acts as a live check of the token: if it yields no
                // entry, the session is not returned.
                if (RequestResource(session, "/") == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Create session failed");
                }

                return session;
            }
            catch (Exception e)
            {
                throw ExceptionParser.GetSharpBoxException(e, "create session", "root", ProductionGoogleDriveBaseUrl);
            }
        }

        /// <summary>
        /// With a parent, Name is matched against the names of the parent's children as listed by
        /// the service, and the first exact, case-sensitive match is built into an entry and linked
        /// to that parent; no match returns null. Without a parent, Name is used directly as the
        /// item ID, with "/" mapped to "root". Example: RequestResource(s, "/", null) fetches the
        /// root folder; RequestResource(s, "a.txt", folder) returns the child of folder named
        /// a.txt.
        /// </summary>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string Name,
                                                              ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            BaseFileEntry returnValue = null;
            if (parent != null)
            {
                // The parent's children are fetched from the service on every call; the parent
                // object's local child list is not consulted.
                GoogleDriveContentModel parentFolderContent = GoogleDriveContentHelper.BuildContentModel(parent.ID, this,
                                                                                                         session);
                var children = parentFolderContent.Children;
                foreach (var child in children)
                {
                    if (String.Compare(child.Name, Name) == 0)
                    {
                        returnValue = GoogleDriveContentHelper.BuildFSEntryFromContentModel(child, this, session);
                        if (returnValue != null)
                            returnValue.Parent = parent;
                        // Returns on the first hit, so later children with the same name are never
                        // seen here; RequestResourceWithSameName collects them all.
                        return returnValue;
                    }
                }
                return returnValue;
            }

            // The service's root folder has the ID "root", so the path "/" is translated before it
            // is used as an ID.
            if (Name == "/") Name = "root";
            GoogleDriveContentModel requestedFolderContent = GoogleDriveContentHelper.BuildContentModel(Name, this, session);
            returnValue = GoogleDriveContentHelper.BuildFSEntryFromContentModel(requestedFolderContent, this, session);
            return returnValue;
        }

        /// <summary>
        /// Same lookup as RequestResource, but returns every child whose name matches exactly, in
        /// the order the service lists them; an empty list means no match. Without a parent the
        /// list holds exactly one item, the entry for the ID in Name.
        /// </summary>
        public override List<ICloudFileSystemEntry> RequestResourceWithSameName(IStorageProviderSession session,
            string Name,
            ICloudDirectoryEntry parent,
            bool refreshChildren = false)
        {
            List<ICloudFileSystemEntry> returnValue = new List<ICloudFileSystemEntry>();
            BaseFileEntry fs = null;
            if (parent != null)
            {//请求的fileentry所在的文件夹不是root

                GoogleDriveContentModel parentFolderContent = GoogleDriveContentHelper.BuildContentModel(parent.ID, this,

                   session);
                var children = parentFolderContent.Children;
                foreach (var child in children)
                {
                    if (String.Compare(child.Name, Name) == 0)
                    {
                        fs = GoogleDriveContentHelper.BuildFSEntryFromContentModel(child, this, session);


                        if (fs != null)
                            fs.Parent = parent;
                        // A null build result is still added, so callers may find null items in
                        // the list.
                        returnValue.Add(fs);
                    }
                }
                return returnValue;
            }

           //request root fileentries


            if (Name == "/") Name = "root";
            GoogleDriveContentModel requestedFolderContent = GoogleDriveContentHelper.BuildContentModel(Name, this, session);
            fs = GoogleDriveContentHelper.BuildFSEntryFromContentModel(requestedFolderContent, this, session);
            returnValue.Add(fs);
            return returnValue;
        }


        /// <summary>
        /// Only directories are refreshed: their model is fetched again by ID and copied onto the
        /// existing object, so references held by callers stay valid. Files return untouched.
        /// </summary>
        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            if (!(resource is ICloudDirectoryEntry)) return;
            GoogleDriveContentModel refreshed = GoogleDriveContentHelper.BuildContentModel(resource.ID, this, session);
            GoogleDriveContentHelper.UpdateFSEntryFromContentModel(resource, refreshed, this, session);
        }

        /// <summary>
        /// Always creates a folder, under the parent's ID or under "root" when parent is null. The
        /// entry is built from the name and the new ID, then the server's model is applied to it.
        /// It is appended to the local parent only when that parent is a BaseDirectoryEntry.
        /// </summary>
        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string Name,
                                                             ICloudDirectoryEntry parent)
        {
            BaseDirectoryEntry returnValue = null;
            string parentID = "root";
            if (parent != null)
            {
                parentID = parent.ID;
            }
            GoogleDriveContentModel folderCreated = GoogleDriveContentHelper.CreateFolder(session, Name, parentID);
            // Length 0 and the local time are initial values; the next line applies the returned
            // model.
            returnValue = new BaseDirectoryEntry(Name, folderCreated.Id, 0, DateTime.Now, this, session);
            GoogleDriveContentHelper.UpdateFSEntryFromContentModel(returnValue, folderCreated, this, session);
            if (parent is BaseDirectoryEntry)
                (parent as BaseDirectoryEntry).AddChild(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Deletes by ID only; the entry is not removed from its local parent's child list here.
        /// </summary>
        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            if (entry == null)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation,
                                            new ArgumentNullException("The entry should not be empty"),
                                            "delete resource");

            // SharpBoxExceptions pass through unchanged; any other failure is wrapped as
            // ErrorUnKnown with the original as inner exception. Rename, move and copy follow the
            // same pattern.
            try
            {
                string docID = entry.ID;
                GoogleDriveContentHelper.DeleteItem(session, docID);
            }
            catch (SharpBoxException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Delete Resource Failed", e);
            }
        }

        /// <summary>
        /// Sends the entry's ID and new name to the service and applies the returned model to the
        /// same object, so the caller's entry reflects the rename without a new lookup. SetMetaData
        /// calls this for the ItemName key.
        /// </summary>
        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
                                            string newName)
        {
            try
            {
                GoogleDriveContentModel resultModel = GoogleDriveContentHelper.RenameFolder(session, fsentry.ID, newName);
                GoogleDriveContentHelper.UpdateFSEntryFromContentModel(fsentry, resultModel, this, session);
            }
            catch (SharpBoxException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Rename Resource Failed", e);
            }
        }

        /// <summary>
        /// This provider offers no resource URLs; every call throws.
        /// </summary>
        public override string GetResourceUrl(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry,
                                              string additionalPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No request is needed to find the file: the type and download URL are read from
        /// properties on the entry. Folders are refused before any request is made.
        /// </summary>
        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            if (fileSystemEntry == null)
            {
                var argeEx = new ArgumentNullException("Can not download with empty file system entry");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, argeEx, "");
            }

            String fileType = fileSystemEntry.GetPropertyValue(GoogleDriveContentProp.PropType);
            String fileDownloadUrl = fileSystemEntry.GetPropertyValue(GoogleDriveContentProp.PropUrl);
            if (GoogleDriveContentHelper.IsContentModelFolder(fileType))
            {
                var argeEx = new ArgumentException("Can not download the whole BOX folder");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, argeEx, "download stream");
            }

            return GoogleDriveContentHelper.CreateDownloadStream(session, fileDownloadUrl);
        }

        #region Upload operations

        /// <summary>
        /// Stream-based upload is not offered; content goes through UploadResourceContent instead,
        /// which leaves CommitStreamOperation with nothing to do.
        /// </summary>
        public override Stream CreateUploadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry,
                                                  long uploadSize)
        {
            throw new NotSupportedException();
        }

        public override void CommitStreamOperation(IStorageProviderSession session,
                                                   ICloudFileSystemEntry fileSystemEntry,
                                                   nTransferDirection Direction, Stream NotDisposedStream)
        {
            // Do nothing
        }

        #endregion

        /// <summary>
        /// Moves by copying the item into the new parent, or "root", under its current name and
        /// then deleting the original, so the item ends up with a new ID. The caller's entry object
        /// takes the copy's ID and download URL. Locally, that object is dropped from its old
        /// parent and the separate copy object is added to the new parent.
        /// </summary>
        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
                                          ICloudDirectoryEntry newParent)
        {
            string newParentID = "root";
            if (newParent != null)
            {
                newParentID = newParent.ID;
            }

            var someProp = fsentry.GetPropertyValue(GoogleDriveContentProp.PropType);
            try
            {
                // The copy comes before the delete, so if the delete throws, the copy already
                // exists on the server while the local entry still carries the old ID.
                ICloudFileSystemEntry itemCopied = GoogleDriveContentHelper.CopyItem(this, session, fsentry.ID,
                                                                                     newParentID, fsentry.Name);
                GoogleDriveContentHelper.DeleteItem(session, fsentry.ID);
                (fsentry as BaseFileEntry).ID = itemCopied.ID;
                (fsentry as BaseFileEntry).SetPropertyValue(GoogleDriveContentProp.PropUrl, itemCopied.GetPropertyValue(GoogleDriveContentProp.PropUrl));

                // Update oldly parent
                if (fsentry.Parent is BaseDirectoryEntry)
                {
                    (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
                }
                // Update newly parent, AddChild does update itemCopied's Parent
                if (newParent != null)
                {
                    (newParent as BaseDirectoryEntry).AddChild(itemCopied as BaseFileEntry);
                }
            }
            catch (SharpBoxException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Move Resource Failed", e);
            }
        }

        /// <summary>
        /// Copies under the entry's current name.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry,
                                                           ICloudDirectoryEntry newParent)
        {
            return CopyResource(session, fsentry, newParent, fsentry.Name);
        }

        /// <summary>
        /// Copies into newParent's folder, or "root" when it is null, under newName; the original
        /// is untouched. The returned entry is the service's copy, and it is also added to
        /// newParent's local children when a parent is given.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session,
            ICloudFileSystemEntry fsentry,
            ICloudDirectoryEntry newParent, string newName)
        {
            string newParentID = "root";
            if (newParent != null)
            {
                newParentID = newParent.ID;
            }

            var someProp = fsentry.GetPropertyValue(GoogleDriveContentProp.PropType);
           
            try
            {
                ICloudFileSystemEntry resultItem = GoogleDriveContentHelper.CopyItem(this, session, fsentry.ID,
                                                                                     newParentID, newName);
                // Update newly parent
                if (newParent != null)
                {
                    (newParent as BaseDirectoryEntry).AddChild(resultItem as BaseFileEntry);
                }

                return resultItem;
            }
            catch (SharpBoxException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Copy Resource Failed", e);
            }
        }

        // Stream must be seekable for Google Drive because of 'resumable uploading'
        public override void UploadResourceContent(IStorageProviderSession session,
            ICloudFileSystemEntry fileSystemEntry,
            Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext)
        {
            //记录开始时间
            DateTime startTime = DateTime.Now;
            // Progress is tracked only when a callback is given; ProgArgs stays null otherwise,
            // and the final report below is guarded by the same check.
            FileDataTransferEventArgs ProgArgs = null;
            if (progressCallback != null)
            {
                ProgArgs = new FileDataTransferEventArgs();
                ProgArgs.CurrentBytes = 0;
                // Reading Length throws on streams that cannot seek.
                ProgArgs.TotalBytes = targetDataStream.Length;
                ProgArgs.PercentageProgress = 0;

                // An initial 0% report goes out before any bytes are uploaded.
                progressCallback(this, ProgArgs);
            }
            
            //上传文件
            string fileName = fileSystemEntry.Name;
            string parentID = "root";
            // The upload target is the entry's local parent, or "root" when it has none, so the
            // entry must be linked to its parent before this call.
            ICloudDirectoryEntry parent = fileSystemEntry.Parent;
            if (parent == null)
            {
                parentID = "root";
            }
            else
            {
                parentID = parent.ID;
            }
            // The helper receives the same callback and context for any intermediate reports; this
            // method itself sends only the 0% and 100% reports.
            GoogleDriveContentModel uploadedFile = GoogleDriveContentHelper.UploadFileStream(targetDataStream, fileName,
                                                                                             parentID, this, session,
                                                                                             progressCallback,
                                                                                             progressContext);
            // The returned model is applied to the caller's entry so that it reflects the stored
            // file.
            GoogleDriveContentHelper.UpdateFSEntryFromContentModel(fileSystemEntry as BaseFileEntry, uploadedFile, this,
                                                                   session);

            // Report the final progress
            if (progressCallback != null)
            {
                var opEnd = DateTime.Now;
                ProgArgs.CurrentBytes = targetDataStream.Length;
                ProgArgs.TotalBytes = targetDataStream.Length;
                ProgArgs.PercentageProgress = 100;
              
                // Duration runs from the start of this call. Example: 1,000,000 bytes in 4 s gives
                // 1,000,000 × 8 / 1000 / 4 = 2000, so the rate is in kilobits per second.
                double duration = TimeSpan.FromTicks(opEnd.Ticks - startTime.Ticks).TotalSeconds;
                ProgArgs.TransferRateTotal = (float) (targetDataStream.Length*8f/1000f/duration);
                progressCallback(this, ProgArgs);
            }
        }

        /// <summary>
        /// Writes both tokens only for a GoogleDriveToken; other token types leave the dictionary
        /// unchanged. Dictionary.Add throws if either key is already present.
        /// </summary>
        public override void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata,
                                        ICloudStorageAccessToken token)
        {
            if (token is GoogleDriveToken)
            {
                GoogleDriveToken gdt = token as GoogleDriveToken;
                tokendata.Add(TokenGenericCredRefreshToken, gdt.RefreshToken);
                tokendata.Add(TokenGenericCredAccessToken, gdt.AccessToken);
            }
        }

        /// <summary>
        /// Requires a "TokenCredType" entry; the indexer throws KeyNotFoundException when it is
        /// missing. Both stored tokens are read back only when that entry names the
        /// GoogleDriveToken type; any other type returns null.
        /// </summary>
        public override ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            ICloudStorageAccessToken token = null;

            if (tokendata["TokenCredType"].Equals(typeof (GoogleDriveToken).ToString()))
            {
                var refreshToken = tokendata[TokenGenericCredRefreshToken];
                token = new GoogleDriveToken(tokendata[TokenGenericCredAccessToken], refreshToken);
            }

            return token;
        }

        /// <summary>
        /// Account-level keys this provider can read; the session-level GetMetaData and SetMetaData
        /// check requested keys against this list.
        /// </summary>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            return new List<string>()
                {
                    SupportedMetadataKeys.UserName,
                    SupportedMetadataKeys.UserID,
                    SupportedMetadataKeys.UserAvatarUrl,
                    SupportedMetadataKeys.MaximumFileSize,
                };
        }
        
        /// <summary>
        /// Item-level keys: five for every entry, plus image height and width when the entry's
        /// stored JSON has a mimeType that begins with "image" after lowering, so "Image/png" also
        /// qualifies. An entry without stored JSON gets only the five.
        /// </summary>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session,
                                                              ICloudFileSystemEntry fileObject)
        {
            List<string> resultkeys = new List<string>()
                {
                    SupportedMetadataKeys.ItemName,
                    SupportedMetadataKeys.ItemModified,
                    SupportedMetadataKeys.ItemSize,
                    SupportedMetadataKeys.ItemType,
                    SupportedMetadataKeys.ItemDescription
                };
            // Image size keys are only offered for images
            JObject jproperties = fileObject.GetPropertyValueInGenericType(GoogleDriveContentProp.PropJsonProperties) as JObject;
            if (jproperties != null && jproperties["mimeType"] != null && jproperties["mimeType"].ToString().ToLower().StartsWith("image")) 
            {
                resultkeys.Add(SupportedMetadataKeys.ImageHeight);
                resultkeys.Add(SupportedMetadataKeys.ImageWidth);
            }
            return resultkeys;
        }

        /// <summary>
        /// Unsupported keys map to a SharpBoxException object that is returned, not thrown.
        /// Supported keys are filled from one user-metadata request, made only if at least one key
        /// is supported. Example: keys [UserName, "x"] give {"x": exception, UserName: the
        /// account's name}.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
            Dictionary<string, object> resultMetas = new Dictionary<string, object>();
            // Test wether the key is supported 
            bool noKeySupported = true;
            foreach (var key in keys)
            {
                // A fresh supported list is built for every key, and keys are matched by exact
                // string comparison.
                if (!GetSupportedMetadataList(session).Contains(key))
                {
                    resultMetas.Add(key,
                                    new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                          new ArgumentException("Invalid metadata key"), key));
                }
                else
                {
                    // noKeySupported stays true only when no requested key is supported, and then
                    // no request is made.
                    noKeySupported = false;
                }
            }

            if (noKeySupported)
            {
                return resultMetas;
            }

            //Load meta values from google drive service
            JObject googleMetas = GoogleDriveContentHelper.GetMetadataOfUser(session);
            foreach (var key in keys)
            {
                // Keys already holding an error object are skipped, so Add does not throw on them.
                if (resultMetas.ContainsKey(key))
                    continue;

                switch (key)
                {
                    case SupportedMetadataKeys.UserName:
                        resultMetas.Add(key, (string) googleMetas["name"]);
                        break;

                    case SupportedMetadataKeys.UserID:
                        resultMetas.Add(key, (string) googleMetas["user"]["permissionId"]);
                        break;

                    case SupportedMetadataKeys.UserAvatarUrl:
                        // The avatar URL is optional: each level is checked, and an empty string
                        // is stored when any level is missing. When it is present, the JToken
                        // itself is stored rather than a string.
                        if (googleMetas["user"] != null && googleMetas["user"]["picture"] != null &&
                            googleMetas["user"]["picture"]["url"] != null)
                        {
                            resultMetas.Add(key, googleMetas["user"]["picture"]["url"]);
                        }
                        else
                        {
                            resultMetas.Add(key, "");
                        }
                        break;

                    case SupportedMetadataKeys.MaximumFileSize:
                        // maxUploadSizes is stored as the JSON text of the whole value, not
                        // parsed.
                        resultMetas.Add(key, googleMetas["maxUploadSizes"].ToString());
                        break;
                  
                    default:
                        resultMetas.Add(key, "");
                        break;
                }
            }
            return resultMetas;
        }

        /// <summary>
        /// Works like the account-level GetMetaData but reads values from the entry already held,
        /// so no request is made. Unsupported keys, and ItemDescription on an entry with no
        /// description, yield exception objects. Image keys yield no entry at all when the JSON
        /// lacks imageMediaMetadata, and image and description keys are both left out when the
        /// entry has no stored JSON.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session,
                                                               ICloudFileSystemEntry fileObject, List<string> keys)
        {
            Dictionary<string, object> resultMetas = new Dictionary<string, object>();
            // Test wether the key is supported 
            bool noKeySupported = true;
            foreach (var key in keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    resultMetas.Add(key,
                                    new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                          new ArgumentException("Invalid metadata key"), key));
                }
                else
                {
                    noKeySupported = false;
                }
            }

            if (noKeySupported)
            {
                return resultMetas;
            }

            foreach (var key in keys)
            {
                if (resultMetas.ContainsKey(key)) continue;
                switch (key)
                {
                    case SupportedMetadataKeys.ItemName:
                        resultMetas.Add(key, fileObject.Name);
                        break;
                    case SupportedMetadataKeys.ItemModified:
                        // Modified and Length are turned into strings using the current culture's
                        // format.
                        resultMetas.Add(key, fileObject.Modified.ToString());
                        break;
                    case SupportedMetadataKeys.ItemSize:
                        resultMetas.Add(key, fileObject.Length.ToString());
                        break;
                    case SupportedMetadataKeys.ItemType:
                        resultMetas.Add(key, fileObject.GetPropertyValue(GoogleDriveContentProp.PropType));
                        break;
                    default:
                        // Image and description keys fall through to here; they are read from the
                        // raw JSON kept on the entry.
                        var jProperties = fileObject.GetPropertyValueInGenericType(GoogleDriveContentProp.PropJsonProperties) as JObject;
                        if (jProperties != null)
                        {
                            if (key == SupportedMetadataKeys.ImageWidth || key == SupportedMetadataKeys.ImageHeight)
                            {
                                if (jProperties["imageMediaMetadata"] != null)
                                {
                                    if (key == SupportedMetadataKeys.ImageWidth)
                                    {
                                        resultMetas.Add(key, jProperties["imageMediaMetadata"]["width"].ToString());
                                    }
                                    else if(key == SupportedMetadataKeys.ImageHeight)
                                    {
                                        resultMetas.Add(key, jProperties["imageMediaMetadata"]["height"].ToString());
                                    }
                                }
                            }
                            else if (key == SupportedMetadataKeys.ItemDescription)
                            {
                                if (jProperties["description"] != null)
                                {
                                    resultMetas.Add(key, jProperties["description"].Value<string>());
                                }
                                else
                                {
                                    resultMetas.Add(key,
                                                    new SharpBoxException(
                                                        SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                        new ArgumentException("Entry has no description value"), key));
                                }
                            }
                        }

                        break;
                }
            }
            return resultMetas;
        }

        /// <summary>
        /// No account key is writable: every key comes back as an error object, either not
        /// supported or read-only, and nothing is sent to the service.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session,
                                                               Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> resultMetas = new Dictionary<string, object>();
            foreach (var key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session).Contains(key))
                {
                    resultMetas.Add(key,
                                    new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                          new ArgumentException("Invalid metadata key"), key));
                }
                else
                {
                    resultMetas.Add(key,
                                    new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                                                          new NotSupportedException("The metadata key is read only"),
                                                          key));
                }
            }
            return resultMetas;
        }

        /// <summary>
        /// Checks all keys before changing anything, then applies the writable ones: ItemName
        /// renames the item and ItemDescription sends a description update, while read-only keys
        /// get error objects. Successful writes add no entry, so an empty result means every key
        /// was applied. Example: {ItemName: "b.txt", ItemSize: "5"} renames the item and returns
        /// {ItemSize: read-only error}.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session,
                                                               ICloudFileSystemEntry fileObject,
                                                               Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> resultMetas = new Dictionary<string, object>();
            
            // Test wether the key is supported 
            bool noKeySupported = true;
            foreach (var key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                {
                    resultMetas.Add(key,
                                    new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                          new ArgumentException("Invalid metadata key"), key));
                }
                else
                {
                    noKeySupported = false;
                }
            }

            if (noKeySupported)
            {
                return resultMetas;
            }

            foreach (var key in keyvalueDict.Keys)
            {
                if (resultMetas.ContainsKey(key))
                    continue;

                var value = keyvalueDict[key];
                switch (key)
                {
                    case SupportedMetadataKeys.ItemName:
                        // A failed rename is thrown, not recorded in the result.
                        RenameResource(session, fileObject, value);
                        break;

                    case SupportedMetadataKeys.ItemModified:
                    case SupportedMetadataKeys.ItemSize:
                    case SupportedMetadataKeys.ItemType:
                    case SupportedMetadataKeys.ImageHeight:
                    case SupportedMetadataKeys.ImageWidth:
                        resultMetas.Add(key,
                                        new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                                                              new NotSupportedException(
                                                                  "The metadata key is read only"), key));
                        break;

                    case SupportedMetadataKeys.ItemDescription:
                        // Only the description field is sent, as {"description": value}; the
                        // returned model is then applied to the entry.
                        JObject jDesp = new JObject();
                        jDesp.Add("description", value);
                        GoogleDriveContentModel resultModel = GoogleDriveContentHelper.SetMetadataOfFile(session, fileObject, jDesp);
                        GoogleDriveContentHelper.UpdateFSEntryFromContentModel(fileObject, resultModel, this, session);
                        break;

                    default:
                        resultMetas.Add(key,
                                        new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport,
                                                              new ArgumentException("Invalid metadata key"), key));
                        break;
                }
            }
            return resultMetas;
        }
    }
}
