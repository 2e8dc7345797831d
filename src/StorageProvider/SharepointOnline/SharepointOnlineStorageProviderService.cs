using AppLimit.CloudComputing.SharpBox.Common;
using AppLimit.CloudComputing.SharpBox.Exceptions;

using System;
using System.Collections.Generic;
using System.IO;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using System.Xml;
using AppLimit.CloudComputing.SharpBox.Common.Net;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    /// <summary>
    /// Storage provider service for a SharePoint document library. Every public operation wraps
    /// failures with ExceptionParser.GetSharpBoxException, so callers see a SharpBox exception
    /// carrying the operation name, the item name and the service URL.
    /// </summary>
    internal class SharepointOnlineStorageProviderService:GenericStorageProviderService
    {
        #region Authentication
        /// <summary>
        /// This method verfiy if the token is o expected token
        /// for the provider
        /// </summary>
        /// <param name="token">Token which should be verified</param>
        /// <returns>True if the token is allowed for the provider, false if not</returns>
        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            // Only tokens that are also System.Net.ICredentials are accepted, because the session
            // passes them on as network credentials.
            return token is System.Net.ICredentials;
        }

        /// <summary>
        /// This method create a session object for the user
        /// </summary>
        /// <param name="token">The credential token which allow access to the SharePoint site</param>
        /// <returns>A fresh session instance</returns>
        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            try
            {

                // The SPService is built before the casts below. Those casts use "as", so a token
                // or configuration of another type reaches the session as null instead of failing
                // here.
                SPService spService = new SPService(token,configuration);
                GenericNetworkCredentials sharepointcredentials = token as GenericNetworkCredentials;
                SharepointOnlineConfiguration spConfig = configuration as SharepointOnlineConfiguration;
                // The session is complete before the two checks that follow. The URL check and the
                // root lookup both run through it.
                SharepointOnlineStorageProviderSession session = new SharepointOnlineStorageProviderSession(sharepointcredentials, spConfig, this, spService);
                //check if the Url is valid
                session.SPSrv.GetListService();

                // create the session
                if (RequestResource(session, "/", null) != null) {
                    return session;
                }
                else {
                    // A null root entry counts as a failed login. The catch below wraps this
                    // exception like any other.
                    throw new Exception("Failed to get a session");
                }

            }
            catch (Exception exc)
            {
                // Uses configuration directly because no session exists yet. A null configuration
                // makes this line itself throw.
                throw ExceptionParser.GetSharpBoxException(exc,"create session","root",configuration.ServiceLocator.ToString());
            }
        }
        #endregion
        #region Resources methods

        /// <summary>
        /// This method request a file system entry over the SharePoint provider
        /// </summary>
        /// <param name="session">The user credentials token in form of a session</param>
        /// <param name="Name">The name of the resource</param>
        /// <returns>An File object of the resource</returns>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            try
            {
                // There are two lookup modes. With a parent, the parent folder is listed and Name
                // is matched among its children. Without a parent, Name is turned straight into a
                // path.
                BaseFileEntry entry = null;
                SharepointOnlineContentModel content;
                ICloudFileSystemEntry listService;
                SharepointOnlineConfiguration spConfig = session.ServiceConfiguration as SharepointOnlineConfiguration;
                //List the parent and try to get the resource by name
                if (parent != null)
                {
                    // The empty name makes this the path of the parent itself. Its children then
                    // come from the listing below.
                    string path = SharepointOnlineContentHelper.GenerateRelativePath(parent, "", spConfig.IsOneDriveForBusinessSite);
                    listService = SharepointOnlineContentHelper.RetrieveContainerList(parent, session);
                    content = SharepointOnlineContentHelper.BuildContentModel(path, this, session, listService);

                    foreach (SharepointOnlineContentModel child in content.Children)
                    {
                        // String.Compare with no options is culture-sensitive and case-sensitive,
                        // so "Doc.txt" does not match "doc.txt".
                        if (String.Compare(child.Name, Name) == 0)
                        {
                            //convert to a sharpbox item
                            entry = SharepointOnlineContentHelper.BuildFSEntryFromContentModel(child, this, session);
                            //attach its parent
                            if (entry != null)
                            {
                                // The parent is set by hand because an entry built from a content
                                // model does not know its parent folder.
                                entry.Parent = parent;
                            }
                            return entry;
                        }
                    }
                    //if no success throw error
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, new FileNotFoundException("Cannot find resource with this name"), Name);
                }
                else {

                    // With a null parent, Name is taken as a path from the library root.
                    // CreateSession relies on this by passing "/".
                    content = SharepointOnlineContentHelper.BuildContentModel(SharepointOnlineContentHelper.GenerateRelativePath(parent, Name, spConfig.IsOneDriveForBusinessSite), this, session, null);
                    entry = SharepointOnlineContentHelper.BuildFSEntryFromContentModel(content, this, session);
                    return entry;
                }
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "request resource",Name ,session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// This method refresh a storage resource 
        /// </summary>
        /// <param name="resource">The file system element to refresh, if this element is a FILE, the method doesn't do anything</param>
        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {

            try
            {
                //if it is a file, all done
                if (!(resource is ICloudDirectoryEntry))
                {
                    // Files have no children to reload, so only directory entries are fetched
                    // again.
                    return;
                }
                ICloudFileSystemEntry listService;
                SharepointOnlineConfiguration spConfig = session.ServiceConfiguration as SharepointOnlineConfiguration;
                string path = SharepointOnlineContentHelper.GenerateRelativePath(resource, "", spConfig.IsOneDriveForBusinessSite);
                listService = SharepointOnlineContentHelper.RetrieveContainerList(resource, session);
                SharepointOnlineContentModel content = SharepointOnlineContentHelper.BuildContentModel(path, this, session, listService);
                // The existing entry object is updated in place, so references the caller holds
                // stay valid.
                SharepointOnlineContentHelper.UpdateFSEntryFromContentModel(resource, content, this, session);
                
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "refresh resource", resource.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }

        }

        /// <summary>
        /// This function creates an directory entry
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent)
        {

            try
            {
                SharepointOnlineContentModel contentFolder = SharepointOnlineContentHelper.CreateFolder(session, Name, parent);
                BaseFileEntry entry = SharepointOnlineContentHelper.BuildFSEntryFromContentModel(contentFolder, this, session);
                //Parent need to be set manually
                entry.Parent = parent;
                return entry;
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "create resource", Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// This function delete a resource from the cloud
        /// </summary>
        /// <param name="session"></param>
        /// <param name="entry"></param>
        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {

            try
            {
                SharepointOnlineContentHelper.DeleteItem(session, entry);
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "delete resource", entry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }

        }

        /// <summary>
        /// A move is a copy followed by a delete. If the delete fails, the copy stays in newParent
        /// and the exception is still thrown.
        /// </summary>
        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            try
            {
                SharepointOnlineContentHelper.CopyItem(session, fsentry, newParent, this,fsentry.Name);
                SharepointOnlineContentHelper.DeleteItem(session, fsentry);
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "move resource", fsentry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// Keeps the same name, so a copy into the source folder collides with the original.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            try
            {
                // Any exception is wrapped twice: once by the overload and once by the catch
                // below.
                return CopyResource(session, fsentry, newParent, fsentry.Name);
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "copy resource", fsentry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// On success the copy is also added to the cached child list of newParent, so the folder
        /// shows it without a refresh.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName)
        {
            try
            {
                ICloudFileSystemEntry copyElement = SharepointOnlineContentHelper.CopyItem(session, fsentry, newParent, this, newName);
                if (copyElement == null) {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Failed to copy item"), null);
                }
                if (newParent != null)
                {
                    if (newParent != null)
                    {
                        (newParent as BaseDirectoryEntry).AddChild(copyElement as BaseFileEntry);
                    }
                }
                return copyElement;
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "copy resource", fsentry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// This method renames a file system element in the cloud storage
        /// </summary>
        /// <param name="session">The user credentials token in form of a session</param>
        /// <param name="fsentry">The object which should be renamed</param>
        /// <param name="newName">The new name for the object</param>
        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            try
            {
                SharepointOnlineContentHelper.RenameItem(fsentry, newName, this, session);
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "rename resource", fsentry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        #endregion
        #region Transfer methods

        /// <summary>
        /// This method downloads the content of an resource as a data 
        /// stream object
        /// </summary>
        /// <param name="fileSystemEntry">The element which should be downloaded</param>
        /// <returns>Data stream object of the resource</returns>
        public override System.IO.Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            try
            {
                return SharepointOnlineContentHelper.CreateDownloadStream(fileSystemEntry, session);
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "download resource", fileSystemEntry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// Callers must use UploadResourceContent instead, which sends the whole stream in one
        /// call.
        /// </summary>
        public override System.IO.Stream CreateUploadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, long uploadSize)
        {
            throw new NotSupportedException("Upload streams are not supported by this provider");
        }

        /// <summary>
        /// This method upload the content of an stream object in a resource and 
        /// creates the resource while doing that. Be sure that you dispose the 
        /// stream properly, since we are not able to detect end of stream operations
        /// </summary>
        /// <param name="fileSystemEntry">The target file system object</param>
        /// <param name="targetDataStream">The source datastream</param>
        public override void UploadResourceContent(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, System.IO.Stream targetDataStream, FileOperationProgressChanged progressCallback, object progressContext)
        {
            try
            {
                
                // The start time is taken before the first callback, so the time spent in the
                // callback counts towards the rate.
                DateTime uploadStart = DateTime.Now;
                FileDataTransferEventArgs argsProgress = null;
                if (progressCallback != null) {
                    argsProgress = new FileDataTransferEventArgs();
                    argsProgress.CurrentBytes = 0L;
                    // Length requires a seekable stream. A non-seekable one throws here, and that
                    // happens only when a callback is given.
                    argsProgress.TotalBytes = targetDataStream.Length;
                    argsProgress.PercentageProgress = 0;
                    // Only two progress events are raised: one at 0 percent here and one at 100
                    // percent after the upload. There are no intermediate values.
                    progressCallback(this, argsProgress);
                }
                SharepointOnlineConfiguration config = session.ServiceConfiguration as SharepointOnlineConfiguration;
                //Upload file
                SharepointOnlineContentHelper.UploadFileStream(targetDataStream, fileSystemEntry, this, session, config.ServiceLocator.ToString());
                //Update progress
                if (progressCallback != null)
                {
                    DateTime uploadEnd = DateTime.Now;
                    argsProgress.CurrentBytes = targetDataStream.Length;
                    argsProgress.TotalBytes = targetDataStream.Length;
                    argsProgress.PercentageProgress = 100;
                    double uploadSeconds = TimeSpan.FromTicks(uploadEnd.Ticks - uploadStart.Ticks).TotalSeconds;
                    // The rate is in kilobits per second. For example, 2,000,000 bytes in 4 s
                    // gives 2,000,000 × 8 / 1000 / 4 = 4000. An upload timed at zero seconds gives
                    // Infinity.
                    argsProgress.TransferRateTotal = (float)(targetDataStream.Length * 8f / 1000f / uploadSeconds);
                    progressCallback(this, argsProgress);
                }
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "upload resource", fileSystemEntry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        /// <summary>
        /// This method is called if you are using an stream returned by 
        /// FileSystemObject.GetDataTransferAccessor().OpenStream(). This allows to implement
        /// an notify if data changed or not
        /// </summary>
        /// <param name="fileSystemEntry">The file system element </param>
        /// <param name="transferDirection">The tranfer direction which was used for open the stream</param>
        public override void CommitStreamOperation(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection Direction, System.IO.Stream NotDisposedStream)
        {
            // Nothing is done here because uploads are sent in full by UploadResourceContent.
            return;
        }

        #endregion
        #region Metadata methods

        /// <summary>
        /// Get the list of the metadata keys supported by the user profile
        /// 
        /// The key can be retrived or set, but may be not all key are supported by a specific cloud service
        /// </summary>
        /// <param name="session">The session object</param>
        /// <returns>a list of supoorted metadata keys</returns>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            // These are user-profile keys only. Item keys are listed by the overload that takes a
            // file object.
            return new List<string>(new string[] {
                "UserName",
                "UserEmailAddress"
            });
        }

        /// <summary>
        /// Get the list of the metadata keys supported by specified file entry object
        /// 
        /// The key can be retrived or set, but may be not all key are supported by a specific cloud service
        /// </summary>
        /// <param name="session">The session object</param>
        /// <param name="fileObject">The file system object</param>
        /// <returns>a list of supoorted metadata keys</returns>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileObject)
        {
            try
            {
                // These four built-in keys always come first. The visible library columns are
                // appended after them.
                List<string> keyList = new List<string>(new string[] {
                "ItemName",
                "ItemModified",
                "ItemSize",
                "ItemType"
                });
                List<SPColumn> Columns = SharepointOnlineContentHelper.RetrieveContainerList(fileObject, session).GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) as List<SPColumn>;
                if (Columns != null)
                {
                    foreach (SPColumn col in Columns)
                    {
                        if (!col.Hidden)
                        {
                            // Column names are stored XML-encoded. For example, "My_x0020_Col"
                            // decodes to "My Col", which is the form callers pass in.
                            string colName = XmlConvert.DecodeName(col.ColumnName);
                            keyList.Add(colName);
                        }
                    }
                }
                return keyList;
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "get metadata list",fileObject.Name,session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }
        #region Get Metadata

        /// <summary>
        /// Get a matadata value related to the filled token with this cloud service provider
        /// </summary>
        /// <param name="session">The session token</param>
        /// <param name="keys">The key who should be retrieved from the cloud service provider</param>
        /// <returns>Returns the metadata value belonges to the metadata key specified in the keys paramater</returns>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
                // Every key gets an entry in the result. Unsupported keys get an exception object
                // as their value instead of an exception being thrown.
                Dictionary<string, object> result = new Dictionary<string, object>();

                // validate metadata key support
                bool noKeySupported = true;
                foreach (string sKey in keys)
                {
                    // noKeySupported stays true only when no key is supported. That lets the
                    // method return early without asking the server for the user.
                    if (!GetSupportedMetadataList(session).Contains(sKey))
                        result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), sKey));
                    else
                        noKeySupported = false;
                }

                if (noKeySupported)
                    return result;
                
                // The user data is fetched once for all keys. If this call fails, the exception
                // escapes, because this method has no outer catch.
                XmlNode response = SharepointOnlineContentHelper.GetMetadataOfUser(session);
                foreach (string sKey in keys)
                {
                    if (result.ContainsKey(sKey)) continue;
                    try
                    {

                        switch (sKey)
                        {
                            case "UserName":
                                if (response.ChildNodes[0].Attributes["DisplayName"] != null)
                                    result.Add(sKey, response.ChildNodes[0].Attributes["DisplayName"].Value);
                                else
                                    result.Add(sKey, "");
                                break;
                            case "UserEmailAddress":
                                if (response.ChildNodes[0].Attributes["Email"] != null)
                                    result.Add(sKey, response.ChildNodes[0].Attributes["Email"].Value);
                                else
                                    result.Add(sKey, "");
                                break;
                            default:
                                // A supported key that has no case here gets an empty string.
                                result.Add(sKey, "");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Add(sKey, ExceptionParser.GetSharpBoxException(ex, "get metadata", "", session.ServiceConfiguration.ServiceLocator.ToString()));
                    }
                }
                return result;
        }

        /// <summary>
        /// Get a matadata value related to a SharpBox file system object - e.g. a file or a directory.
        /// </summary>
        /// <param name="session">The session token</param>
        /// <param name="fileObject">A file system object - e.g. a file or a folder</param>
        /// <param name="keys">The key who should be retrieved from the file system object</param>
        /// <returns>Returns the metadata value belonges to the metadata key specified in the keys paramater</returns>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, List<string> keys)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // validate metadata key support
            bool noKeySupported = true;
            foreach (string sKey in keys)
            {
                // The supported list is read again for every key, and each read lists the
                // container's columns.
                if (!GetSupportedMetadataList(session, fileObject).Contains(sKey))
                    result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), sKey));
                else
                    noKeySupported = false;
            }
            if (noKeySupported)
                return result;

            foreach (string sKey in keys)
            {
                if (result.ContainsKey(sKey)) continue;
                try
                {
                    switch (sKey)
                    {
                        case "ItemName":
                            result.Add(sKey, fileObject.Name);
                            break;
                        case "ItemModified":
                            result.Add(sKey, fileObject.Modified.ToString());
                            break;
                        case "ItemSize":
                            result.Add(sKey, fileObject.Length.ToString());
                            break;
                        case "ItemType":
                            result.Add(sKey, fileObject.GetPropertyValue(SharepointOnlineContentProp.PropType));
                            break;
                        default:
                            // A custom column is read from the item's XML, using the encoded
                            // column name with the "ows_" prefix.
                            string key = HttpUtilityEx.SPXmlEncode(sKey);
                            //attribute in SP media start with ows_
                            key = "ows_" + key;

                            XmlNode info = fileObject.GetPropertyValueInGenericType(SharepointOnlineContentProp.PropXml) as XmlNode;

                            if (info != null)
                            {
                                // If the item XML lacks this attribute, the indexer returns null.
                                // The resulting exception is stored as the value for this key.
                                result.Add(sKey, info.Attributes[key].Value);
                                break;
                            }

                            result.Add(sKey, "");
                            break;

                    }
                }
                catch (Exception ex)
                {
                    result.Add(sKey, ExceptionParser.GetSharpBoxException(ex, "get metadata", fileObject.Name, session.ServiceConfiguration.ServiceLocator.ToString()));
                }
            }
            return result;
        }
        #endregion
        #region Set Metadata

        /// <summary>
        /// Not supported yet. Right now the provider allows no changes in user profiles.
        /// </summary>
        /// <param name="session">The session token</param>
        /// <param name="keyvalueDict">A key value dictionary of elements who should be changend</param>
        /// <returns>returns a  key value dictionary which contains a set of errors - if may be occured</returns>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            foreach (string sKey in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session).Contains(sKey))
                    result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), sKey));
                else
                    result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, new NotSupportedException("The metadata key is read only"), sKey));
            }
            return result;
        }


        /// <summary>
        /// Changes the metadata of a file or folder. The name can be changed, modification date, size and type are read only.
        /// </summary>
        /// <param name="session">The session token</param>
        /// <param name="fileObject">The file system object</param>
        /// <param name="keyvalueDict">A key value dicitionary of metadata elements</param>
        /// <returns>returns a  key value dictionary which contains a set of errors - if may be occured</returns>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, Dictionary<string, string> keyvalueDict)
        {
            // Same validation as in GetMetaData. noKeySupported is true only if none of the keys
            // is supported.
            Dictionary<string, object> result = new Dictionary<string, object>();
            // validate metadata key support
            bool noKeySupported = true;
            foreach (string sKey in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(sKey))
                    result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), sKey));
                else
                    noKeySupported = false;
            }
            if (noKeySupported)
                return result;

            foreach (string sKey in keyvalueDict.Keys)
            {
                if (result.ContainsKey(sKey)) continue;
                string value = keyvalueDict[sKey];
                try
                {
                    switch (sKey)
                    {
                        case "ItemName":
                            // A rename succeeds without adding an entry to the result. The result
                            // holds only errors.
                            RenameResource(session, fileObject, value);
                            break;
                        case "ItemModified":
                        case "ItemSize":
                        case "ItemType":
                            result.Add(sKey, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, new ArgumentException("Metadata key is read only"), sKey));
                            break;
                        default:

                            List<SPColumn> Columns = SharepointOnlineContentHelper.RetrieveContainerList(fileObject, session).GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) as List<SPColumn>;
                            if (Columns == null)
                                break;

                            foreach (SPColumn thisColumn in Columns)
                            {
                                // A taxonomy column also needs its companion field, whose display
                                // name is the column name plus "_0". That field is updated
                                // together with the value.
                                if (thisColumn.ColumnName == HttpUtilityEx.SPXmlEncode(sKey) && thisColumn is SPTaxonomyColumn)
                                {
                                    SPColumn hiddenColumn = null;
                                    foreach (SPColumn hColumn in Columns)
                                    {
                                        if (hColumn.DisplayName == thisColumn.ColumnName + "_0")
                                        {
                                            hiddenColumn = hColumn;
                                            break;
                                        }
                                    }
                                    SPTaxonomyColumn taxColumn = (thisColumn as SPTaxonomyColumn);
                                    // The value is split on ";#". valueParts[1] is the second part,
                                    // so a value with fewer than two parts throws here. That
                                    // exception is stored as the result for this key.
                                    string[] valueParts = value.Split(new string[] { ";#" }, StringSplitOptions.RemoveEmptyEntries);
                                    // If no "_0" column exists, hiddenColumn is null and this line
                                    // throws.
                                    SharepointOnlineContentHelper.UpdateItem(fileObject, this, session, new object[] { HttpUtilityEx.SPXmlEncode(sKey), value, HttpUtilityEx.SPXmlEncode(hiddenColumn.ColumnName), taxColumn.GetValueForInternalField(valueParts[1]) });
                                    break;
                                }
                            }
                            //run cloud update call
                            SharepointOnlineContentHelper.UpdateItem(fileObject, this, session, new object[] { HttpUtilityEx.SPXmlEncode(sKey), value });
                            break;
                    }
                }
                catch (Exception ex)
                {
                    result.Add(sKey, ExceptionParser.GetSharpBoxException(ex, "Set Metadata", fileObject.Name, session.ServiceConfiguration.ServiceLocator.ToString()));
                }
            }

            return result;
        }
        #endregion
        #region Get Metadata Type Value
        public override List<string> GetMetaDataSupportedValues(IStorageProviderSession session, ICloudFileSystemEntry fileObject, string key)
        {
            try
            {
                switch (key)
                {
                    case "ItemName":
                        // ItemName accepts any text, so an empty list means there is no fixed set
                        // of choices.
                        return new List<string>();
                    case "ItemModified":
                    case "ItemSize":
                    case "ItemType":
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, new ArgumentException("The metadata key is read only"), key);
                }

                // A key passes if either list supports it, so user keys get through. They then
                // match no column and the method returns null.
                if (!GetSupportedMetadataList(session, fileObject).Contains(key) && !GetSupportedMetadataList(session).Contains(key))
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key);

                List<SPColumn> Columns = SharepointOnlineContentHelper.RetrieveContainerList(fileObject, session).GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) as List<SPColumn>;

                // Unlike GetSupportedMetadataList, there is no null check on Columns here.
                foreach (SPColumn thisColumn in Columns)
                {
                    if (thisColumn.ColumnName == HttpUtilityEx.SPXmlEncode(key))
                    {
                        return thisColumn.GetSupportedValues();
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                throw ExceptionParser.GetSharpBoxException(exc, "get metadata", "", session.ServiceConfiguration.ServiceLocator.ToString());
            }

        }

        public override string GetMetaDataType(IStorageProviderSession session, ICloudFileSystemEntry fileObject, string key)
        {
            try {
                if (key == "ItemName" ||
                key == "ItemModified" ||
                key == "ItemSize" ||
                key == "ItemType")
                {
                    // The four built-in keys are always reported as text, even though ItemSize and
                    // ItemModified are numbers and dates.
                    return "Text";
                }

                if (!GetSupportedMetadataList(session, fileObject).Contains(key) && !GetSupportedMetadataList(session).Contains(key))
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new ArgumentException("Invalid metadata key"), key);

                List<SPColumn> Columns = SharepointOnlineContentHelper.RetrieveContainerList(fileObject, session).GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) as List<SPColumn>;

                foreach (SPColumn thisColumn in Columns)
                {
                    if (thisColumn.ColumnName == HttpUtilityEx.SPXmlEncode(key))
                    {
                        return thisColumn.Type.ToString();
                    }
                }
                // A supported key with no matching column, such as a user key, falls back to
                // "Text".
                return "Text";
            }
            catch (Exception exc) {
                throw ExceptionParser.GetSharpBoxException(exc, "get metadata", fileObject.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }

        }
        #endregion
        #endregion

    }
}
