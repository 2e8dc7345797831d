/*
 * Bridges SharePoint Online's SOAP list, copy, user-group and taxonomy services to SharpBox
 * file-system entries, so that folders and files can be created, deleted, renamed, copied,
 * uploaded, downloaded and enumerated. Each operation gets a service proxy from the session's
 * SPSrv, sends a CAML batch or query, and parses the XML reply into SharepointOnlineContentModel
 * objects with ParseXmlNodeToList and ParseXmlNodeToItem. UpdateFSEntryFromContentModel and
 * BuildFSEntryFromContentModel then copy those models into the property bags of BaseDirectoryEntry
 * and BaseFileEntry objects. Item operations first walk up the Parent chain to the owning list
 * with RetrieveContainerList, which also caches that list's column metadata on the entry. Batch
 * replies are checked against SUCCESS, and failures become SharpBoxException through
 * GetSharpBoxException or GetSharpBoxExceptionFromErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using System.Xml;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using System.Web;
using System.Security;
using System.Xml.Serialization;
using System.IO;
using AppLimit.CloudComputing.SharpBox.SharepointCopyService;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    class SharepointOnlineContentHelper
    {
        /// <summary>
        /// Result codes as text, compared with the ErrorCode text of UpdateListItems replies;
        /// SUCCESS gates every batch result here, and LIST_DOES_NOT_EXIST is matched against SOAP
        /// fault details in UpdateItem.
        /// </summary>
        internal const string SUCCESS = "0x00000000";
        internal const string LIST_DOES_NOT_EXIST = "0x82000006";
        internal const string FOLDER_EXISTS = "0x8107090d";
        internal const string ITEM_NOT_EXIST = "0x81020016";
        internal const string INVALID_FILE_NAME = "0x81020073";
        internal const string CANNOT_COMPLETE_ACTION = "0x80004005";
        internal const string ACCESS_DENIED = "0x80070005";
        internal const string ITEM_NAME_TOO_LONG = "0x800700ce";
        internal const string FILE_CHECKED_OUT = "0x80070021";

        /// <summary>
        /// Resolves the signed-in user's login by sending their user name as an e-mail address to
        /// GetUserLoginFromEmail; the session must be a SharepointOnlineStorageProviderSession
        /// whose SessionToken is GenericNetworkCredentials, or the casts yield null and the call
        /// fails.
        /// </summary>
        public static XmlNode GetMetadataOfUser(IStorageProviderSession session)
        {
            SharepointUserGroupService.UserGroup ug = (session as SharepointOnlineStorageProviderSession).SPSrv.GetUserGroupService();
            GenericNetworkCredentials gnc = session.SessionToken as GenericNetworkCredentials;
            XmlNode node = new XmlDocument().CreateNode(XmlNodeType.Element, "Users", "");
            // The user name is escaped before it goes into the attribute, so a quote or ampersand
            // in it can't break the Users XML.
            node.InnerXml = "<User Email='" + SecurityElement.Escape(gnc.UserName) + "'/>";
            return ug.GetUserLoginFromEmail(node);
        }

        //SharepointSPListItem:
        #region Method impletation for Item == ICloudFileSystemEntry

        public static SharepointOnlineContentModel CreateFolder(IStorageProviderSession session, string newFolderName, ICloudDirectoryEntry parent)
        {
            SharepointOnlineStorageProviderSession spsession = session as SharepointOnlineStorageProviderSession;
            SharepointListService.Lists srv = spsession.SPSrv.GetListService();

            // Directly under the root only lists can exist, so creating a "folder" there adds a
            // new list and returns its model with the columns loaded; anywhere deeper, a folder
            // row is added to the owning list.
            if (parent.GetPropertyValue(SharepointOnlineContentProp.PropType) == SharepointOnlineContentType.Root)
            {
                // create a list
                SharepointOnlineContentModel newList = ParseXmlNodeToList(srv.AddList(newFolderName, "", 101), spsession.SPSrv.Site, session);
                // ParseXmlNodeToList returns null for hidden lists and for lists that aren't
                // document libraries, so the caller gets null rather than an exception in that
                // case.
                if (newList == null)
                {
                    return null;
                }
                newList.ListColumns = GetListColumns(newList.Id, session);
                return newList;
            }
            else
            {
                // The parent's root-folder path scopes the batch, so the new folder is created
                // inside the parent rather than at the top of the list; when the path is empty the
                // RootFolder attribute is left off and the list's top level is used.
                string parentFolderPath = parent.GetPropertyValue(SharepointOnlineContentProp.PropRootFolder);
                string containerListID = RetrieveContainerListID(parent, session);
                string method = "<Method ID='1' Cmd='New'><Field Name='ID'>New</Field><Field Name='FSObjType'>1</Field><Field Name='BaseName'>{0}</Field></Method>";
                // The folder name is XML-escaped before insertion; for example "A&B" becomes
                // "A&amp;B" inside the BaseName field.
                string fields = string.Format(method, SecurityElement.Escape(newFolderName));
                XmlDocument doc = new XmlDocument();
                XmlElement batch = doc.CreateElement("Batch");
                batch.SetAttribute("OnError", "Continue");
                if (!string.IsNullOrEmpty(parentFolderPath))
                {
                    batch.SetAttribute("RootFolder", parentFolderPath);
                }
                batch.InnerXml = fields;
                XmlNode result = srv.UpdateListItems(containerListID, batch);
                // check the return code is success or not. 
                if (result.FirstChild.FirstChild.InnerText == SUCCESS)
                {
                    XmlDocument doc2 = new XmlDocument();
                    doc2.LoadXml(result.OuterXml);
                    XmlNodeList item = doc2.GetElementsByTagName("z:row");
                    // The container list's model supplies the column list that ParseXmlNodeToItem
                    // uses to add any missing ows_ attributes to the returned row.
                    SharepointOnlineContentModel listCtx = GetContentModelFromFSEntry(RetrieveContainerList(parent, session));
                    foreach (XmlNode node in item)
                    {
                        // Only the first z:row is parsed; the method returns on it, and the null
                        // at the end is reached only when a successful reply carries no rows.
                        return ParseXmlNodeToItem(listCtx, node, session);
                    }
                }
                else
                {
                    throw GetSharpBoxException(result, "Create new folder", parent.Name);
                }

                return null;
            }
        }

        /// <summary>
        /// Action be called when deleting a item.
        /// </summary>
        /// <remarks>
        /// 1. Create a "Delete" batch, then posting it to SP. The batch include item's ID and item URL filter.
        /// 2. Check the response,if there is any errors, Throw them to top.
        /// </remarks>
        /// <param name="session"></param>
        /// <param name="entry"></param>
        public static void DeleteItem(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            // Lists are removed with DeleteList by ID, other items through a Delete batch on their
            // owning list; the root can never be deleted.
            SharepointListService.Lists srv = (session as SharepointOnlineStorageProviderSession).SPSrv.GetListService();
            string type = entry.GetPropertyValue(SharepointOnlineContentProp.PropType);
            // The container list is looked up before the type checks, but only for non-root
            // entries, since a root has no owning list.
            string listID = type == SharepointOnlineContentType.Root ? null : RetrieveContainerListID(entry, session);
            if (type == SharepointOnlineContentType.Root)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "Root cannot be deleted!", "delete root");
            }
            else if (type == SharepointOnlineContentType.List)
            {
                srv.DeleteList(entry.GetPropertyValue(SharepointOnlineContentProp.PropId));
            }
            else
            {
                string method = "<Method ID='1' Cmd='Delete'><Field Name='ID'>{0}</Field><Field Name='FileRef'>{1}</Field></Method>";
                // PropUrl holds an encoded absolute URL, so it is URL-decoded for FileRef and then
                // XML-escaped for the batch text.
                string url = HttpUtility.UrlDecode(entry.GetPropertyValue(SharepointOnlineContentProp.PropUrl));
                string itemid = entry.GetPropertyValue(SharepointOnlineContentProp.PropId);
                string fields = string.Format(method, itemid, SecurityElement.Escape(url));

                XmlDocument doc = new XmlDocument();
                XmlElement batch = doc.CreateElement("Batch");
                batch.SetAttribute("OnError", "Continue");
                batch.SetAttribute("ListVersion", "1");
                batch.InnerXml = fields;
                // OnError='Continue' makes SharePoint report the failure inside the result XML
                // instead of as a SOAP fault, which is why the ErrorCode text is checked next.
                XmlNode result = srv.UpdateListItems(listID, batch);
                // check the return code is success or not. 
                if (result.FirstChild.FirstChild.InnerText != SUCCESS)
                {
                    throw GetSharpBoxException(result, "Delete item", entry.Name);
                }
            }
        }

        /// <summary>
        /// update a sharepoint folder/item
        /// </summary>
        /// <param name="fsentry"></param>
        /// <param name="service"></param>
        /// <param name="session"></param>
        /// <param name="param">a series of update paramaters. like(p1,v1,p2,v2,p3,v3...)</param>
        /// <returns></returns>
        public static void UpdateItem(ICloudFileSystemEntry fsentry, IStorageProviderService service, IStorageProviderSession session, params object[] param)
        {
            // The params array holds name/value pairs. For a list only the first pair is used and
            // is sent as an attribute of a List element to UpdateList; for items and folders every
            // pair becomes a Field in an Update batch. The entry is then refreshed from the
            // server's reply.
            SharepointOnlineStorageProviderSession spsession = session as SharepointOnlineStorageProviderSession;
            SharepointListService.Lists srv = (session as SharepointOnlineStorageProviderSession).SPSrv.GetListService();
            string type = fsentry.GetPropertyValue(SharepointOnlineContentProp.PropType);
            string listID = type == SharepointOnlineContentType.Root ? null : RetrieveContainerListID(fsentry, session);
            if (type == SharepointOnlineContentType.Root)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "Root cannot be updated!", "update root");
            }
            else if (type == SharepointOnlineContentType.List)
            {
                string p1 = param[0] as string;
                string v1 = param[1] as string;
                XmlDocument doc = new XmlDocument();
                XmlNode xNode = doc.CreateNode(XmlNodeType.Element, "List", "");
                // The attribute is named after p1 and holds v1; for a rename this gives <List
                // Title='newName'/>.
                XmlAttribute newAttr = (XmlAttribute)doc.CreateNode(XmlNodeType.Attribute, p1, "");
                newAttr.Value = v1;
                xNode.Attributes.Append(newAttr);
                try
                {
                    // GetList is also called ahead of the update, so a missing list raises a
                    // SoapException before UpdateList is tried.
                    XmlAttribute version = srv.GetList(listID).Attributes["Version"];
                    XmlNode result = srv.UpdateList(listID, xNode, null, null, null, null);
                    XmlDocument doc2 = new XmlDocument();
                    doc2.LoadXml(result.OuterXml);
                    // The updated list comes back as ListProperties; the result has no error code
                    // of its own when no fields are changed.
                    XmlNode listProperties = doc2.GetElementsByTagName("ListProperties")[0];
                    if (listProperties != null)
                    {
                        SharepointOnlineContentModel list = ParseXmlNodeToList(listProperties, spsession.SPSrv.Site, session);
                        if (list == null)
                        {
                            return;
                        }
                        // The entry's name, URL, columns and children are replaced with those in
                        // the parsed reply.
                        UpdateFSEntryFromContentModel(fsentry, list, service, session);
                    }
                    else
                    {
                        throw GetSharpBoxException(result, "Update item", fsentry.Name);
                    }
                }
                catch (System.Web.Services.Protocols.SoapException spe)
                {
                    // Only a failed Title change gets special handling: when the fault detail has
                    // an errorcode node and its second child's text equals LIST_DOES_NOT_EXIST,
                    // the list is looked up by the new title v1 and the entry is refreshed from
                    // that list. Every other fault is rethrown.
                    if (p1 == "Title")
                    {
                        foreach (XmlNode node in spe.Detail.ChildNodes)
                        {
                            if (node.Name == "errorcode" && spe.Detail.ChildNodes[1].InnerText == LIST_DOES_NOT_EXIST)
                            {
                                SharepointOnlineContentModel list = BuildListModel(v1, session);
                                UpdateFSEntryFromContentModel(fsentry, list, service, session);
                                return;
                            }
                        }
                    }
                    throw spe;
                }
            }
            else
            {
                string methodTemplate = "<Method ID='1' Cmd='Update'>\r\n" +
                    "                    <Field Name='ID'>{0}</Field>";
                string url = fsentry.GetPropertyValue(SharepointOnlineContentProp.PropUrl);
                string itemid = fsentry.GetPropertyValue(SharepointOnlineContentProp.PropId);
                string updateString = string.Format(methodTemplate, itemid);
                // Pairs are read two at a time, so param must have an even length; an odd count
                // makes param[i + 1] throw IndexOutOfRangeException. Field names go in as given
                // and only values are escaped; ("BaseName", "a<b") gives <Field
                // Name='BaseName'>a&lt;b</Field>.
                for (int i = 0; i < param.Length; i += 2)
                {
                    string fieldTemplate = "<Field Name='{0}'>{1}</Field>";
                    string pi = param[i] as string;
                    string vi = param[i + 1] as string;
                    updateString += string.Format(fieldTemplate, pi, SecurityElement.Escape(vi));
                }
                updateString += "</Method>";

                XmlDocument doc = new XmlDocument();
                XmlElement batch = doc.CreateElement("Batch");
                batch.SetAttribute("OnError", "Continue");
                batch.InnerXml = updateString;
                XmlNode result = srv.UpdateListItems(listID, batch);
                if (result.FirstChild.FirstChild.InnerText == SUCCESS)
                {
                    XmlDocument doc2 = new XmlDocument();
                    doc2.LoadXml(result.OuterXml);
                    XmlNodeList item = doc2.GetElementsByTagName("z:row");
                    SharepointOnlineContentModel listCtx = GetContentModelFromFSEntry(RetrieveContainerList(fsentry, session));
                    // Each returned row refreshes the same fsentry, so after the loop the entry
                    // reflects the last row in the reply.
                    foreach (XmlNode node in item)
                    {
                        SharepointOnlineContentModel itemList = ParseXmlNodeToItem(listCtx, node, session);
                        UpdateFSEntryFromContentModel(fsentry, itemList, service, session);
                    }
                }
                else
                {
                    throw GetSharpBoxException(result, "Update item", fsentry.Name);
                }
            }
        }

        // for item
        public static void RenameItem(ICloudFileSystemEntry fsentry, string newName, IStorageProviderService service, IStorageProviderSession session)
        {
            // Lists are renamed by changing Title and other items by changing BaseName, which is
            // the file name without its extension.
            string type = fsentry.GetPropertyValue(SharepointOnlineContentProp.PropType);
            if (type == SharepointOnlineContentType.Root)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "Rename cannot cannot be renamed!", "Rename root");
            }
            else if (type == SharepointOnlineContentType.List)
            {
                UpdateItem(fsentry, service, session, "Title", newName);
            }
            else
            {
                bool folderStyle = false;
                bool newNameMatchExtension = false;
                // The current file name comes from the ows_LinkFilename attribute kept in the
                // entry's XML; if the attribute or the XML is absent, the exception is swallowed
                // and both flags stay false.
                XmlNode itemxml = fsentry.GetPropertyValueInGenericType(SharepointOnlineContentProp.PropXml) as XmlNode;
                try
                {
                    string extension = Path.GetExtension(itemxml.Attributes["ows_LinkFilename"].Value);
                    // A current name with no extension is treated as folder-style. In that case
                    // the local Name is set by hand after the update, so the entry shows the new
                    // name even though its properties came from the server's reply.
                    if (string.IsNullOrEmpty(extension))
                    {
                        folderStyle = true;
                    }
                    else if (extension.ToLower() == Path.GetExtension(newName).ToLower())
                    {
                        newNameMatchExtension = true;
                    }
                }
                catch
                {
                }
                //if new name match extension,just rename without extension
                if (newNameMatchExtension)
                {
                    newName = Path.GetFileNameWithoutExtension(newName);
                }

                UpdateItem(fsentry, service, session, "BaseName", newName);

                if (folderStyle)
                {
                    BaseDirectoryEntry dir = fsentry as BaseDirectoryEntry;
                    if (dir != null)
                    {
                        dir.Name = newName;
                    }
                    else
                    {
                        BaseFileEntry f = fsentry as BaseFileEntry;
                        if (f != null)
                        {
                            f.Name = newName;
                        }
                    }
                }
            }
        }

        //validate new item name to make sure it format valid
        private static void ValidateItemName(string Name)
        {
            // Rejects names with any of the listed characters by throwing
            // ErrorInvalidResourceName; "a:b" throws, "a-b" passes. A null name throws
            // NullReferenceException instead.
            if (Name.LastIndexOfAny(new char[] { '#', '%', '&', '*', ':', '<', '>', '?', '/', '{', '|', '}' }) != -1)
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResourceName, new Exception("The file or folder name " + Name + " contains invalid characters. Please use a different name. Common invalid characters include the following: # % & * : < > ? /  { | }"), Name);
        }

        public static ICloudFileSystemEntry CopyItem(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, IStorageProviderService service, string newName)
        {
            // Copies within the same site with CopyIntoItemsLocal and then reads the new item back
            // by name from the destination folder to build a fresh entry.
            SharepointCopyService.Copy copyService = (session as SharepointOnlineStorageProviderSession).SPSrv.GetCopyService();
            ValidateItemName(newName);
            string src = fsentry.GetPropertyValue(SharepointOnlineContentProp.PropUrl);
            // The destination is the new parent's URL plus "/" and the UTF-8 URL-encoded new name;
            // a parent of ".../Docs/sub" and name "a b.txt" give ".../Docs/sub/" followed by the
            // encoded name.
            string folderPath = newParent.GetPropertyValue(SharepointOnlineContentProp.PropUrl) + "/" + HttpUtilityEx.UrlEncodeUTF8(newName);
            string[] dest = new string[] { folderPath };
            CopyResult[] copyResults;
            uint result = copyService.CopyIntoItemsLocal(src, dest, out copyResults);
            // A zero return only means the call completed; per-item failures arrive in
            // copyResults, so the first result's ErrorMessage is checked as well.
            if (result == 0)
            {
                //if there is any error.
                if (copyResults.Length > 0 && !String.IsNullOrEmpty(copyResults[0].ErrorMessage))
                {
                    throw GetSharpBoxExceptionFromErrorCode(copyResults[0], "copy resource", fsentry.Name);
                }
                SharepointOnlineContentModel listCtx = GetContentModelFromFSEntry(RetrieveContainerList(newParent, session));
                // The new item is found by querying the parent folder for its BaseName; if no row
                // matches exactly, BuildSharepointOnlineItemModel throws ErrorInvalidResource.
                return BuildFSEntryFromContentModel(BuildSharepointOnlineItemModel(newName, newParent.GetPropertyValue(SharepointOnlineContentProp.PropUrl), listCtx, service, session), service, session);
            }
            else
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Copy failed, retCode = " + result), null);
            }
        }

        /// <summary>Method will be called when downloading a sharepoint item</summary>
        /// <remarks>
        /// 1. get the item url, and create a stream object.
        /// 2. return it.
        /// </remarks>
        /// <param name="entry">the sf entry that want to download</param>
        /// <returns>the stream object that can use for receiving the file stream</returns>
        public static Stream CreateDownloadStream(ICloudFileSystemEntry entry, IStorageProviderSession session)
        {
            // Only entries typed File can be downloaded; lists, folders and the root are refused
            // before any network call.
            if (entry.GetPropertyValue(SharepointOnlineContentProp.PropType) != SharepointOnlineContentType.File)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "This resource is not a downloadable type", "download folder");
            }
            string url = entry.GetPropertyValue(SharepointOnlineContentProp.PropUrl);
            return (session as SharepointOnlineStorageProviderSession).SPSrv.CreateDownloadStream(url);
        }

        //generate the full relative path from current of any items
        private string GenerateRelativeFolderPath(ICloudDirectoryEntry entry, string relativePath = null)
        {
            // Builds a slash-separated path of PropName values from this entry up to, but not
            // including, the parentless top entry; for a folder "b" inside "a" under the root it
            // returns "a/b", and for the top entry itself it returns relativePath unchanged.
            if (entry.Parent == null)
            {
                return relativePath;
            }
            string name = entry.GetPropertyValue(SharepointOnlineContentProp.PropName);
            if (string.IsNullOrEmpty(relativePath))
            {
                relativePath = name;
            }
            else
            {
                relativePath = name + "/" + relativePath;
            }
            return GenerateRelativeFolderPath(entry.Parent, relativePath);
        }

        /// <summary>Method will be called when uploading a sharepoint item</summary>
        /// <remarks>
        /// 1. use UploadDocument to stream the file and fill the item's property.
        /// 2. update some property of item refer to SP response.
        /// </remarks>
        /// <param name="localdataStream">the stream that want to upload to sharepoint</param>
        /// <param name="entry">the entry that stream from</param>
        public static void UploadFileStream(Stream targetDataStream, ICloudFileSystemEntry entry, IStorageProviderService service, IStorageProviderSession session, string siteAddress)
        {
            //if parent url is not found, find top list's url
            string parentFolderUrl = entry.Parent.GetPropertyValue(SharepointOnlineContentProp.PropUrl);
            SharepointCopyService.Copy copyService = (session as SharepointOnlineStorageProviderSession).SPSrv.GetCopyService();

            ValidateItemName(entry.Name);

            // When the parent has no URL, the owning list is loaded again by ID and its library
            // URL is used as the parent folder.
            if (string.IsNullOrEmpty(parentFolderUrl))
            {
                parentFolderUrl = BuildListModel(RetrieveContainerList(entry, session).ID, session).Url;
            }
            // The source URL passed to CopyIntoItems is this same destination path, so only the
            // supplied byte array provides the content.
            string folderPath = parentFolderUrl + "/" + HttpUtilityEx.UrlEncodeUTF8(entry.Name);
            // The whole stream is read into memory, so the stream must support Length; Read is
            // called until the buffer is full or the stream ends, since it may return fewer bytes.
            byte[] fileData = new byte[targetDataStream.Length];
            // Read may return fewer bytes than asked for, so it is called in a loop until the
            // buffer is full or the stream ends; the stream must report Length, because the buffer
            // is sized from it.
            int read = 0, count;
            while (read < fileData.Length && (count = targetDataStream.Read(fileData, read, fileData.Length - read)) > 0)
                read += count;
            string[] dest = new string[] { folderPath };
            List<FieldInformation> fieldValue = new List<FieldInformation>();
            FieldInformation fi = new FieldInformation();
            fi.DisplayName = "Title";
            fi.InternalName = "Title";
            fi.Type = FieldType.Text;
            fi.Value = entry.Name;
            fieldValue.Add(fi);

            FieldInformation[] information = fieldValue.ToArray();
            CopyResult[] copyResults;
            uint result = copyService.CopyIntoItems(folderPath, dest, information, fileData, out copyResults);
            if (result == 0)
            {
                //if error message is empty,that mean the file is uploaded successfuly
                if (String.IsNullOrEmpty(copyResults[0].ErrorMessage))
                {
                    // update the Xml property of the fsentry.
                    SharepointOnlineContentModel listCtx = GetContentModelFromFSEntry(RetrieveContainerList(entry, session));
                    // Reading the item back by name gives the server's ID, URLs and XML, which
                    // replace the entry's local properties.
                    SharepointOnlineContentModel itemModel = BuildSharepointOnlineItemModel(entry.Name, entry.Parent.GetPropertyValue(SharepointOnlineContentProp.PropUrl), listCtx, service, session);
                    UpdateFSEntryFromContentModel(entry, itemModel, service, session);
                }
                else
                {
                    //if error message is not empty,we need to know more details of why fails
                    throw GetSharpBoxExceptionFromErrorCode(copyResults[0], "upload resource", entry.Name);
                }
            }
            else
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Upload failed, retCode = " + result), null);
            }
        }

        #endregion

        //SharepointSPUtility:
        #region build content models

        public static SharepointOnlineContentModel BuildContentModel(string RelativePath, IStorageProviderService service, IStorageProviderSession session, ICloudFileSystemEntry listentry = null)
        {
            // The list model comes only from listentry, so a path with more than one segment needs
            // listentry; otherwise list stays null and reading list.Url throws.
            SharepointOnlineContentModel list = null;
            if (listentry != null)
            {
                list = GetContentModelFromFSEntry(listentry);
            }
            // "/" or a blank path maps to the root, whose children are the visible document
            // libraries.
            if (RelativePath == "/" || string.IsNullOrWhiteSpace(RelativePath))
            {
                // if the path is root, we display available list.
                return BuildRootModel(session as SharepointOnlineStorageProviderSession);
            }
            else
            {
                string[] folders = RelativePath.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (folders.Length == 0)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, "Path is empty", "build content");
                }
                string listName = folders[0];
                // A single segment names a list. When listentry is given, its ID is used instead
                // of the segment, so the lookup does not depend on the title.
                if (folders.Length == 1)
                {
                    // if the path has only one segment, it's must be a list.
                    if (listentry != null)
                    {
                        listName = listentry.GetPropertyValue(SharepointOnlineContentProp.PropId);
                    }
                    return BuildListModel(listName, session as SharepointOnlineStorageProviderSession);
                }
                else
                {
                    // Middle segments form the item's folder path; "/Docs/a/b/f.txt" splits into
                    // Docs, a, b and f.txt, giving itemFolder "/a/b", itemName "f.txt" and a
                    // parent path of the list URL plus "/a/b".
                    StringBuilder sb = new StringBuilder();
                    for (int i = 1; i < folders.Length - 1; i++)
                    {
                        sb.Append('/');
                        sb.Append(folders[i]);
                    }
                    string itemFolder = sb.ToString();
                    string itemName = folders[folders.Length - 1];
                    string parentFolderPath = list.Url.TrimEnd(new char[] { '/' }) + "/" + itemFolder.TrimStart(new char[] { '/' });
                    return BuildSharepointOnlineItemModel(itemName, parentFolderPath, list, service, session);
                }
            }
        }

        /// <summary>
        /// Finds a list by ID or by title, ignoring case, in the site's list collection, then loads
        /// its columns and one level of its items. It returns null when nothing matches, or when
        /// the first match is hidden or not a document library.
        /// </summary>
        public static SharepointOnlineContentModel BuildListModel(string ListID, IStorageProviderSession session)
        {
            SharepointOnlineStorageProviderSession spsession = session as SharepointOnlineStorageProviderSession;
            SharepointListService.Lists srv = spsession.SPSrv.GetListService();
            XmlNode xlists = srv.GetListCollection();
            SharepointOnlineContentModel list = null;
            // The loop stops at the first match, so with several equal titles the first one in the
            // collection wins.
            foreach (XmlNode xlist in xlists.ChildNodes)
            {
                // check title.
                if (xlist.Attributes["ID"].Value.ToLower() == ListID.ToLower() || xlist.Attributes["Title"].Value.ToLower() == ListID.ToLower())
                {
                    list = ParseXmlNodeToList(xlist, spsession.SPSrv.Site, session);
                    break;
                }
            }
            if (list == null)
            {
                return null;
            }
            list.ListColumns = GetListColumns(list.Id, session);
            RetrieveAllItemsInFolder(list, list, session);
            return list;
        }

        /// <summary>
        /// Queries the parent folder for rows whose BaseName equals itemname, keeps the last row
        /// whose Name matches exactly (case-sensitively), and throws ErrorInvalidResource when none
        /// does. The match then gets its direct children loaded.
        /// </summary>
        public static SharepointOnlineContentModel BuildSharepointOnlineItemModel(string itemname, string parentFolderpath, SharepointOnlineContentModel listModel, IStorageProviderService service, IStorageProviderSession session, bool retrievechildren = false)
        {
            SharepointOnlineContentModel itemModel = new SharepointOnlineContentModel();
            List<SharepointOnlineContentModel> models = RetrieveListItemFromSharepoint(parentFolderpath, listModel, session, itemname);
            SharepointOnlineContentModel model = null;
            foreach (SharepointOnlineContentModel item in models)
            {
                if (item.Name == itemname)
                {
                    model = item;
                }
            }
            if (model == null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, "Cannot find resource with this name!", itemname);
            }
            RetrieveAllItemsInFolder(listModel, model, session);
            return model;
        }

        #endregion //build content models

        #region FsEntry <-> ContentModels

        /// <summary>
        /// Takes a snapshot of an entry's properties as a model for use as list context. Children
        /// are not loaded, and ListColumns is filled only for entries typed List.
        /// </summary>
        public static SharepointOnlineContentModel GetContentModelFromFSEntry(ICloudFileSystemEntry fsEntry, bool needRetrieveChildren = true)
        {
            SharepointOnlineContentModel model = new SharepointOnlineContentModel();
            model.Name = fsEntry.Name;
            model.Id = fsEntry.GetPropertyValue(SharepointOnlineContentProp.PropId);
            model.Type = fsEntry.GetPropertyValue(SharepointOnlineContentProp.PropType);
            model.Url = fsEntry.GetPropertyValue(SharepointOnlineContentProp.PropUrl);
            model.RootFolder = fsEntry.GetPropertyValue(SharepointOnlineContentProp.PropRootFolder);
            if (model.Type == SharepointOnlineContentType.List)
            {
                model.ListColumns = fsEntry.GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) as List<SPColumn>;
            }
            model.Xml = fsEntry.GetPropertyValueInGenericType(SharepointOnlineContentProp.PropXml) as XmlNode;
            return model;
        }

        public static void UpdateFSEntryFromContentModel(ICloudFileSystemEntry fsEntry, SharepointOnlineContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            // Any non-File model is written to a directory entry and a File model to a file entry;
            // when the entry's runtime type doesn't match, nothing is changed.
            if (IsContentModelFolder(contentItem))
            {
                BaseDirectoryEntry folder = fsEntry as BaseDirectoryEntry;
                if (folder != null)
                {
                    folder.Name = contentItem.Name;
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropType, contentItem.Type);
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropId, contentItem.Id);
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropName, contentItem.Name);
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropUrl, contentItem.Url);
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropRootFolder, contentItem.RootFolder);
                    folder.SetPropertyValue(SharepointOnlineContentProp.PropIsDocumentLibrary, contentItem.IsDocumentLibrary);
                    if (contentItem.Type == SharepointOnlineContentType.List)
                    {
                        folder.SetPropertyValue(SharepointOnlineContentProp.PropColumns, contentItem.ListColumns);
                    }
                    if (contentItem.Xml != null)
                    {
                        folder.SetPropertyValue(SharepointOnlineContentProp.PropXml, contentItem.Xml);
                    }
                    // Children are cleared and rebuilt from the model every time, so the
                    // directory's child list always matches the last model applied. Each child
                    // gets the parent's column list.
                    folder.ClearChilds();
                    foreach (SharepointOnlineContentModel childContentItem in contentItem.Children)
                    {
                        BaseFileEntry childEntry = SharepointOnlineContentHelper.BuildFSEntryFromContentModel(childContentItem, service, session);
                        if (contentItem.ListColumns != null)
                        {
                            childEntry.SetPropertyValue(SharepointOnlineContentProp.PropColumns, contentItem.ListColumns);
                        }
                        folder.AddChild(childEntry);
                    }
                }
            }
            else
            {
                BaseFileEntry file = fsEntry as BaseFileEntry;
                if (file != null)
                {
                    file.Name = contentItem.Name;
                    file.SetPropertyValue(SharepointOnlineContentProp.PropType, contentItem.Type);
                    file.SetPropertyValue(SharepointOnlineContentProp.PropId, contentItem.Id);
                    file.SetPropertyValue(SharepointOnlineContentProp.PropName, contentItem.Name);
                    file.SetPropertyValue(SharepointOnlineContentProp.PropUrl, contentItem.Url);
                    file.SetPropertyValue(SharepointOnlineContentProp.PropRootFolder, contentItem.RootFolder);
                    if (contentItem.Xml != null)
                    {
                        file.SetPropertyValue(SharepointOnlineContentProp.PropXml, contentItem.Xml);
                    }
                }
            }
        }
        /// <summary>
        /// Creates a new directory or file entry for a model, with size and modified time taken
        /// from the model's XML, and then fills its properties through
        /// UpdateFSEntryFromContentModel.
        /// </summary>
        public static BaseFileEntry BuildFSEntryFromContentModel(SharepointOnlineContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            XmlNode xml = contentItem.Xml;
            // Without XML or a Modified attribute, the modified time falls back to the current
            // local time and the size to 0.
            DateTime modifytime = DateTime.Now;
            int fileSize = 0;
            if (xml != null)
            {
                if (xml.Attributes["Modified"] != null && !string.IsNullOrEmpty(xml.Attributes["Modified"].Value))
                {
                    // Modified must match "yyyyMMdd HH:mm:ss" exactly, e.g. "20240131 08:05:00",
                    // or ParseExact throws FormatException; ows_FileSizeDisplay must be a plain
                    // integer for int.Parse.
                    modifytime = DateTime.ParseExact(xml.Attributes["Modified"].Value, "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                if (xml.Attributes["ows_FileSizeDisplay"] != null && !string.IsNullOrEmpty(xml.Attributes["ows_FileSizeDisplay"].Value))
                {
                    fileSize = int.Parse(xml.Attributes["ows_FileSizeDisplay"].Value);
                }
            }
            BaseFileEntry file = null;
            if (IsContentModelFolder(contentItem))
            {
                file = new BaseDirectoryEntry(contentItem.Name, contentItem.Id, fileSize, modifytime, service, session);
            }
            else
            {
                file = new BaseFileEntry(contentItem.Name, contentItem.Id, fileSize, modifytime, service, session);
            }
            UpdateFSEntryFromContentModel(file, contentItem, service, session);
            return file;
        }

        /// <summary>
        /// Walks up Parent links to the first entry typed List and returns it, or null once the
        /// chain ends. The first time a list is found its columns are fetched and stored under
        /// PropColumns, so later lookups reuse them; only BaseDirectoryEntry instances can store
        /// them.
        /// </summary>
        public static ICloudFileSystemEntry RetrieveContainerList(ICloudFileSystemEntry entry, IStorageProviderSession session)
        {
            if (entry == null)
            {
                return null;
            }
            if (entry.GetPropertyValue(SharepointOnlineContentProp.PropType) == SharepointOnlineContentType.List)
            {
                if (entry.GetPropertyValueInGenericType(SharepointOnlineContentProp.PropColumns) == null)
                {
                    List<SPColumn> columns = GetListColumns(entry.ID, session);
                    BaseDirectoryEntry item = entry as BaseDirectoryEntry;
                    if (item != null)
                    {
                        item.SetPropertyValue(SharepointOnlineContentProp.PropColumns, columns);
                    }
                }
                return entry;
            }
            else
            {
                return RetrieveContainerList(entry.Parent, session);
            }
        }

        /// <summary>
        /// Throws NullReferenceException when the entry has no List ancestor, so callers must pass
        /// entries that sit inside a list.
        /// </summary>
        private static string RetrieveContainerListID(ICloudFileSystemEntry entry, IStorageProviderSession session)
        {
            return RetrieveContainerList(entry, session).GetPropertyValue(SharepointOnlineContentProp.PropId);
        }

        /// <summary>
        /// Root, List and Folder all count as folders here; only File does not.
        /// </summary>
        private static bool IsContentModelFolder(SharepointOnlineContentModel contentItem)
        {
            return contentItem.Type != SharepointOnlineContentType.File;
        }

        /// <summary>
        /// Turns one Field element of a list schema into an SPColumn subtype chosen by its Type
        /// attribute. Fields without Name or ColName, or not accepted by
        /// SPColumnHelper.IsColumnRequired, give null. Any exception, including XML or GUID parse
        /// failures, is logged and also gives null, so GetListColumns just skips that field.
        /// </summary>
        private static SPColumn GenerateColumn(XmlNode field, IStorageProviderSession session)
        {
            try
            {
                SharepointOnlineStorageProviderSession spsession = (session as SharepointOnlineStorageProviderSession);
                SharepointListService.Lists srv = spsession.SPSrv.GetListService();
                XmlAttribute name = field.Attributes["Name"];
                if (name != null)
                {
                    bool isColumnRequired = SPColumnHelper.IsColumnRequired(name.Value);
                    if (field.Attributes["ColName"] == null || !isColumnRequired)
                    {
                        return null;
                    }
                    SPColumnType type = SPColumnType.Text;
                    if (field.Attributes["Type"] != null)
                    {
                        // When the Type text is not an enum name, TryParse leaves the enum's
                        // default value in type, so the switch takes that member's branch.
                        Enum.TryParse<SPColumnType>(field.Attributes["Type"].Value, out type);
                    }
                    SPColumn column = null;
                    switch (type)
                    {
                        case SPColumnType.Number:
                            column = new SPNumberColumn();
                            SPNumberColumn numberColumn = column as SPNumberColumn;
                            if (field.Attributes["Max"] != null)
                            {
                                numberColumn.Max = double.Parse(field.Attributes["Max"].Value);
                            }
                            if (field.Attributes["Min"] != null)
                            {
                                numberColumn.Min = double.Parse(field.Attributes["Min"].Value);
                            }
                            break;
                        case SPColumnType.Choice:
                        case SPColumnType.MultiChoice:
                            column = new SPColumnWithSupportedValues();
                            if (type == SPColumnType.MultiChoice)
                            {
                                column.SupportMultipleInput = true;
                            }
                            SPColumnWithSupportedValues choiceColumn = column as SPColumnWithSupportedValues;
                            // This Choice assignment is replaced by column.Type = type after the
                            // switch, so a MultiChoice column keeps MultiChoice and is marked by
                            // SupportMultipleInput.
                            choiceColumn.Type = SPColumnType.Choice;
                            foreach (XmlNode node in field)
                            {
                                if (node.Name == "Default")
                                {
                                    choiceColumn.DefaultValue = node.InnerText;
                                }
                                else if (node.Name == "CHOICES")
                                {
                                    foreach (XmlNode choicenode in node.ChildNodes)
                                    {
                                        choiceColumn.SupportedValues.Add(choicenode.InnerText);
                                    }
                                }
                            }
                            break;
                        case SPColumnType.Lookup:
                            column = new SPLookupColumn();
                            SPLookupColumn lookupColumn = column as SPLookupColumn;
                            // A lookup column's allowed values are every item of the list whose ID
                            // matches the List attribute, ignoring case; the root model is rebuilt
                            // and the whole target list is read, across folders and pages, each
                            // time such a column is generated.
                            string lookupListGuid = field.Attributes["List"].Value;
                            lookupColumn.ListGuid = lookupListGuid;
                            SharepointOnlineContentModel root = BuildRootModel(session);
                            foreach (SharepointOnlineContentModel item in root.Children)
                            {
                                if (item.Id.ToUpper() == lookupListGuid.ToUpper())
                                {
                                    List<SharepointOnlineContentModel> items = RetrieveListItemFromSharepoint("", item, session, "", "", true);
                                    foreach (SharepointOnlineContentModel lookupItem in items)
                                    {
                                        // Values take the form "ID;#Title", falling back to the
                                        // item name when Title is empty; item 3 titled "Budget"
                                        // gives "3;#Budget".
                                        string supportedValue = lookupItem.Id + ";#";
                                        if (!string.IsNullOrEmpty(lookupItem.Title))
                                        {
                                            supportedValue += lookupItem.Title;
                                        }
                                        else
                                        {
                                            supportedValue += lookupItem.Name;
                                        }
                                        lookupColumn.SupportedValues.Add(supportedValue);
                                    }
                                }
                            }
                            break;
                        case SPColumnType.Boolean:
                            column = new SPBooleanColumn();
                            break;
                        case SPColumnType.TaxonomyFieldType:
                        case SPColumnType.TaxonomyFieldTypeMulti:
                            column = new SPTaxonomyColumn();
                            SPTaxonomyColumn taxonomyColumn = column as SPTaxonomyColumn;
                            if (type == SPColumnType.TaxonomyFieldTypeMulti)
                            {
                                taxonomyColumn.SupportMultipleInput = true;
                            }
                            XmlElement Customization = field["Customization"]["ArrayOfProperty"];
                            string termsetID = "";
                            string siteColId = "";
                            string anchorID = "";
                            // SspId, TermSetId and AnchorId are read from the field's
                            // Customization properties; an all-zero AnchorId means the whole term
                            // set is loaded, otherwise loading starts at the anchor term.
                            foreach (XmlNode node in Customization)
                            {
                                switch (node["Name"].InnerText)
                                {
                                    case "SspId":
                                        siteColId = node["Value"].InnerText;
                                        break;
                                    case "TermSetId":
                                        termsetID = node["Value"].InnerText;
                                        break;
                                    case "AnchorId":
                                        anchorID = node["Value"].InnerText;
                                        break;
                                    case "UserCreated":
                                        break;
                                }
                            }

                            // The dictionary is shared by all recursive calls and keyed by term
                            // name, so it ends up holding every loaded term; a name seen twice
                            // makes Dictionary.Add throw, which the outer catch turns into a null
                            // column.
                            Dictionary<string, SPTaxonomyTerm> taxonomyTermsDict = new Dictionary<string, SPTaxonomyTerm>();
                            SPTaxonomyTerm rootterm = null;
                            if (new Guid(anchorID) == Guid.Empty)
                            {
                                rootterm = getTermStructure(session, taxonomyTermsDict, siteColId, System.Globalization.CultureInfo.CurrentCulture.LCID, termsetID);
                            }
                            else
                            {
                                rootterm = getTermStructure(session, taxonomyTermsDict, siteColId, System.Globalization.CultureInfo.CurrentCulture.LCID, termsetID, anchorID);
                            }
                            taxonomyColumn.RootTerm = rootterm;
                            taxonomyColumn.TermDict = taxonomyTermsDict;
                            break;
                        case SPColumnType.Text:
                        case SPColumnType.URL:
                        default:
                            column = new SPColumn();
                            break;
                    }
                    column.Type = type;
                    column.ColumnName = name.Value;
                    if (field.Attributes["DisplayName"] != null)
                    {
                        column.DisplayName = field.Attributes["DisplayName"].Value;
                    }
                    if (field.Attributes["ReadOnly"] != null && field.Attributes["ReadOnly"].Value == "TRUE")
                    {
                        column.IsReadOnly = true;
                    }
                    if (field.Attributes["Hidden"] != null && field.Attributes["Hidden"].Value == "TRUE")
                    {
                        column.Hidden = true;
                    }
                    return column;
                }
            }
            catch (Exception e)
            {
                LogManager.Log(string.Format("GenerateColumn failed. Error: " + e.Message), 1);
            }
            return null;
        }

        /// <summary>
        /// obtain the term structure with the root
        /// </summary>
        /// <param name="session"></param>
        /// <param name="taxonomyTermsDict"></param>
        /// <param name="sspId"></param>
        /// <param name="lcid"></param>
        /// <param name="termSetId"></param>
        /// <param name="termId"></param>
        /// <returns></returns>
        private static SPTaxonomyTerm getTermStructure(IStorageProviderSession session, Dictionary<string, SPTaxonomyTerm> taxonomyTermsDict, string sspId, int lcid, string termSetId, string termId = null)
        {
            // Loads one level of terms from the taxonomy service and recurses into each term, so
            // the whole subtree is loaded depth-first with one service call per term. With no
            // termId it asks for the top terms of the set; otherwise it asks for the children of
            // termId.
            var srv = (session as SharepointOnlineStorageProviderSession).SPSrv.GetTaxonomyWebService();
            string xmlResult = null;
            bool isTermSet = String.IsNullOrEmpty(termId);

            if (isTermSet)
            {
                xmlResult = srv.GetChildTermsInTermSet(new Guid(sspId), lcid, new Guid(termSetId));
            }
            else
            {
                // get child terms
                xmlResult = srv.GetChildTermsInTerm(new Guid(sspId), lcid, new Guid(termId), new Guid(termSetId));
            }
            XmlDocument childTermList = new XmlDocument();
            childTermList.LoadXml(xmlResult);
            XmlNodeList termStore = childTermList.SelectNodes("TermStore");
            SPTaxonomyTerm parentTerm = null;
            // Each child of the first TermStore element is one term; its name, GUID and a1000
            // value (or "-1" when a1000 is missing) are read from the attributes shown.
            foreach (XmlNode term in termStore[0])
            {
                SPTaxonomyTerm tempTerm = new SPTaxonomyTerm();
                tempTerm.Name = term["LS"]["TL"].Attributes["a32"].Value;
                tempTerm.Guid = term.Attributes["a9"].Value;
                if (term.Attributes["a1000"] != null)
                {
                    tempTerm.WWSID = term.Attributes["a1000"].Value;
                }
                else
                {
                    tempTerm.WWSID = "-1";
                }
                // Top-level terms are attached to a term-set node found or created by the set name
                // in a12. Deeper terms are attached to the term named by the last ';'-separated
                // entry of a40, which getTermFromDict creates as a bare term if it is not yet
                // known.
                if (isTermSet)
                {
                    // isTermSet == true
                    var parentTermName = term["TMS"]["TM"].Attributes["a12"].Value;
                    parentTerm = getTermFromDict(taxonomyTermsDict, parentTermName, true);
                    if (parentTerm != null)
                    {
                        parentTerm.Children.Add(tempTerm);
                        tempTerm.Parent = parentTerm;
                    }
                }
                else
                {
                    string[] tempTermSetTermPath = term["TMS"]["TM"].Attributes["a40"].Value.Split(';');
                    parentTerm = getTermFromDict(taxonomyTermsDict, tempTermSetTermPath.Last());
                    if (parentTerm != null)
                    {
                        parentTerm.Children.Add(tempTerm);
                        tempTerm.Parent = parentTerm;
                    }
                }
                taxonomyTermsDict.Add(tempTerm.Name, tempTerm);
                // The recursive call's return value is ignored; it only fills the shared
                // dictionary and the Children lists of the terms.
                getTermStructure(session, taxonomyTermsDict, sspId, lcid, termSetId, tempTerm.Guid);
            }
            // Returns the parent of the last term read, which for a term-set call is the term-set
            // node; a call that finds no terms returns null.
            return parentTerm;
        }

        /// <summary>
        /// Returns the term of that name from the dictionary, creating and registering an empty one
        /// first if it is missing; isTermSet chooses an SPTaxonomyTermSet for new entries.
        /// </summary>
        private static SPTaxonomyTerm getTermFromDict(Dictionary<string, SPTaxonomyTerm> taxonomyTermsDict, string termname, bool isTermSet = false)
        {
            SPTaxonomyTerm parentTerm = null;
            if (!taxonomyTermsDict.ContainsKey(termname))
            {
                if (isTermSet)
                {
                    parentTerm = new SPTaxonomyTermSet();
                }
                else
                {
                    parentTerm = new SPTaxonomyTerm();
                }
                parentTerm.Name = termname;
                taxonomyTermsDict.Add(termname, parentTerm);
            }
            else
            {
                taxonomyTermsDict.TryGetValue(termname, out parentTerm);
            }
            return parentTerm;
        }

        /// <summary>
        /// Reads the list schema with GetListAndView and turns each Field under List/Fields into a
        /// column, dropping any field for which GenerateColumn returns null.
        /// </summary>
        private static List<SPColumn> GetListColumns(string listId, IStorageProviderSession session)
        {
            SharepointOnlineStorageProviderSession spsession = session as SharepointOnlineStorageProviderSession;
            XmlNode configuration = spsession.SPSrv.GetListService().GetListAndView(listId, null);
            List<SPColumn> resultList = new List<SPColumn>();
            foreach (XmlNode node in configuration.ChildNodes)
            {
                if (node.Name == "List")
                {
                    foreach (XmlNode ele in node.ChildNodes)
                    {
                        if (ele.Name == "Fields")
                        {
                            foreach (XmlNode field in ele.ChildNodes)
                            {
                                SPColumn columnResult = GenerateColumn(field, session);
                                if (columnResult != null)
                                {
                                    resultList.Add(columnResult);
                                }
                            }
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Call GetListCollection to retrive and enumerate all lists in the site.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static SharepointOnlineContentModel BuildRootModel(IStorageProviderSession session)
        {
            SharepointListService.Lists srv = (session as SharepointOnlineStorageProviderSession).SPSrv.GetListService();
            SharepointOnlineContentModel root = new SharepointOnlineContentModel();
            root.Name = "/";
            root.Id = SharepointOnlineContentType.Root;
            root.Type = SharepointOnlineContentType.Root;
            SharepointOnlineStorageProviderSession spsession = (session as SharepointOnlineStorageProviderSession);
            foreach (XmlNode node in srv.GetListCollection())
            {
                // Hidden lists and lists that aren't document libraries come back null and are
                // left out.
                SharepointOnlineContentModel list = ParseXmlNodeToList(node, spsession.SPSrv.Site, session);
                if (list != null)
                {
                    root.Children.Add(list);
                }
            }
            return root;
        }

        /// <summary>
        /// run a recursion to get all model of item in each list
        /// </summary>
        /// <param name="listModel"></param>
        /// <param name="contentModel"></param>
        /// <param name="session"></param>
        /// <param name="pageToken">if page is more than limit, this parameter will be set!</param>
        private static void RetrieveAllItemsInFolder(SharepointOnlineContentModel listModel, SharepointOnlineContentModel contentModel, IStorageProviderSession session, string pageToken = "")
        {
            // For populating the correct rel path, can not use RetrieveContainerList method.
            List<SharepointOnlineContentModel> items = RetrieveListItemFromSharepoint(contentModel.Url, listModel, session);
            contentModel.Children.AddRange(items);
        }

        /// <summary>
        /// build method string and call pre implemented method.
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="listModel"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        private static List<SharepointOnlineContentModel> RetrieveListItemFromSharepoint(string folderPath, SharepointOnlineContentModel listModel, IStorageProviderSession session, string searchingItemName = "", string nextPageID = "", bool ignoredFolder = false)
        {
            // Calls GetListItems on one folder with a row limit of 100 and follows
            // ListItemCollectionPositionNext by recursion until no token comes back; 250 items
            // give three calls returning 100, 100 and 50 rows, collected in order.
            List<SharepointOnlineContentModel> result = new List<SharepointOnlineContentModel>();
            SharepointListService.Lists srv = (session as SharepointOnlineStorageProviderSession).SPSrv.GetListService();
            XmlDocument doc = new XmlDocument();
            XmlNode query = doc.CreateNode(XmlNodeType.Element, "Query", "");
            XmlNode viewFields = doc.CreateNode(XmlNodeType.Element, "ViewFields", "");
            XmlNode queryOptions = doc.CreateNode(XmlNodeType.Element, "QueryOptions", "");

            viewFields.InnerXml = "";
            // With ignoredFolder set, no Folder option is sent, so the query is not tied to a
            // folder; the lookup-column code uses this to read a whole list.
            if (!ignoredFolder)
            {
                queryOptions.InnerXml = "<Folder>" + SecurityElement.Escape(folderPath.TrimEnd(new char[] { '/' })) + "</Folder>";
            }
            if (!string.IsNullOrWhiteSpace(nextPageID))
            {
                string pagetoken = "<Paging ListItemCollectionPositionNext='" + SecurityElement.Escape(nextPageID) + "'></Paging>";
                queryOptions.InnerXml += pagetoken;
            }
            queryOptions.InnerXml += "<IncludeMandatoryColumns>TRUE</IncludeMandatoryColumns>";
            query.InnerXml = "";
            if (!string.IsNullOrWhiteSpace(searchingItemName))
            {
                // A non-blank searchingItemName becomes a BaseName field in the query text, and
                // the escaped name keeps XML characters from breaking it.
                query.InnerXml = "<Field Name='BaseName'>" + SecurityElement.Escape(searchingItemName) + "</Field>";
            }
            // The list is addressed by ID when one is known, otherwise by its name.
            string listId = listModel.Name;
            if (!string.IsNullOrEmpty(listModel.Id))
            {
                listId = listModel.Id;
            }
            XmlNode itemsResult = srv.GetListItems(listId, null, query, viewFields, "100", queryOptions, null);
            doc.LoadXml(itemsResult.OuterXml);
            XmlNodeList items = doc.GetElementsByTagName("z:row");
            foreach (XmlNode item in items)
            {
                result.Add(ParseXmlNodeToItem(listModel, item, session));
            }
            XmlNodeList nextTokenNode = doc.GetElementsByTagName("rs:data");
            nextPageID = null;
            foreach (XmlNode next in nextTokenNode)
            {
                if (next.Attributes["ListItemCollectionPositionNext"] != null)
                {
                    nextPageID = next.Attributes["ListItemCollectionPositionNext"].Value;
                    break;
                }
            }
            if (!string.IsNullOrWhiteSpace(nextPageID))
            {
                result.AddRange(RetrieveListItemFromSharepoint(folderPath, listModel, session, searchingItemName, nextPageID, ignoredFolder));
            }
            return result;
        }

        #endregion //private methods

        #region generate relative path Methods

        /// <param name="currentPath"></param>
        /// <param name="IsOneDriveForBusinessSite"></param>
        /// <returns></returns>
        private static string GeneratePathPrefix(string currentPath, bool IsOneDriveForBusinessSite = false)
        {
            // Returns only the prefix to put in front of currentPath. With
            // IsOneDriveForBusinessSite, "a/b" gives "/Documents/" and "/x" gives "/Documents";
            // without it, "a/b" gives "/" and "/x" gives "".
            string retVal = "";
            //---/Documents when entering OneDrive for Business site
            if (IsOneDriveForBusinessSite && !(currentPath.StartsWith("/Documents")))
            {
                retVal = retVal + "/Documents";
            }
            //---/
            if (!currentPath.StartsWith("/"))
            {
                retVal = retVal + "/";
            }
            return retVal;
        }
        /// <summary>
        /// Generate Relative Path
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="relativePath"></param>
        /// <param name="IsOneDriveForBusinessSite"></param>
        /// <returns></returns>
        public static string GenerateRelativePath(ICloudFileSystemEntry entry, string relativePath = "", bool IsOneDriveForBusinessSite = false)
        {
            // Builds "/List/folder/.../name" by prepending each entry's PropName and recursing to
            // the parent until an entry typed List is reached. For f.txt in folder sub of list
            // Docs, the calls build "/f.txt", "/sub/f.txt" and "/Docs/sub/f.txt".
            string result = "";
            if (!string.IsNullOrWhiteSpace(relativePath))
            {
                result += relativePath;
                if (!result.StartsWith("/"))
                {
                    result = "/" + result;
                }

            }
            // With no entry, the prefix is applied to the raw relativePath argument and not to the
            // slash-normalized result.
            if (entry == null)
            {
                //proceed with adding path prefix
                return GeneratePathPrefix(relativePath, IsOneDriveForBusinessSite) + relativePath;
            }
            string name = entry.GetPropertyValue(SharepointOnlineContentProp.PropName);
            // An entry without PropName stops the walk and returns the path collected so far
            // without any prefix.
            if (string.IsNullOrEmpty(name))
            {
                return result;
            }
            if (!name.StartsWith("/"))
            {
                name = "/" + name;
            }
            result = name + result;
            if (entry.GetPropertyValue(SharepointOnlineContentProp.PropType) == SharepointOnlineContentType.List)
            {
                return result;
            }
            // The recursive call always passes false, so "/Documents" can only be added by the
            // outermost call; on a OneDrive site the example above becomes
            // "/Documents/Docs/sub/f.txt".
            result = GenerateRelativePath(entry.Parent, result, false);
            //proceed with adding path prefix
            return GeneratePathPrefix(result, IsOneDriveForBusinessSite) + result;
        }

        #endregion //private methods

        #region Sharepoint exception convertion method

        private static SharpBoxException GetSharpBoxExceptionFromErrorCode(CopyResult copyResult, string commandName = "", string itemName = "")
        {
            // Maps a CopyResult's error code to a SharpBoxException: checked-out destination gives
            // ErrorOperationDeny, invalid source, destination or URL gives ErrorInvalidResource,
            // and everything else gives ErrorUnKnown. Every branch throws the exception itself
            // instead of returning it.
            switch (copyResult.ErrorCode)
            {
                case CopyErrorCode.DestinationCheckedOut:
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorOperationDeny, new Exception("Copy failed. error = DestinationCheckedOut. Reason: " + copyResult.ErrorMessage), commandName);
                case CopyErrorCode.DestinationInvalid:
                case CopyErrorCode.DestinationMWS:
                case CopyErrorCode.SourceInvalid:
                case CopyErrorCode.InvalidUrl:
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, new Exception("Copy failed. error = ErrorInvalidResource.Reason: " + copyResult.ErrorMessage), itemName);
                case CopyErrorCode.Unknown:
                default:
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Copy failed. error = ErrorUnKnown. Reason: " + copyResult.ErrorMessage), null);

            }
        }

        private static SharpBoxException GetSharpBoxException(XmlNode resultNode, string methodName, string entryName)
        {
            //deliver convient information to exception object
            string spMessage = resultNode.FirstChild.FirstChild.NextSibling.InnerText;
            //get more accurate exception object by parsing
            SharpBoxException exceptionFinal = ExceptionParser.ParseSPErrorCodeToSharpBoxException(resultNode.FirstChild.FirstChild.InnerText, spMessage, methodName, entryName);
            // When ExceptionParser has no specific mapping for the code, a generic ErrorUnKnown
            // carrying the server message is returned.
            if (exceptionFinal != null)
                return exceptionFinal;
            return new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, spMessage, null);
        }
        #endregion

        #region Xml node parser

        /// <summary>
        /// Returns null for hidden lists and for lists whose BaseType is not "1", so only those
        /// document libraries ever appear as lists. The list URL is the site URL plus RootFolder,
        /// or else is rebuilt from DocTemplateUrl.
        /// </summary>
        private static SharepointOnlineContentModel ParseXmlNodeToList(XmlNode node, Uri baseUrl, IStorageProviderSession session)
        {
            //verify this list should be counted as item or folder
            if (node.Attributes["Hidden"].Value == "True")
            {
                return null;
            }

            SharepointOnlineContentModel model = new SharepointOnlineContentModel();
            model.Id = node.Attributes["ID"].Value;
            model.Name = node.Attributes["Title"].Value;
            model.RootFolder = node.Attributes["RootFolder"].Value;
            model.IsDocumentLibrary = node.Attributes["BaseType"].Value == "1";
            //Not allowed to open lists which aren't document library...(for example lists which are "custom..." atleast in my sharepoint app)
            if (!model.IsDocumentLibrary) {
                return null;
            }
            model.Type = SharepointOnlineContentType.List;
            //DocsTemplateUrl is the deprecated version (doesn't work on Onedrive for business)
            model.Url = "";
            if (node.Attributes["RootFolder"] != null && !string.IsNullOrEmpty(node.Attributes["RootFolder"].Value))
            {
                model.Url = baseUrl.ToString().TrimEnd(new char[] { '/' }) + node.Attributes["RootFolder"].Value;
            }
            else if (node.Attributes["DocTemplateUrl"] != null && !string.IsNullOrEmpty(node.Attributes["DocTemplateUrl"].Value))
            {
                // The template URL is split on "/Forms/" and every part except the last is joined
                // back together; "/sites/a/Docs/Forms/template.dotx" keeps "/sites/a/Docs", which
                // is added to the site URL with WebFullUrl removed.
                string[] templateUrlParts = node.Attributes["DocTemplateUrl"].Value.Split(new string[] { "/Forms/" }, StringSplitOptions.RemoveEmptyEntries);
                if (templateUrlParts.Length > 0)
                {
                    string siteUrlTarget = node.Attributes["WebFullUrl"].Value;
                    string libraryUrl = baseUrl.ToString().Replace(siteUrlTarget, "").TrimEnd(new char[] { '/' });

                    if (baseUrl.DnsSafeHost.Contains("-my.sharepoint.com") && baseUrl.ToString().Contains("-my.sharepoint.com/personal/"))
                    {
                        libraryUrl = "https://" + baseUrl.DnsSafeHost;
                    }

                    for (int i = 0; i < templateUrlParts.Length - 1; i++)
                    {
                        libraryUrl += templateUrlParts[i];
                        if (i != templateUrlParts.Length - 2)
                            libraryUrl += "/Forms/";
                    }
                    model.Url = libraryUrl;
                }
            }
            model.Xml = node;
            return model;
        }

        /// <summary>
        /// Builds an item model from a z:row. Missing ows_ attributes for the list's columns are
        /// added to the row first, empty, so later readers find every column present. The type is
        /// Folder when the content type ID starts with 0x0120, and File otherwise.
        /// </summary>
        private static SharepointOnlineContentModel ParseXmlNodeToItem(SharepointOnlineContentModel listModel, XmlNode node, IStorageProviderSession session)
        {
            //compare to the metadate of list to fill all columns that item not return.
            if (listModel.ListColumns != null)
            {
                //coyp the response from sharepoint to a new document
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(node.OuterXml);
                foreach (SPColumn column in listModel.ListColumns)
                {
                    //get columns that item not have it. 
                    string attributeName = "ows_" + column.ColumnName;
                    XmlAttribute att = node.Attributes[attributeName];
                    if (att == null)
                    {
                        // The empty attributes are added to the row node itself, so the change
                        // also shows in the XML that is stored as the model's Xml.
                        node.Attributes.Append(node.OwnerDocument.CreateAttribute(attributeName));
                    }
                }
            }
            SharepointOnlineContentModel itemModel = new SharepointOnlineContentModel();
            // ows_LinkFilename and ows_ID are read without null checks, so every row must carry
            // them; EncodedAbsUrl and ServerUrl are optional and leave Url and RootFolder unset
            // when absent.
            itemModel.Name = node.Attributes["ows_LinkFilename"].Value;
            if (node.Attributes["ows_Title"] != null)
            {
                itemModel.Title = node.Attributes["ows_Title"].Value;
            }
            itemModel.Id = node.Attributes["ows_ID"].Value;

            if (node.Attributes["ows_EncodedAbsUrl"] != null)
            {
                itemModel.Url = node.Attributes["ows_EncodedAbsUrl"].Value;
            }
            if (node.Attributes["ows_ServerUrl"] != null)
            {
                itemModel.RootFolder = node.Attributes["ows_ServerUrl"].Value;
            }

            if (node.Attributes["ows_ContentTypeId"].Value.ToLower().StartsWith("0x0120"))
            {
                itemModel.Type = SharepointOnlineContentType.Folder;
            }
            else
            {
                itemModel.Type = SharepointOnlineContentType.File;
            }
            itemModel.Xml = node;
            return itemModel;
        }

        #endregion
    }
}
