/*
 * Wraps the Drive v2 files and about endpoints in static calls. Each call reads the access token
 * from the session's GoogleDriveToken, sends an oAuth2Request through oAuth2Client.Execute, throws
 * a non-null InnerException and parses the JSON reply. ParseJsonToContentModel turns item JSON
 * into a GoogleDriveContentModel and returns null for explicitly trashed items.
 * BuildFSEntryFromContentModel and UpdateFSEntryFromContentModel map models onto
 * BaseDirectoryEntry or BaseFileEntry objects, recursing into folder children. Folder listings run
 * BuildContentModel, then BuildGoogleDriveItemModel, then RetrieveAllItems, which follows
 * nextPageToken page by page; no state is kept between calls.
 */
using System;
using System.IO;
using System.Web;
using System.Net.Security;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using Newtonsoft.Json.Linq;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;


namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    internal class GoogleDriveContentHelper
    {
        private const string baseUrl = "https://www.googleapis.com/drive/v2/files";
        private const string uploadUrl = "https://www.googleapis.com/upload/drive/v2/files";
        private const string aboutUrl = "https://www.googleapis.com/drive/v2/about";
        
        /// <summary>
        /// Path templates are appended to baseUrl after replacing {id}: for id "abc",
        /// resourceUrl_Item gives "/abc" and resourceUrl_FolderItems gives "/abc/children".
        /// </summary>
        private const string resourceUrl_FolderItems = "/{id}/children";
        private const string resourceUrl_Copy = "/{id}/copy";
        private const string resourceUrl_Item = "/{id}";

        public static JObject GetMetadataOfUser(IStorageProviderSession session)
        {
            // The session must hold a GoogleDriveToken. The 'as' cast gives null for any other
            // token, and the AccessToken read below then throws NullReferenceException; every
            // method here relies on the same rule.
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = aboutUrl;
            
            // set the folder information we are looking for
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken);
            request.Method = Method.GET;                     
          
            // attach to the response
            oAuth2Response response = oAuth2Client.Execute(request);            

            // A non-null InnerException is rethrown unchanged, so callers see the client's own
            // exception type rather than a SharpBoxException.
            if (response.InnerException != null)
                throw response.InnerException;

            // Returns the raw about JSON without mapping it to a model; JObject.Parse throws if
            // the content is empty or is not a JSON object.
            return JObject.Parse(response.Content);
        }

        public static JObject GetMetadataOfFile(IStorageProviderSession session, ICloudFileSystemEntry fileObject)
        {
            String resource = baseUrl + resourceUrl_Item.Replace("{id}", fileObject.ID) ;
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.GET };         
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
            return JObject.Parse(response.Content);
        }

                
        public static GoogleDriveContentModel SetMetadataOfFile(IStorageProviderSession session, ICloudFileSystemEntry fileObject, JObject bodyJsonObj)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = baseUrl + resourceUrl_Item.Replace("{id}", fileObject.ID);
            // PUT sends bodyJsonObj as the item's metadata. The reply is parsed into a model,
            // which is null if the item comes back explicitly trashed.
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.PUT };
            request.AddRequestBody(bodyJsonObj);
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
            return ParseJsonToContentModel(JObject.Parse(response.Content));
        }

        public static void DeleteItem(IStorageProviderSession session, String id)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = baseUrl + resourceUrl_Item.Replace("{id}", id);           
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.DELETE };
            // No reply body is read; success means only that no InnerException was set.
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
        }



        public static GoogleDriveContentModel RenameFolder(IStorageProviderSession session, String id, String name)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = baseUrl + resourceUrl_Item.Replace("{id}", id);
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.PUT };
            // Only the title is sent. Nothing checks that id names a folder, so any item id is
            // renamed the same way.
            request.AddRequestBody(new { Title = name });
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
            return ParseJsonToContentModel(JObject.Parse(response.Content));
        }

        public static BaseFileEntry CopyItem(IStorageProviderService service, IStorageProviderSession session, String itemId, String newParentId, String newName)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = baseUrl + resourceUrl_Copy.Replace("{id}", itemId);
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.POST };
            JObject body = new JObject(); ;
            // newParentId is spliced into JSON text, so it must contain no double quote or
            // backslash, or JArray.Parse throws. The copy gets exactly this one parent.
            body.Add("parents", JArray.Parse("[{\"id\" : \"" + newParentId + "\"}]"));
            body.Add("title", newName);
            request.AddRequestBody(body);

            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
            // The copy's reply is mapped straight to a file system entry, which is a
            // BaseDirectoryEntry when the copied item is a folder.
            return BuildFSEntryFromContentModel(ParseJsonToContentModel(JObject.Parse(response.Content)), service, session);
        }

        public static Stream CreateDownloadStream(IStorageProviderSession session, string downloadFileUrl)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;

            oAuth2Request request = new oAuth2Request(downloadFileUrl, _sessionToken.AccessToken) 
            { 
               Method = Method.GET,                
            };
            
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
            MemoryStream _downloadContentStream = new MemoryStream();
            // The whole reply is buffered in memory from RawBytes, so memory use grows with file
            // size.
            _downloadContentStream.Write(response.RawBytes, 0, response.RawBytes.Length);
            // Rewinding to position 0 is needed: after Write the position sits at the end, and a
            // caller's first Read would return nothing.
            _downloadContentStream.Seek(0, SeekOrigin.Begin);

            // return the stream
            return _downloadContentStream;
        }       
        
        public static GoogleDriveContentModel CreateFolder(IStorageProviderSession session, String Name, String parentId)
        {
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            String resource = baseUrl;
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken) { Method = Method.POST };
            JObject body = new JObject(); ;
            body.Add("title", Name);
            body.Add("parents", JArray.Parse("[{\"id\" : \"" + parentId + "\"}]"));
            // This mime type is one of the two that IsContentModelFolder treats as a folder, so
            // the result maps to a directory entry.
            body.Add("mimeType", "application/vnd.google-apps.folder");
            request.AddRequestBody(body);
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;
           return ParseJsonToContentModel(JObject.Parse(response.Content));
        }

        /// <summary>
        /// At the moment only the multipart upload is supported.
        /// https://developers.google.com/drive/manage-uploads#multipart
        /// </summary>        
        public static GoogleDriveContentModel UploadFileStream(Stream targetDataStream, string fileName, string parentFolderId, IStorageProviderService service, IStorageProviderSession session, FileOperationProgressChanged progressCallback, object progressContext) 
        {            
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            GoogleDriveRequest request = new GoogleDriveRequest(uploadUrl, _sessionToken.AccessToken) { Method = Method.POST};
            // Selects the multipart upload type, so the whole file is sent by the single Execute
            // call below.
            request.AddUrlSegment("uploadType", "multipart");
            request.AddParameter("title", fileName);
            // parentFolderId is spliced into JSON text the same way as in CopyItem, with the same
            // rule on quotes.
            request.AddParameter("parents", JArray.Parse("[{\"id\":\"" + parentFolderId + "\"}]"));
            request.AddRequestFile(fileName, targetDataStream);

            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
                throw response.InnerException;

            // The reply describes the new file and is parsed like any other item.
            return ParseJsonToContentModel(JObject.Parse(response.Content));                
        }
        
        public static GoogleDriveContentModel BuildContentModel(string Id, IStorageProviderService service, IStorageProviderSession session)
        {
           // Always asks for children, so the returned model carries the item and its full
           // listing.
           return BuildGoogleDriveItemModel(Id, service, session, true);
         
        }

        /// <summary>
        /// Fetches one item's metadata. With retrievechildren set, it also fills the item's
        /// Children from every page of the listing.
        /// </summary>
        public static GoogleDriveContentModel BuildGoogleDriveItemModel(String Id, IStorageProviderService service, IStorageProviderSession session, bool retrievechildren = false)
        {
            String resource = baseUrl + resourceUrl_Item.Replace("{id}", Id);
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
            
            // set the folder information we are looking for
            oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken);
            request.Method = Method.GET;
                      
            // attach to the response
            oAuth2Response response = oAuth2Client.Execute(request);

            // Unlike the other calls, this one wraps the inner exception through
            // ExceptionParser.GetSharpBoxException before throwing.
            if (response.InnerException != null)
                throw ExceptionParser.GetSharpBoxException(response.InnerException, "", "", "");

            GoogleDriveContentModel parentContentItem = ParseJsonToContentModel(JObject.Parse(response.Content));

            // An explicitly trashed item parses to null. Its children are then not fetched, and
            // null is returned.
            if (retrievechildren && parentContentItem != null)
                RetrieveAllItems(parentContentItem, Id, service, session);

            return parentContentItem;
        }

        /// <summary>
        /// Refreshes an existing entry in place. If the model is a folder but fsEntry is not a
        /// BaseDirectoryEntry, or the reverse for files, the 'as' cast yields null and nothing
        /// changes; size and modification time are not updated here.
        /// </summary>
        public static void UpdateFSEntryFromContentModel(ICloudFileSystemEntry fsEntry, GoogleDriveContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            if (IsContentModelFolder(contentItem))
            {
                BaseDirectoryEntry dir = fsEntry as BaseDirectoryEntry;

                if (dir != null)
                {
                    // set the general information
                    dir.Name = contentItem.Name;
                    dir.ID = contentItem.Id;
                    dir.SetPropertyValue(GoogleDriveContentProp.PropType, contentItem.Type);

                    if (contentItem.JsonProperties != null)
                        dir.SetPropertyValue(GoogleDriveContentProp.PropJsonProperties, contentItem.JsonProperties);


                    // Clearing first keeps repeated refreshes from stacking duplicate children;
                    // the listing is then rebuilt from contentItem.Children.
                    dir.ClearChilds();

                    // add the items
                    foreach (GoogleDriveContentModel child in contentItem.Children)
                    {
                        BaseFileEntry fsChild = BuildFSEntryFromContentModel(child, service, session);
                        dir.AddChild(fsChild);
                    }
                }
            }
            else
            {
                BaseFileEntry file = (fsEntry as BaseFileEntry);

                if (file != null)
                {
                    file.Name = contentItem.Name;
                    file.ID = contentItem.Id;
                    file.SetPropertyValue(GoogleDriveContentProp.PropType, contentItem.Type);
                    file.SetPropertyValue(GoogleDriveContentProp.PropUrl, contentItem.Url);

                    if (contentItem.JsonProperties != null)
                        file.SetPropertyValue(GoogleDriveContentProp.PropJsonProperties, contentItem.JsonProperties);
                }
            }
        }

        public static Boolean IsContentModelFolder(GoogleDriveContentModel contentItem)
        {
            return IsContentModelFolder(contentItem.Type);
        }

        public static Boolean IsContentModelFolder(String type)
        {
            // Two type strings count as folders; any other value, null included, is treated as a
            // file.
            if (type == "application/vnd.google-apps.folder" || type == "apps.folder")
                return true;

            return false;
        }

        public static BaseFileEntry BuildFSEntryFromContentModel(GoogleDriveContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            // Defaults used when the JSON lacks a field: size 0 and the current local time.
            Int64 size = 0;
            DateTime changedAt = DateTime.Now;
            if (contentItem.JsonProperties != null)
            {
                if (contentItem.JsonProperties["fileSize"] != null)
                    size = Int64.Parse((String)contentItem.JsonProperties["fileSize"]);

                if (contentItem.JsonProperties["modifiedDate"] != null)
                    changedAt = DateTime.Parse((String)contentItem.JsonProperties["modifiedDate"], null, System.Globalization.DateTimeStyles.AssumeLocal);
            }

            if (IsContentModelFolder(contentItem))
            {
                BaseDirectoryEntry dir = new BaseDirectoryEntry(contentItem.Name, contentItem.Id, size, changedAt, service, session);                                
                dir.SetPropertyValue(GoogleDriveContentProp.PropType, contentItem.Type);

                if (contentItem.JsonProperties != null)
                    dir.SetPropertyValue(GoogleDriveContentProp.PropJsonProperties, contentItem.JsonProperties);

                dir.ClearChilds();

                // add the items
                foreach (GoogleDriveContentModel child in contentItem.Children)
                {
                    BaseFileEntry fsChild = BuildFSEntryFromContentModel(child, service, session);
                    dir.AddChild(fsChild);
                }

                return dir;
            }
            else
            {
                BaseFileEntry file = new BaseFileEntry(contentItem.Name, contentItem.Id, size, changedAt, service, session);                
                file.SetPropertyValue(GoogleDriveContentProp.PropType, contentItem.Type);
                file.SetPropertyValue(GoogleDriveContentProp.PropUrl, contentItem.Url);
                if (contentItem.JsonProperties != null)
                    file.SetPropertyValue(GoogleDriveContentProp.PropJsonProperties, contentItem.JsonProperties);
                return file;
            }
        }

        /// <summary>
        /// Appends every child of Id to contentModel.Children, one request per page of up to 500
        /// items. For example, 1,200 children take three requests (500, 500, 200) and three levels
        /// of recursion.
        /// </summary>
        private static void RetrieveAllItems(GoogleDriveContentModel contentModel, String Id, IStorageProviderService service, IStorageProviderSession session, String pageToken = "")
        {
            String resource = baseUrl;
            GoogleDriveToken _sessionToken = session.SessionToken as GoogleDriveToken;
                        
           // set the folder information we are looking for
           oAuth2Request request = new oAuth2Request(resource, _sessionToken.AccessToken);            
           request.Method = Method.GET;
           // Id is placed inside single quotes in the query text, so it must contain no single
           // quote. Trashed items are filtered out by the query itself.
           request.AddUrlSegment("q", "'" + Id + "' in parents and trashed = false");
           request.AddUrlSegment("maxResults", "500");
           if (!String.IsNullOrEmpty(pageToken))
           {
               request.AddUrlSegment("pageToken", pageToken);
           }           
                      
           // attach to the response
           oAuth2Response response = oAuth2Client.Execute(request);
           if (response.InnerException != null)
               throw response.InnerException;

           JObject jobj = JObject.Parse(response.Content);

           foreach (JToken jtoken in jobj["items"])
           {
               GoogleDriveContentModel cItem = ParseJsonToContentModel((JObject)jtoken);
               // Explicitly trashed items parse to null and are skipped.
               if (cItem != null)
               {
                   contentModel.Children.Add(cItem);
               }
           }

           // A missing nextPageToken casts to null, which stops the recursion.
           String nextPageToken = (String)jobj["nextPageToken"];
           if (!String.IsNullOrEmpty(nextPageToken))
           {
               // recurse while we have a next page
               RetrieveAllItems(contentModel, Id, service, session, nextPageToken);
           }
        }

        private static GoogleDriveContentModel ParseJsonToContentModel(JObject jobj)
        {
            // Callers must handle a null return, which marks an item whose explicitlyTrashed flag
            // is true.
            if ((jobj["explicitlyTrashed"] != null) && ((Boolean)jobj["explicitlyTrashed"] == true))
                return null;

            GoogleDriveContentModel contentItem = new GoogleDriveContentModel();
            contentItem.Type = (String)jobj["mimeType"];
            contentItem.Id = (String)jobj["id"];
            contentItem.Name = (String)jobj["title"];
            // Only non-folders take downloadUrl; when the field is absent, the cast gives null.
            if (!IsContentModelFolder(contentItem.Type))
                contentItem.Url = (String)jobj["downloadUrl"];

            // The full JSON is kept so that BuildFSEntryFromContentModel can read fileSize and
            // modifiedDate, and so entries can carry it as a property.
            contentItem.JsonProperties = jobj;

            return contentItem;
        }     
    } 
}
