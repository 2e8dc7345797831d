/*
 * Calls the storage service's 2.0 REST API for a session whose SessionToken is a Box2Token,
 * sending its access token with each oAuth2Request and reading replies through Box2Response. Item
 * replies are parsed by BuildContentModelFromJsonObj into Box2ContentModel objects.
 * BuildContentModel looks an id up as a folder first and as a file if that fails.
 * UpdateFSEntryFromContentModel and BuildFSEntryFromContentModel then copy a model tree onto
 * SharpBox file system entries, storing id, name, type and raw JSON under the Box2ContentProp
 * keys.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Newtonsoft.Json.Linq;
using AppLimit.CloudComputing.SharpBox.Common.Net;


namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content
{
    partial class Box2ContentHelper
    {
        #region BoxV2 constants

        /// <summary>
        /// API calls go to baseUrl and uploads go to uploadUrl. The resource paths below take an
        /// item id in place of {id}.
        /// </summary>
        private const string baseUrl = @"https://api.box.com/2.0";
        private const string uploadUrl = @"https://upload.box.com/api/2.0";

        private const string resourceUrl_Folder = @"/folders/{id}";
        private const string resourceUrl_FolderItem = @"/folders/{id}/items";
        private const string resourceUrl_Files = @"/files/{id}";
        private const string resourceUrl_FilesContent = @"/files/content";
        private const string resourceUrl_DownloadFilesContent = @"/files/{id}/content";
        private const string resourceUrl_User = @"/users";

        #endregion

        #region Box2 version V2 APIs

        /// <summary>
        /// Each method here casts SessionToken with as, so a session holding another token type
        /// gives a NullReferenceException when AccessToken is read. The users reply is returned
        /// parsed, with no further checks.
        /// </summary>
        public static JObject GetUserInformation(IStorageProviderSession session)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request(baseUrl + resourceUrl_User, token.AccessToken) { Method = Method.GET };

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);

            return JObject.Parse(response2.Content);
        }

        /// <summary>
        /// Sends a PUT with a one-property JSON body to the folder or file resource, chosen by
        /// isFolder. For example, RenameFile(session, "42", "a.txt") puts {"name":"a.txt"} to
        /// /files/42 and returns the updated item as a model. An InnerException carried by the
        /// response is rethrown.
        /// </summary>
        public static Box2ContentModel UpdateItem(IStorageProviderSession session, string id, string key, string value, bool isFolder = false)
        {
            Box2Token token = session.SessionToken as Box2Token;
            oAuth2Request request = new oAuth2Request((baseUrl + (isFolder ? resourceUrl_Folder : resourceUrl_Files)).Replace("{id}", id), token.AccessToken)
            {
                Method = Method.PUT,
            };
            JObject requestObj = new JObject();
            requestObj.Add(key, value);
            request.AddRequestBody(requestObj);

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);
            if (response2.InnerException != null)
            {
                throw response2.InnerException;
            }

            JObject result = JObject.Parse(response2.Content);
            return BuildContentModelFromJsonObj(result);
        }

        public static Box2ContentModel RenameFolder(IStorageProviderSession session, string id, string name)
        {
            return UpdateItem(session, id, "name", name, true);
        }

        public static Box2ContentModel RenameFile(IStorageProviderSession session, string id, string name)
        {
            return UpdateItem(session, id, "name", name);
        }

        /// <summary>
        /// Posts parent { id } and the new name to the folder copy resource. The returned model
        /// describes the copy, as read from the reply.
        /// </summary>
        public static Box2ContentModel CopyFolder(IStorageProviderSession session, string folderId, string newName, string newParentId)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request(@"https://api.box.com/2.0/folders/{id}/copy".Replace("{id}", folderId), token.AccessToken) { Method = Method.POST };
            request.AddRequestBody(new
            {
                parent = new { id = newParentId },
                name = newName
            });

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);

            JObject result = JObject.Parse(response2.Content);
            return BuildContentModelFromJsonObj(result);
        }

        /// <summary>
        /// Uses the same request shape as CopyFolder, sent to the file copy resource.
        /// </summary>
        public static Box2ContentModel CopyFile(IStorageProviderSession session, string fileId, string newName, string newParentId)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request(@"https://api.box.com/2.0/files/{id}/copy".Replace("{id}", fileId), token.AccessToken) { Method = Method.POST };
            request.AddRequestBody(new
            {
                parent = new { id = newParentId },
                name = newName
            });

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);

            JObject result = JObject.Parse(response2.Content);
            return BuildContentModelFromJsonObj(result);
        }

        /// <summary>
        /// Sends recursive set to true with the delete request. Nothing is returned, and the
        /// Box2Response built around the reply is discarded.
        /// </summary>
        public static void DeleteFolder(IStorageProviderSession session, string id)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request((@"https://api.box.com/2.0/folders/{id}".Replace("{id}", id)), token.AccessToken) { Method = Method.DELETE };

            request.AddUrlSegment("recursive", "true");

            new Box2Response(oAuth2Client.Execute(request));
        }

        public static void DeleteFile(IStorageProviderSession session, string id)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request(@"https://api.box.com/2.0/files/{id}".Replace("{id}", id), token.AccessToken) { Method = Method.DELETE };

            new Box2Response(oAuth2Client.Execute(request));
        }

        /// <summary>
        /// The whole body is copied from RawBytes into a MemoryStream, so the full file is held in
        /// memory. The stream is rewound to 0 so callers read from the start.
        /// </summary>
        public static Stream CreateDownloadStream(IStorageProviderSession session, string id)
        {
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request((@"https://api.box.com/2.0/files/{id}/content".Replace("{id}",id)), token.AccessToken) { Method = Method.GET };

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);

            MemoryStream mem = new MemoryStream();
            mem.Write(response2.RawBytes, 0, response2.RawBytes.Length);
            mem.Seek(0, SeekOrigin.Begin);
            return mem;
        }

        /// <summary>
        /// Returns only the new folder's id string, not a model. Callers that need the folder's
        /// details must look it up by that id.
        /// </summary>
        public static string CreateFolder(IStorageProviderSession session, string Name, string parentId)
        {
            Box2Token token = session.SessionToken as Box2Token;
            oAuth2Request request = new oAuth2Request(@"https://api.box.com/2.0/folders", token.AccessToken) { Method = Method.POST };
            request.AddRequestBody(new { name = Name, parent = new { id = parentId } });

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);

            JObject result = JObject.Parse(response2.Content);
            return (string)result["id"];
        }

        /// <summary>
        /// Posts the stream as a file, with parent_id, to the upload host. The reply lists uploaded
        /// items under entries, and only the first becomes a model, so an empty entries array
        /// throws when indexed.
        /// </summary>
        public static Box2ContentModel UploadFileStream(Stream targetDataStream, string fileName, string parentFolderId, IStorageProviderService service, IStorageProviderSession session, FileOperationProgressChanged progressCallback, object progressContext)
        {
            Box2Token token = session.SessionToken as Box2Token;
            oAuth2Request request = new oAuth2Request(@"https://upload.box.com/api/2.0/files/content", token.AccessToken) { Method = Method.POST };
            request.AddParameter("parent_id", parentFolderId);
            request.AddRequestFile(fileName, targetDataStream);

            oAuth2Response response = oAuth2Client.Execute(request);
            Box2Response response2 = new Box2Response(response);
            JObject result = JObject.Parse(response2.Content);

            var uploadModelObj = (JObject)result["entries"][0];

            return BuildContentModelFromJsonObj(uploadModelObj);
        }

        /// <summary>
        /// An id alone does not say whether it names a folder or a file, so the folder lookup is
        /// tried first. A WebException with status 404, or an HttpException with a non-success
        /// code, makes it retry as a file. Any other failure is rethrown. For example, a file id
        /// makes the folder GET answer 404, so the result of BuildFileModel is returned instead.
        /// </summary>
        public static Box2ContentModel BuildContentModel(string Id, IStorageProviderService service, IStorageProviderSession session)
        {
            try
            {
                return BuildFolderModel(Id, service, session);
            }
            catch (WebException ex)
            {
                if (ex.Response is HttpWebResponse && ((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.NotFound)
                {
                    return BuildFileModel(Id, service, session);
                }
                throw;
            }
            catch (HttpException hex)
            {
                if (!HttpUtilityEx.IsSuccessCode(hex.GetHttpCode()))
                {
                    return BuildFileModel(Id, service, session);
                }
                throw;
            }
        }

        /// <summary>
        /// A failure stored in the response's InnerException is rethrown before any parsing.
        /// BuildContentModel relies on such exceptions to choose between folder and file.
        /// </summary>
        public static Box2ContentModel BuildFileModel(string Id, IStorageProviderService service, IStorageProviderSession session)
        {
            var url = baseUrl + resourceUrl_Files.Replace("{id}",Id);
            Box2Token token = session.SessionToken as Box2Token;
            oAuth2Response response = oAuth2Client.Execute(new oAuth2Request(url, token.AccessToken) { Method = Method.GET });
            if (response.InnerException != null)
            {
                throw response.InnerException;
            }
            Box2Response response2 = new Box2Response(response);
            JObject result = JObject.Parse(response2.Content);

            return BuildContentModelFromJsonObj(result);
        }

        /// <summary>
        /// Reads the folder's own fields from its metadata. The model is then handed to
        /// RetrieveAllItems with this id and a start of 0 before it is returned. The FSEntry
        /// builders walk this model's Children.
        /// </summary>
        public static Box2ContentModel BuildFolderModel(string Id, IStorageProviderService service, IStorageProviderSession session)
        {
            var url = baseUrl + resourceUrl_Folder.Replace("{id}", Id);
            Box2Token token = session.SessionToken as Box2Token;
            oAuth2Response response = oAuth2Client.Execute(new oAuth2Request(url, token.AccessToken) { Method = Method.GET });
            if (response.InnerException != null)
            {
                throw response.InnerException;
            }
            Box2Response response2 = new Box2Response(response);
            JObject result = JObject.Parse(response2.Content);

            Box2ContentModel model = BuildContentModelFromJsonObj(result);

            RetrieveAllItems(model, Id, 0, service, session);
            
            return model;
        }

        /// <summary>
        /// Refreshes an existing entry in place. Any type other than "file" is treated as a folder,
        /// and an entry that cannot be cast to the needed class is left unchanged. A folder entry's
        /// children are cleared and rebuilt from contentItem.Children, so entries absent from the
        /// model are dropped.
        /// </summary>
        public static void UpdateFSEntryFromContentModel(ICloudFileSystemEntry fsEntry, Box2ContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            if (contentItem.Type == "file")
            {
                var file = fsEntry as BaseFileEntry;
                if (file != null)
                {
                    file.Name = contentItem.Name;
                    file.Length = contentItem.Length;
                    file.Modified = contentItem.LastModified;
                    file.SetPropertyValue(Box2ContentProp.PropType, "file");
                    file.SetPropertyValue(Box2ContentProp.PropId, contentItem.Id);
                    file.SetPropertyValue(Box2ContentProp.PropName, contentItem.Name);
                    file.SetPropertyValue(Box2ContentProp.PropJsonString, contentItem.JsonString);
                }
            }
            else
            {
                var directory = fsEntry as BaseDirectoryEntry;
                if (directory != null)
                {
                    directory.Name = contentItem.Name;
                    directory.Modified = contentItem.LastModified;
                    directory.SetPropertyValue(Box2ContentProp.PropType, "folder");
                    directory.SetPropertyValue(Box2ContentProp.PropId, contentItem.Id);
                    directory.SetPropertyValue(Box2ContentProp.PropName, contentItem.Name);
                    directory.SetPropertyValue(Box2ContentProp.PropJsonString, contentItem.JsonString);

                    directory.ClearChilds();
                    foreach (var child in contentItem.Children)
                    {
                        BaseFileEntry childEntry = BuildFSEntryFromContentModel(child, service, session);
                        directory.AddChild(childEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new entry tree recursively. A file model gives a BaseFileEntry, and anything
        /// else gives a BaseDirectoryEntry holding one built entry per child, as deep as Children
        /// go. Id, name and JSON are then set on whichever entry was made, since a directory entry
        /// is also a BaseFileEntry.
        /// </summary>
        public static BaseFileEntry BuildFSEntryFromContentModel(Box2ContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            BaseFileEntry fileEntry = null;
            if (contentItem.Type == "file")
            {
                fileEntry = new BaseFileEntry(contentItem.Name, contentItem.Length, contentItem.LastModified, service, session);
                fileEntry.SetPropertyValue(Box2ContentProp.PropType, "file");
            }
            else
            {
                var directory = new BaseDirectoryEntry(contentItem.Name, contentItem.Length, contentItem.LastModified, service, session);
                directory.SetPropertyValue(Box2ContentProp.PropType, "folder");
                directory.ClearChilds();
                foreach (var child in contentItem.Children)
                {
                    BaseFileEntry childEntry = BuildFSEntryFromContentModel(child, service, session);
                    directory.AddChild(childEntry);
                }
                fileEntry = directory;
            }

            fileEntry.SetPropertyValue(Box2ContentProp.PropId, contentItem.Id);
            fileEntry.SetPropertyValue(Box2ContentProp.PropName, contentItem.Name);
            fileEntry.SetPropertyValue(Box2ContentProp.PropJsonString, contentItem.JsonString);

            return fileEntry;
        }

        /// <summary>
        /// A missing type, id or name becomes null. Length stays 0 and LastModified stays default
        /// when size or modified_at is absent. JsonString keeps the full item JSON.
        /// </summary>
        private static Box2ContentModel BuildContentModelFromJsonObj(JObject jObj)
        {
            Box2ContentModel model = new Box2ContentModel();
            model.Type = (string)jObj["type"];
            model.Id = (string)jObj["id"];
            model.Name = (string)jObj["name"];
            model.JsonString = jObj.ToString();

            if (jObj["modified_at"] != null)
            {
                DateTime lastModified = DateTime.Now;
                // When modified_at cannot be parsed, TryParse sets lastModified to
                // DateTime.MinValue.
                DateTime.TryParse((string)jObj["modified_at"], out lastModified);
                model.LastModified = lastModified;
            }

            if (jObj["size"] != null)
            {
                // The cast throws if size is present but cannot be converted to long.
                model.Length = (long)jObj["size"];
            }

            return model;
        }
        #endregion
    }

}
