/*
 * Provides WebDAV storage on the generic provider. Each operation turns an entry's path into an
 * address below the configured service locator, builds a request for that method with a Basic
 * Authorization header from the session's credentials, and sends it through one helper that turns
 * every failure into a SharpBoxException. Folder listings come from PROPFIND replies read as DAV
 * XML and are written into the cached entry tree through the generic factory. Create, delete,
 * rename, move and copy change the cached tree only after the server has answered. A session must
 * exist first, because requests read their credentials and locator from it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using AppLimit.CloudComputing.SharpBox.Common.IO;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.WebDav
{
    /// <summary>
    /// WebDAV provider built on the generic service. Entries are addressed by their path below the
    /// configured address; every request carries the user name and password as basic credentials.
    /// </summary>
    internal class WebDavStorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Every element read from a PROPFIND reply is looked up in this namespace; an unqualified
        /// name would match nothing.
        /// </summary>
        private static readonly XNamespace Dav = "DAV:";

        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            // CreateRequest casts the session token to this type to build the Authorization
            // header, so only these credentials are accepted.
            return token is GenericNetworkCredentials;
        }

        /// <summary>
        /// The root is asked for once, so a wrong password or address fails here rather than on
        /// first use.
        /// </summary>
        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            var session = new WebDavStorageProviderSession(token as GenericNetworkCredentials, configuration as WebDavConfiguration, this);
            // Depth 0 asks only for the root's own properties, so the check costs one small reply
            // whatever the root holds.
            var request = CreateRequest(session, "PROPFIND", GetUrl(session, "/", true));
            request.Headers["Depth"] = "0";
            // The body is not needed; closing it frees the connection. A failure throws from
            // GetResponse, so no session is returned.
            GetResponse(session, request, "create session", "root").Close();
            return session;
        }

        /// <summary>
        /// Without a parent the name is the root; a folder's children are read when first needed.
        /// </summary>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            if (parent == null)
            {
                return GenericStorageProviderFactory.CreateDirectoryEntry(session, name);
            }
            return parent.GetChild(name, false);
        }

        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            // Files have nothing to re-read here; only a folder gets its children listed again.
            if (resource is ICloudDirectoryEntry)
            {
                RefreshChildsOfDirectory(session, resource as ICloudDirectoryEntry);
            }
        }

        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            var path = PathHelper.Combine(GenericHelper.GetResourcePath(parent), name);
            // MKCOL creates the folder. GetResponse throws on failure, so the entry is added to
            // the cache only once the server has accepted it.
            GetResponse(session, CreateRequest(session, "MKCOL", GetUrl(session, path, true)), "create folder", name).Close();
            return GenericStorageProviderFactory.CreateDirectoryEntry(session, name, parent);
        }

        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            // The server is asked first; the entry leaves its parent's cached children only if the
            // DELETE succeeded.
            GetResponse(session, CreateRequest(session, "DELETE", GetUrl(session, entry)), "delete", entry.Name).Close();
            var parent = entry.Parent as BaseDirectoryEntry;
            if (parent != null)
            {
                parent.RemoveChild(entry as BaseFileEntry);
            }
        }

        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            // A rename is a MOVE into the same parent under the new name; the cached name changes
            // only after the server has answered.
            Transfer(session, "MOVE", fsentry, fsentry.Parent, newName);
            (fsentry as BaseFileEntry).Name = newName;
        }

        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            // The destination keeps the entry's name. Once the server has moved it, the cached
            // entry is detached from its old parent and attached to the new one.
            Transfer(session, "MOVE", fsentry, newParent, fsentry.Name);

            // update the parent relation
            var parent = fsentry.Parent as BaseDirectoryEntry;
            if (parent != null)
            {
                parent.RemoveChild(fsentry as BaseFileEntry);
            }
            (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
        }

        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            return CopyResource(session, fsentry, newParent, fsentry.Name);
        }

        /// <summary>
        /// Folders are copied with everything in them; the copy's children are read when first
        /// needed.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName)
        {
            Transfer(session, "COPY", fsentry, newParent, newName);
            if (fsentry is ICloudDirectoryEntry)
            {
                // The returned entry is new and carries the local time, not the server's. A file
                // copy takes the length of its source.
                return GenericStorageProviderFactory.CreateDirectoryEntry(session, newName, DateTime.Now, newParent);
            }
            return GenericStorageProviderFactory.CreateFileSystemEntry(session, newName, DateTime.Now, fsentry.Length, newParent);
        }

        /// <summary>
        /// The content is read from the server while the caller reads the stream; disposing the
        /// stream closes the response.
        /// </summary>
        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            var response = GetResponse(session, CreateRequest(session, "GET", GetUrl(session, fileSystemEntry)), "download", fileSystemEntry.Name);
            var result = new BaseFileEntryDownloadStream(response.GetResponseStream(), fileSystemEntry);
            // The response is pushed onto the stream's disposables, so it stays open while the
            // caller reads and is closed with the stream.
            result._DisposableObjects.Push(response);
            return result;
        }

        /// <summary>
        /// Sends the data with one PUT, reporting the progress before the first block and after
        /// each block written.
        /// </summary>
        public override void UploadFile(FileOperationProgressChanged progressCallback, IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, long uploadSize)
        {
            // WebRequest.Create returns an HttpWebRequest for http and https addresses.
            // ContentLength and the buffering switch exist only on that type.
            var request = (HttpWebRequest)CreateRequest(session, "PUT", GetUrl(session, fileSystemEntry));
            request.ContentLength = uploadSize;
            // With the length declared and buffering off, the body goes straight to the server
            // instead of being held in memory. The source must then yield exactly uploadSize
            // bytes.
            request.AllowWriteStreamBuffering = false;

            var args = new FileDataTransferEventArgs { TotalBytes = uploadSize };
            var startTime = DateTime.Now;
            // The first report has CurrentBytes 0, so it shows 0 percent whenever the size is
            // positive.
            ReportProgress(progressCallback, args, startTime);
            try
            {
                using (var body = request.GetRequestStream())
                {
                    var buffer = new byte[64 * 1024];
                    int read;
                    // The loop reads until the source returns 0, whatever uploadSize says.
                    while ((read = targetDataStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        args.CurrentBytes += read;
                        ReportProgress(progressCallback, args, startTime);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors while the body is being written are converted here, with the same command
                // name that GetResponse uses.
                throw ExceptionParser.GetSharpBoxException(e, "upload", fileSystemEntry.Name, session.ServiceConfiguration.ServiceLocator.ToString());
            }
            // The server's answer is read only after the using block has closed the body stream.
            GetResponse(session, request, "upload", fileSystemEntry.Name).Close();

            // The cached length becomes the declared size, not a count of the bytes actually sent.
            GenericStorageProviderFactory.ModifyFileSystemEntryLength(fileSystemEntry, uploadSize);
        }

        private void ReportProgress(FileOperationProgressChanged progressCallback, FileDataTransferEventArgs args, DateTime startTime)
        {
            if (progressCallback == null)
            {
                return;
            }
            // Integer arithmetic truncates: 3 MB of 12 MB gives 25, and 1 byte of 3 gives 33. A
            // size of zero reports 100 at once.
            args.PercentageProgress = args.TotalBytes > 0 ? (int)(args.CurrentBytes * 100 / args.TotalBytes) : 100;
            // Rate in kilobits per second over the whole upload so far.
            var duration = (DateTime.Now - startTime).TotalSeconds;
            // Example: 1,000,000 bytes after 2 seconds gives 8,000,000 / 1000 / 2 = 4000. Before
            // any time has passed the rate is 0.
            args.TransferRateTotal = duration > 0 ? (float)(args.CurrentBytes * 8f / 1000f / duration) : 0;
            progressCallback(this, args);
        }

        /// <summary>
        /// Lists the folder with PROPFIND depth 1: every answer but the folder itself is a child.
        /// </summary>
        private void RefreshChildsOfDirectory(IStorageProviderSession session, ICloudDirectoryEntry dir)
        {
            var url = GetUrl(session, dir);
            var request = CreateRequest(session, "PROPFIND", url);
            // Depth 1 returns the folder itself and its direct children, not deeper levels.
            request.Headers["Depth"] = "1";

            XDocument listing;
            using (var response = GetResponse(session, request, "list", dir.Name))
            using (var content = response.GetResponseStream())
            {
                // The whole reply is loaded before the cache is touched, so a failed request or
                // unreadable XML leaves the old children in place.
                listing = XDocument.Load(content);
            }

            // The old children are dropped and the folder is marked as listed; the loop below
            // rebuilds the children from the reply.
            GenericStorageProviderFactory.ClearAllChilds(dir);
            (dir as BaseDirectoryEntry).SetDirRefreshedInitially(true);

            // The folder's own path, decoded and without a trailing slash, e.g. "/dav/my docs/"
            // becomes "/dav/my docs". Answers with the same path are the folder itself.
            var folderPath = Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/');
            foreach (var item in listing.Root.Elements(Dav + "response"))
            {
                // A href is a path or a full address; either is taken relative to the folder's.
                var path = Uri.UnescapeDataString(new Uri(url, item.Element(Dav + "href").Value).AbsolutePath).TrimEnd('/');
                if (path == folderPath)
                {
                    continue;
                }
                // The name is the last segment of the decoded path, e.g. "/dav/docs/a b.txt" gives
                // "a b.txt".
                var name = path.Substring(path.LastIndexOf('/') + 1);
                var modified = ReadProperty(item, "getlastmodified");
                // A missing date becomes the local time now; a present value that Parse cannot
                // read throws out of the listing.
                var modifiedTime = modified == null ? DateTime.Now : DateTime.Parse(modified, CultureInfo.InvariantCulture);

                // A collection element anywhere inside the answer, normally under resourcetype,
                // marks a folder.
                if (item.Descendants(Dav + "collection").Any())
                {
                    GenericStorageProviderFactory.CreateDirectoryEntry(session, name, modifiedTime, dir);
                }
                else
                {
                    var length = ReadProperty(item, "getcontentlength");
                    // A file without a content length is recorded with length 0.
                    GenericStorageProviderFactory.CreateFileSystemEntry(session, name, modifiedTime, length == null ? 0 : long.Parse(length), dir);
                }
            }
        }

        /// <summary>
        /// The first non-empty value of a property; properties the server does not have come back
        /// empty.
        /// </summary>
        private static string ReadProperty(XElement item, string name)
        {
            // A server may answer found properties in one propstat and missing ones as empty
            // elements in another; the empty ones are skipped. Null means none had a value.
            return item.Descendants(Dav + name).Select(e => e.Value).FirstOrDefault(v => v.Length > 0);
        }

        /// <summary>
        /// MOVE or COPY of an entry to the given name in the given folder.
        /// </summary>
        private static void Transfer(IStorageProviderSession session, string method, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName)
        {
            var target = PathHelper.Combine(GenericHelper.GetResourcePath(newParent), newName);
            var request = CreateRequest(session, method, GetUrl(session, fsentry));
            // Destination must be an absolute address. A folder's target is built as a folder
            // address, so it ends with "/".
            request.Headers["Destination"] = GetUrl(session, target, fsentry is ICloudDirectoryEntry).AbsoluteUri;
            // The method name in lower case, "move" or "copy", names the command in any error.
            GetResponse(session, request, method.ToLowerInvariant(), fsentry.Name).Close();
        }

        private static WebRequest CreateRequest(IStorageProviderSession session, string method, Uri url)
        {
            var credentials = session.SessionToken as GenericNetworkCredentials;
            var request = WebRequest.Create(url);
            request.Method = method;
            // The header is set by hand, so the credentials go with the first request instead of
            // waiting for a challenge. For example, "user" and "pass" give "Basic " followed by
            // the Base64 of "user:pass".
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.UserName + ":" + credentials.Password));
            return request;
        }

        private static WebResponse GetResponse(IStorageProviderSession session, WebRequest request, string commandName, string resourceName)
        {
            try
            {
                // For error status codes GetResponse throws a WebException, so those also end in
                // the catch below.
                return request.GetResponse();
            }
            catch (Exception e)
            {
                // Any exception, not only web errors, becomes a SharpBoxException naming the
                // command, the entry and the service locator.
                throw ExceptionParser.GetSharpBoxException(e, commandName, resourceName, session.ServiceConfiguration.ServiceLocator.ToString());
            }
        }

        private static Uri GetUrl(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            return GetUrl(session, GenericHelper.GetResourcePath(entry), entry is ICloudDirectoryEntry);
        }

        /// <summary>
        /// The address of a path from the storage's root, e.g. "/docs/a.txt", below the configured
        /// address; each name is escaped, and a folder's address ends with "/".
        /// </summary>
        private static Uri GetUrl(IStorageProviderSession session, string path, bool isFolder)
        {
            var names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString).ToArray();
            var url = session.ServiceConfiguration.ServiceLocator.AbsoluteUri.TrimEnd('/') + "/" + string.Join("/", names);
            return new Uri(isFolder && names.Length > 0 ? url + "/" : url);
        }
    }
}
