/*
 * Each operation builds a OneDriveRequest from the API base, a path and the session's
 * OneDriveToken, sends it through oAuth2Client, and turns any inner exception into a SharpBox
 * exception. Replies are parsed with dates left as text and mapped to OneDriveContentModel. The
 * entry builders then copy those models onto BaseFileEntry or BaseDirectoryEntry objects, and a
 * folder read through BuildContentModel is listed one level deep.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    /// <summary>
    /// Static helpers that turn storage operations into authorized requests against the Live
    /// Connect REST API (v5.0) and map the JSON replies onto SharpBox entries.
    /// </summary>
    internal class OneDriveContentHelper
    {
        private const string baseUrl = "https://apis.live.net/v5.0/";

        /// <summary>
        /// The path of the signed-in user's root folder.
        /// </summary>
        private const string rootFolder = "me/skydrive";

        private const string resourceUrl_User = "me";
        /// <summary>
        /// {id} is filled in by plain string replacement; for the root, Folder yields me/skydrive,
        /// so the listing path becomes me/skydrive/files.
        /// </summary>
        private const string resourceUrl_FolderItems = "{id}/files";
        private const string resourceUrl_Content = "{id}/content";

        public static JObject GetUserInformation(IStorageProviderSession session)
        {
            return ParseJson(Execute(session, resourceUrl_User, Method.GET, null).Content);
        }

        public static OneDriveContentModel GetRootContentModel(IStorageProviderService service, IStorageProviderSession session)
        {
            return BuildContentModel(rootFolder, service, session);
        }

        /// <summary>
        /// Reads the item; a folder or album is listed as well.
        /// </summary>
        public static OneDriveContentModel BuildContentModel(string id, IStorageProviderService service, IStorageProviderSession session)
        {
            // The item is read first, and its type decides whether a second request lists its
            // children, so a file costs one request and a folder two.
            OneDriveContentModel model = ParseJsonToContentModel(ParseJson(Execute(session, id, Method.GET, null).Content));
            if (IsContentModelFolder(model.Type))
            {
                // Children are listed by the ID from the reply, not by the ID passed in, so
                // reading rootFolder lists the root through its real ID.
                model.Children = GetChildrenInContentModel(model.Id, service, session);
            }
            return model;
        }

        public static List<OneDriveContentModel> GetChildrenInContentModel(string folderId, IStorageProviderService service, IStorageProviderSession session)
        {
            // Without a limit Live answers the whole folder in one reply.
            JObject listing = ParseJson(Execute(session, resourceUrl_FolderItems.Replace("{id}", Folder(folderId)), Method.GET, null).Content);
            List<OneDriveContentModel> children = new List<OneDriveContentModel>();
            // Each element of data becomes a child model with null Children, so folders deeper
            // down are not read here.
            foreach (JObject item in listing["data"])
            {
                children.Add(ParseJsonToContentModel(item));
            }
            return children;
        }

        public static OneDriveContentModel CreateFolder(IStorageProviderSession session, string name, string parentId)
        {
            // A POST to the parent folder with a name body creates the folder; an empty parent or
            // a parent of "0" creates it under the root.
            return ParseJsonToContentModel(ParseJson(Execute(session, Folder(parentId), Method.POST, new JObject { { "name", name } }).Content));
        }

        public static void DeleteItem(IStorageProviderSession session, string id)
        {
            // The reply to a delete is ignored; only an exception thrown by Execute reports a
            // failure.
            Execute(session, id, Method.DELETE, null);
        }

        /// <summary>
        /// Live's MOVE keeps the item's ID.
        /// </summary>
        public static OneDriveContentModel MoveFile(IStorageProviderSession session, string id, string targetFolderId)
        {
            // MOVE and COPY carry the destination folder in the body, and Folder maps the root to
            // me/skydrive.
            return ParseJsonToContentModel(ParseJson(Execute(session, id, Method.MOVE, new JObject { { "destination", Folder(targetFolderId) } }).Content));
        }

        /// <summary>
        /// The copy keeps the entry's name and gets a new ID.
        /// </summary>
        public static OneDriveContentModel CopyItem(IStorageProviderSession session, ICloudFileSystemEntry entry, string targetFolderId)
        {
            // The reply is mapped without listing, so a copied folder's model has null Children,
            // and an entry updated from it keeps its old children.
            return ParseJsonToContentModel(ParseJson(Execute(session, entry.ID, Method.COPY, new JObject { { "destination", Folder(targetFolderId) } }).Content));
        }

        public static OneDriveContentModel RenameItem(IStorageProviderSession session, string id, string newName)
        {
            return UpdateItem(session, id, "name", newName);
        }

        public static OneDriveContentModel UpdateItem(IStorageProviderSession session, string id, string key, string value)
        {
            // A PUT with a one-key body changes that one property; the reply carries no children.
            return ParseJsonToContentModel(ParseJson(Execute(session, id, Method.PUT, new JObject { { key, value } }).Content));
        }

        public static Stream CreateDownloadStream(IStorageProviderSession session, string id)
        {
            // The whole file is read into a byte array before the stream is returned, so memory
            // use grows with the file size.
            byte[] content = Execute(session, resourceUrl_Content.Replace("{id}", id), Method.GET, null).RawBytes;
            return new MemoryStream(content);
        }

        /// <summary>
        /// A multipart/form-data upload into the folder, which replaces a file of the same name.
        /// The progress is reported by the service only.
        /// </summary>
        public static OneDriveContentModel UploadFileStream(Stream targetDataStream, string fileName, string folderId, IStorageProviderService service, IStorageProviderSession session, FileOperationProgressChanged progressCallback, object progressContext)
        {
            // Uploads go to the folder's files path; an empty folderId uploads to the root.
            OneDriveRequest request = NewRequest(session, resourceUrl_FolderItems.Replace("{id}", Folder(folderId)), Method.POST);
            request.AddRequestFile(fileName, targetDataStream);
            JObject uploaded = ParseJson(Execute(request).Content);

            // The reply holds only id, name and source; the item is read for the rest.
            return BuildContentModel((string)uploaded["id"], service, session);
        }

        public static void UpdateFSEntryFromContentModel(ICloudFileSystemEntry fsEntry, OneDriveContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            // fsEntry must be a BaseFileEntry, which a BaseDirectoryEntry also is, and the
            // directory test below relies on that.
            BaseFileEntry entry = fsEntry as BaseFileEntry;
            JObject json = contentItem.JsonProperties;
            entry.Name = contentItem.Name;
            entry.ID = contentItem.Id;
            entry.SetPropertyValue(OneDriveContentProp.PropType, contentItem.Type);
            entry.SetPropertyValue(OneDriveContentProp.PropJsonProperties, json);
            // size and updated_time are copied only when the reply holds them, so a reply without
            // them keeps the entry's earlier values.
            if (json["size"] != null)
            {
                entry.Length = (long)json["size"];
            }
            if (json["updated_time"] != null)
            {
                // The value is still text because ParseJson turns date parsing off, and it is
                // parsed here with the invariant culture.
                entry.Modified = DateTime.Parse((string)json["updated_time"], CultureInfo.InvariantCulture);
            }

            BaseDirectoryEntry dir = fsEntry as BaseDirectoryEntry;
            if (dir == null)
            {
                // Only file entries get the download URL property.
                entry.SetPropertyValue(OneDriveContentProp.PropUrl, contentItem.Url);
            }
            else if (contentItem.Children != null)
            {
                // Only a listed folder replaces the children; an item reply (rename, update)
                // leaves them as they are.
                dir.ClearChilds();
                foreach (OneDriveContentModel child in contentItem.Children)
                {
                    // Each child is built recursively; listed children have no Children of their
                    // own, so the recursion stops one level down.
                    dir.AddChild(BuildFSEntryFromContentModel(child, service, session));
                }
                dir.SetDirRefreshedInitially(true);
            }
        }

        public static BaseFileEntry BuildFSEntryFromContentModel(OneDriveContentModel contentItem, IStorageProviderService service, IStorageProviderSession session)
        {
            // The entry starts with length 0 and the current time, and the update below replaces
            // these when the reply has size and updated_time.
            BaseFileEntry entry = IsContentModelFolder(contentItem.Type)
                ? new BaseDirectoryEntry(contentItem.Name, contentItem.Id, 0, DateTime.Now, service, session)
                : new BaseFileEntry(contentItem.Name, contentItem.Id, 0, DateTime.Now, service, session);
            UpdateFSEntryFromContentModel(entry, contentItem, service, session);
            return entry;
        }

        public static bool IsContentModelFolder(string type)
        {
            // Albums are handled as folders, so they are listed and become directory entries.
            return type == "folder" || type == "album";
        }

        /// <summary>
        /// The service names the root "0", or "" when an upload has no parent.
        /// </summary>
        private static string Folder(string id)
        {
            // For example, Folder("0") and Folder(null) both give me/skydrive, and any other ID is
            // returned unchanged.
            return (String.IsNullOrEmpty(id) || id == "0") ? rootFolder : id;
        }

        private static OneDriveRequest NewRequest(IStorageProviderSession session, string path, Method method)
        {
            OneDriveToken token = session.SessionToken as OneDriveToken;
            // The session token must be a OneDriveToken; its access token is sent with the
            // request.
            return new OneDriveRequest(baseUrl + path, token.AccessToken) { Method = method };
        }

        private static oAuth2Response Execute(IStorageProviderSession session, string path, Method method, JObject body)
        {
            OneDriveRequest request = NewRequest(session, path, method);
            if (body != null)
            {
                // Only the POST, MOVE, COPY and PUT callers pass a JSON body; the GET and DELETE
                // callers pass null.
                request.AddRequestBody(body);
            }
            return Execute(request);
        }

        private static oAuth2Response Execute(OneDriveRequest request)
        {
            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
            {
                // The SharpBox exception is built from the inner exception, the method name, the
                // request URL and the base address.
                throw ExceptionParser.GetSharpBoxException(response.InnerException, request.Method.ToString(), request.Url, baseUrl);
            }
            return response;
        }

        /// <summary>
        /// Dates stay text, as Live sent them.
        /// </summary>
        private static JObject ParseJson(string content)
        {
            // UpdateFSEntryFromContentModel relies on this, because it casts updated_time to a
            // string before parsing it.
            return JsonConvert.DeserializeObject<JObject>(content, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static OneDriveContentModel ParseJsonToContentModel(JObject jobj)
        {
            OneDriveContentModel contentItem = new OneDriveContentModel();
            contentItem.Id = (string)jobj["id"];
            contentItem.Name = (string)jobj["name"];
            contentItem.Type = (string)jobj["type"];
            // A key missing from the reply casts to null instead of throwing.
            contentItem.Url = (string)jobj["source"];
            // The whole reply is kept so that UpdateFSEntryFromContentModel can read size and
            // updated_time from it.
            contentItem.JsonProperties = jobj;
            return contentItem;
        }
    }
}
