/*
 * Adapts the Box API to SharpBox's generic storage provider, covering tokens, sessions, folder
 * listing, downloads, uploads and share links. Authentication runs GetAuthenticationUrl and then
 * GetAccessToken, which share the token provider and one token object. CreateSession then builds
 * the BoxManager and stores the session that most other members read. Folder contents are loaded
 * two ways: the root and GetFolder use BoxManager calls that fetch each listed item again, while
 * other entries are refreshed by a signed GET whose JSON the JSON UpdateEntry overload copies onto
 * the entry, recursing into item_collection. Uploads go either through BoxManager in UploadFile or
 * through a multipart stream that CommitUploadStream completes once the stream is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using AppLimit.CloudComputing.SharpBox.Common.IO;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Common.Net.Json;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth;
using AppLimit.CloudComputing.SharpBox.Common.Net.Web;
using AppLimit.CloudComputing.SharpBox.Common.Net.Web.Http;

using BoxApi.V2;
using BoxApi.V2.Authentication.OAuth2;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxNet.Logic
{
    internal class VelrilinBoxNetStorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Set by CreateSession and cleared by CloseSession; IsValidSession, SignRequest and the
        /// entry constructors read it, so they depend on CreateSession having run first.
        /// </summary>
        BoxNetStorageProviderSession _session;
        /// <summary>
        /// Built in CreateSession from the token's access token; every BoxManager call in this
        /// class needs it, so none of them can run before a session exists.
        /// </summary>
        private BoxManager _boxManager = null;
        /// <summary>
        /// Created in GetAuthenticationUrl and used by GetAccessToken, so those two must be called
        /// in that order on the same instance.
        /// </summary>
        private TokenProvider _authenticator;
		/// <summary>
		/// The file Box returned for the most recent upload.
		/// </summary>
		private BoxApi.V2.Model.File _lastUploadedFile;

        /// <summary>
        /// One token shared by the two authentication steps: GetAuthenticationUrl sets the
        /// application key and secret, and GetAccessToken adds the OAuth data and returns this same
        /// object.
        /// </summary>
        private BoxNetToken _boxNetToken = new BoxNetToken();

		#region IStorageStorageProviderService

		public override void CloseSession (IStorageProviderSession session)
		{
			base.CloseSession (session);
			// Clearing the field makes IsValidSession report false, so signed requests stop until
			// a new session is created.
			_session = null;
		}

		/// <summary>
		/// Left empty; for uploads the request is finished by CommitUploadStream, which
		/// CreateUploadStream registers on the upload stream.
		/// </summary>
		public override void CommitStreamOperation (IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection direction, Stream notDisposedStream)
		{

		}

		public void CommitUploadStream (params object[] arg)
		{
			// The argument array is the one built in CreateUploadStream: service, request, upload
			// size, entry and stream. Indexes 2 and 4 are not read here.
			var service = arg[0] as OAuthService;
			var request = arg[1] as HttpWebRequest;
			var entry = arg[3] as BaseFileEntry;

			int statusCode;
			WebException we;
			var responseStream = service.PerformWebRequest(request, null, out statusCode,out we);

			// Box may answer 200 or 201 for an upload; any other code is turned into a
			// SharpBoxException by the helper.
			if (statusCode !=200 && statusCode != 201)
            {
                Exceptions.SharpBoxException.ThrowSharpBoxExceptionBasedOnHttpErrorCode(request, (HttpStatusCode)statusCode,we);
            }

	        string postResponse = responseStream == null ? null : new StreamReader(responseStream).ReadToEnd();

            JsonHelper jhelp = new JsonHelper();
            if (!jhelp.ParseJsonMessage(postResponse))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidFileOrDirectoryName);
            }

            // The upload response wraps the stored file in an entries list. Only its first element
            // is read, and its fields are copied onto the uploaded entry, which also gives the
            // entry its Box id.
            string strFileEntry = jhelp.GetListProperty("entries").First();
			
            if (!jhelp.ParseJsonMessage(strFileEntry))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotRetrieveDirectoryList);
            }

			UpdateEntry (jhelp, entry);
		}
		
		public override Stream CreateDownloadStream (IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
		{
			// The content endpoint is addressed by the id property that UpdateEntry and
			// GetItemsFromCollection store on each entry.
			string url = String.Format("https://api.box.com/2.0/files/{0}/content", fileSystemEntry.GetPropertyValue("id"));

			OAuthService service = new OAuthService() ;			
			BoxNetStorageProviderSession bSession = session as BoxNetStorageProviderSession;

			// create a new signed web request
			var request = service.CreateWebRequest(url, "GET", null, null, bSession.Context, bSession.SessionToken as BoxNetToken, null);
			var response = service.GetWebResponse(request);
			// The response is pushed onto the stream's disposable objects below, so it stays open
			// while the caller reads and is released when the download stream is disposed.
			var responseStream = service.GetResponseStream(response);
			// create the stream
			var downloadStream = new BaseFileEntryDownloadStream(responseStream, fileSystemEntry);
			// push objects which have to be disposed when stream goes out of scope
			downloadStream._DisposableObjects.Push(response);
			// return the stream
			return downloadStream;
		}

		public override IStorageProviderSession CreateSession (ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
		{
			// Any other token type yields no session and leaves the existing manager and session
			// unchanged.
			BoxNetToken bToken = token as BoxNetToken;
			if (bToken == null) {
				return null;
			}

			// create the manager used for all api calls
			_boxManager = new BoxManager(bToken.AccessToken);
			// The session is also kept in _session, which the helper methods read instead of their
			// session parameters.
			_session = new BoxNetStorageProviderSession(token, this, configuration, null);
			return _session;
		}

		public override ICloudStorageAccessToken LoadToken (Dictionary<string, string> tokendata)
		{
			string tokenType = tokendata[@"TokenCredType"];
			if (!tokenType.Equals(typeof(BoxNetToken).ToString())) {
				return null;
			}

			// try to get all data we need
			int expiration;
			DateTime issued;
			// Both parses use the invariant culture, matching StoreToken. If a parse fails, issued
			// stays DateTime.MinValue or expiration stays 0, and IsExpired then judges the token
			// with those values.
			DateTime.TryParse(tokendata[@"Issued"], CultureInfo.InvariantCulture, DateTimeStyles.None, out issued);
			int.TryParse(tokendata[@"Expiration"], NumberStyles.Integer, CultureInfo.InvariantCulture, out expiration);

			// build the token
			BoxNetToken token = new BoxNetToken(tokendata[@"TokenKey"], tokendata[@"TokenSecret"],
			    tokendata[@"AccessToken"],
				tokendata[@"TokenType"],
				tokendata[@"RefreshToken"],
			    expiration, issued);

			// An expired token is dropped rather than returned, so the caller must authenticate
			// again instead of reusing the stored data.
			if (!token.IsExpired) {
				return token;
			} else {
				return null;
			}
			
		}

		public override void RefreshResource (IStorageProviderSession session, ICloudFileSystemEntry resource)
		{
			UpdateEntry(resource as BaseFileEntry);
		}

		public override ICloudFileSystemEntry RequestResource (IStorageProviderSession session, String name, ICloudDirectoryEntry parent)
		{
            BaseFileEntry root;

            // Only the root can be requested, by an empty name or "/".
            if (string.IsNullOrEmpty(name) || name.Equals("/"))
            {
                root = (BaseFileEntry)GenericStorageProviderFactory.CreateDirectoryEntry(session, "/", null);
                // The id "0" is the folder that UpdateEntry asks BoxManager for in its root
                // branch; this entry has no parent, so UpdateEntry takes that branch.
                root.SetPropertyValue("id", "0");
            }
            else
            {
                throw new NotImplementedException("Not a root request.");
            }
            return UpdateEntry(root);

		}

		public override void StoreToken (IStorageProviderSession session, Dictionary<string, string> tokendata, ICloudStorageAccessToken token)
		{
			// cast to the BoxNet token object
			BoxNetToken bToken = token as BoxNetToken;
			// Non-Box tokens are skipped without writing anything.
			if (bToken == null) {
				return;
			}

			// store all relevant session information
			tokendata.Add (@"TokenKey",     bToken.TokenKey);
			// Dictionary.Add throws if a key is already present, so tokendata must not hold any of
			// these keys before the call.
			tokendata.Add (@"TokenSecret",  bToken.TokenSecret);
			tokendata.Add (@"AccessToken",  bToken.AccessToken);
			tokendata.Add (@"TokenType",    bToken.TokenType);
			tokendata.Add (@"RefreshToken", bToken.RefreshToken);
			
			// Numbers and dates are written in the invariant culture, and LoadToken reads them back
			// in the same culture.
			tokendata.Add (@"Expiration",   bToken.Expiration.ToString (CultureInfo.InvariantCulture));
			tokendata.Add(@"Issued",        bToken.Issued.ToString(CultureInfo.InvariantCulture));
		}

		public override bool VerifyAccessTokenType (ICloudStorageAccessToken token)
		{
			if (token is BoxNetToken) {
				return true;
			} else {
				return false;
			}
		}
		#endregion
		#region Helper Methods

		private static void SetPropertyValue (BaseFileEntry entry, string propertyName, JsonHelper jc)
		{
			entry.SetPropertyValue (propertyName, 
								   jc.GetProperty(propertyName));
		}

		private BaseFileEntry CreateEntry(JsonHelper jc)
        {
            String type = jc.GetProperty("type");

            // The placeholder names and zero size are overwritten by the JSON UpdateEntry right
            // after creation in UpdateChildEntries. Any type other than "file" becomes a directory
            // entry.
            return type == "file" ?
                new BaseFileEntry("Name", 0, DateTime.MinValue, this, _session) :
                new BaseDirectoryEntry("name", 0, DateTime.MinValue, this, _session);
        }

		private bool IsValidSession ()
		{
			if (_session == null) {
				return false;
			}

			// get the token
			BoxNetToken token = _session.SessionToken as BoxNetToken;
			// A null token also counts as invalid and closes the session below.
			if (token != null && !token.IsExpired) {
				return true;
			}

			// invalide session and return false
			CloseSession (_session);
			// CloseSession sets _session to null, so every later check fails until CreateSession
			// runs again.
			return false;
		}
		
		private string RequestResourceByUrl(string uriString, out int errorCode, String parameters, String method)
		{
			// -1 is the code left when the session check fails; UpdateEntry then sees a code other
			// than 200 and throws.
			errorCode = -1;
			if (!IsValidSession ()) {
				return null;
			}
			HttpService service = new HttpService();
			var request = service.CreateWebRequest(uriString, method);
			SignRequest(request);

			MemoryStream postBody = null;
			// Only POST and PUT send a form body. For GET the parameters are ignored and may be
			// null, as they are when UpdateEntry calls this.
			if (method == "POST" || method == "PUT") {
				request.ContentType = "application/x-www-form-urlencoded";
				postBody = parameters.ToStream();
			}

			WebException we;
			WebHeaderCollection hDummy;
			var responseStream = service.PerformWebRequest(request, null, postBody, out errorCode, out we, out hDummy);

			if (responseStream != null) {
				return new StreamReader(responseStream).ReadToEnd();
			}
			return null;
		}

		private void SignRequest (WebRequest webRequest)
		{
			// Callers run IsValidSession first, because this line dereferences _session and casts
			// its token to BoxNetToken.
			string authToken = ((BoxNetToken)_session.SessionToken).AccessToken;
			// The OAuth2 access token is sent as a bearer token in the Authorization header.
			webRequest.Headers.Add(System.Net.HttpRequestHeader.Authorization, "Bearer " + authToken);
		}

		private void UpdateChildEntries(BaseDirectoryEntry directory, string jsonString)
		{
			JsonHelper deserializer = new JsonHelper();
			if (!deserializer.ParseJsonMessage(jsonString))
			{
				throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotRetrieveDirectoryList);
			}
            
			int totalFileCount = deserializer.GetPropertyInt("total_count");
			List<string> serializedEntries = deserializer.GetListProperty("entries");

			// Existing children are dropped first, so the directory ends up holding exactly the
			// entries in this JSON.
			directory.ClearChilds();
			foreach (string strJsonItem in serializedEntries)
            {
                JsonHelper jhSub = new JsonHelper();
            
                if (!jhSub.ParseJsonMessage(strJsonItem))
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotRetrieveDirectoryList);
                }

                // Each child is built according to its JSON type, linked to this directory and
                // filled by UpdateEntry. A folder child that carries its own item_collection is
                // filled recursively the same way.
                BaseFileEntry childEntry = CreateEntry(jhSub);
				childEntry.Parent = directory;

				UpdateEntry(jhSub, childEntry);

                directory.AddChild(childEntry);
			}
		}

		private ICloudFileSystemEntry UpdateEntry (BaseFileEntry entry)
		{
			// An entry without a parent is treated as the root and loaded by BoxManager from
			// folder "0", whatever id it carries; it must be a directory entry.
			if (entry.Parent == null) {
				BaseDirectoryEntry directoryEntry = entry as BaseDirectoryEntry;
				var rootFolder = _boxManager.GetFolder("0");
				if (directoryEntry.Parent != null) {
					directoryEntry.Name = rootFolder.Name;
				}
				// The size is cast to long, and a missing modified date becomes the DateTime
				// default.
				directoryEntry.Length = (long)rootFolder.Size;
				directoryEntry.Modified = rootFolder.ModifiedAt.GetValueOrDefault();
				directoryEntry.SetPropertyValue("id", rootFolder.Id);

				// Children are replaced, so refreshing the root again does not duplicate them.
				directoryEntry.ClearChilds();
				directoryEntry.AddChilds(GetItemsFromCollection(rootFolder.ItemCollection));
				
				// IsDeleted is not set on this path, so the root is returned unless an earlier
				// JSON update marked it deleted.
				return entry.IsDeleted ? null : entry;
			}

			var id = entry.GetPropertyValue("id");

			var resourceType = "folders";
			if (!(entry is ICloudDirectoryEntry)) {
				resourceType = "files";
			}

			// The fields list covers everything the JSON UpdateEntry reads, including
			// item_collection for folders.
			var url = string.Format(CultureInfo.InvariantCulture, "https://api.box.com/2.0/{0}/{1}?fields=item_collection,type,id,name,modified_at,size,item_status", resourceType, id);

			int errorCode;
			var getResult = RequestResourceByUrl(url, out errorCode, null, "GET");

			// Any code other than 200 fails, including -1 from an invalid session, and the HTTP
			// code is wrapped as the inner exception.
			if (errorCode != 200) {
				var innerException = new HttpException(Convert.ToInt32(errorCode), "HTTP Error");
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotRetrieveDirectoryList, innerException);
			}

            JsonHelper jc = new JsonHelper();
            if (!jc.ParseJsonMessage(getResult))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotRetrieveDirectoryList);
            }

			UpdateEntry(jc, entry);
			// An entry whose item_status is not "active" is returned as null, even though its
			// fields have already been updated.
			return entry.IsDeleted ? null : entry;
		}

		private IEnumerable<BaseFileEntry> GetItemsFromCollection(BoxApi.V2.Model.Collection<BoxApi.V2.Model.Folder> itemCollection)
		{
			var results = new List<BaseFileEntry>();
			// Each item costs one more BoxManager call to fetch the full file or folder; items of
			// any other type are skipped.
			foreach (var item in itemCollection.Entries)
			{
				switch (item.Type)
				{
					case BoxApi.V2.Model.Enum.ResourceType.File:
						var file = _boxManager.GetFile(item.Id);
						// Unlike entries built in UpdateChildEntries, these are not given a Parent
						// here.
						var fileEntry = new BaseFileEntry(file.Name, (long)file.Size, file.ModifiedAt.GetValueOrDefault(), this, _session);
						fileEntry.SetPropertyValue("id", file.Id);
						results.Add(fileEntry);
						break;
					case BoxApi.V2.Model.Enum.ResourceType.Folder:
						var folder = _boxManager.GetFolder(item.Id);
						var folderEntry = new BaseDirectoryEntry(folder.Name, (long)folder.Size, folder.ModifiedAt.GetValueOrDefault(), this, _session);
						folderEntry.SetPropertyValue("id", folder.Id);
						results.Add(folderEntry);
						break;
				}
			}

			return results;
		}

		private void UpdateEntry (JsonHelper jc, BaseFileEntry entry)
		{
			DateTime modifiedAt = DateTime.MinValue;
			// The check compares against the text "null", which leaves the date at
			// DateTime.MinValue in that case.
			if (jc.GetProperty("modified_at") != "null")
			{
				modifiedAt = jc.GetDateTimeProperty("modified_at");
			}
			
			entry.Name = jc.GetProperty("name");
            entry.Length = jc.GetPropertyInt("size");
            entry.Modified = modifiedAt;
			// Any item_status other than "active" marks the entry deleted, and the URL-based
			// UpdateEntry turns that into a null result.
			entry.IsDeleted = jc.GetProperty("item_status") != "active";

			SetPropertyValue(entry, "id", jc);

			var directoryEntry = entry as BaseDirectoryEntry;
			if (directoryEntry == null)
			{
				return;
			}
			
			// Only directory entries reach this point. An empty or missing item_collection leaves
			// the current children in place.
			var items = jc.GetSubObjectJson("item_collection");
			if (!string.IsNullOrEmpty(items))
			{
				UpdateChildEntries(directoryEntry, items);
			}
		}

		#endregion

		#region Native API
		/// <summary>
		/// Gets the authentication url used to authenticate the user.
		/// </summary>
		/// <param name="redirectUrl">The url to redirect to after authentication.</param>
		/// <returns>Returns the authentication url.</returns>
		public String GetAuthenticationUrl(string applicationKey, string applicationSecret, string redirectUrl)
		{
			// create the initial session token
			_boxNetToken.TokenKey = applicationKey;
			_boxNetToken.TokenSecret = applicationSecret;
			
			// return the crafted URL
			_authenticator = new TokenProvider(applicationKey, applicationSecret);

			// The URL comes from the BoxApi token provider. The access code delivered to
			// redirectUrl is later passed to GetAccessToken.
			return _authenticator.GetAuthorizationUrl(redirectUrl);
		}

		/// <summary>
		/// Converts the entire OAuth authentication process data in a token which
		/// is used to create a session with the Box.net cloud service.
		/// </summary>
		/// <param name="accessCode">The access code.</param>
		/// <returns>Returns the complete token used to create a session.</returns>
		public ICloudStorageAccessToken GetAccessToken(String accessCode)
		{
			// This throws if GetAuthenticationUrl was never called, since _authenticator is only
			// created there.
			var oAuthToken = _authenticator.GetAccessToken(accessCode);
			_boxNetToken.AccessToken = oAuthToken.AccessToken;
			_boxNetToken.RefreshToken = oAuthToken.RefreshToken;
			_boxNetToken.Expiration = oAuthToken.ExpiresIn;
			// Issued is stamped with local time here; StoreToken persists it together with
			// Expiration.
			_boxNetToken.Issued = DateTime.Now;
			// The same token object is returned on every call, so a later exchange also changes
			// tokens handed out earlier.
			return _boxNetToken;
		}

		/// <summary>
		/// Gets a directory inside the file system hierarchy.
		/// </summary>
		/// <param name="session">The storage session.</param>
		/// <param name="path">The path to the directory</param>
		/// <param name="parent">The dirs parent. Can be null.</param>
		/// <returns>Returns the directory object or null if not found.</returns>
		public ICloudDirectoryEntry GetFolder(IStorageProviderSession session, string path, ICloudDirectoryEntry parent)
		{
            BaseFileEntry folderEntry;

            // do the easy thing first
            if (parent == null)
            {
                // With no parent, the path is ignored and the root folder "0" is loaded through
                // UpdateEntry's root branch.
                folderEntry = (BaseFileEntry)GenericStorageProviderFactory.CreateDirectoryEntry(session, path, null);
                folderEntry.SetPropertyValue("id", "0");
                return UpdateEntry(folderEntry) as ICloudDirectoryEntry;
            }

			// Only the last path segment is used: "/Docs/Reports/" trims to "Docs/Reports", splits
			// into two segments, and the name looked up is "Reports".
			var normalizedPath = path.Trim(new[] { '/' });
			var segments = normalizedPath.Split(new[] { '/' });
			var name = segments[segments.Length - 1];

            // create working directory entry
            folderEntry = (BaseFileEntry)GenericStorageProviderFactory.CreateDirectoryEntry(session, name, parent);
			GenericHelper.GetResourcePath(folderEntry);

			// we have to find the sub resource within its parent list
			ICloudFileSystemEntry subResource = null;
			// Matching against the parent's loaded children ignores case and surrounding slashes,
			// and the first match wins. A name not found among them returns null without a call to
			// Box.
			for (int i = 0; i < parent.Count; i++)
            {
                var child = parent.GetChild(i);
                string subName = child.Name.Trim(new[] { '/' }).ToLowerInvariant();
                if (subName == name.Trim(new[] { '/' }).ToLowerInvariant())
                {
                    subResource = child;
                    break;
                }
            }

			if (subResource == null)
			{
				return null;
			}

			var entryId = subResource.GetPropertyValue("id");
			// The folder is then fetched by the matched child's id, so the returned entry reflects
			// Box rather than the cached child.
			var folder = _boxManager.GetFolder(entryId);
			folderEntry.Name = folder.Name;
			folderEntry.Length = (long)folder.Size;
			folderEntry.Modified = folder.ModifiedAt.GetValueOrDefault();
			// Children come from the folder's item collection, with one BoxManager call per item.
			folderEntry.SetPropertyValue("id", folder.Id);
			(folderEntry as BaseDirectoryEntry).AddChilds(GetItemsFromCollection(folder.ItemCollection));

			return folderEntry as ICloudDirectoryEntry;
		}
		
		/// <summary>
		/// Uploads a file to a remote box.net directory.
		/// </summary>
		/// <param name="progressCallback">A callback function that indicates the progress of the upload.</param>
		/// <param name="session">The storage session.</param>
		/// <param name="fileSystemEntry">The file to upload.</param>
		/// <param name="targetDataStream">The writable stream containing the file's data.</param>
		/// <param name="length">The length of the data stream.</param>
		public void UploadFile(FileOperationProgressChanged progressCallback, IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, Stream targetDataStream, long length)
		{
			// The parent entry must carry its Box id, which becomes the target folder of the
			// upload.
			var parentId = fileSystemEntry.Parent.GetPropertyValue("id");
			BoxApi.V2.Model.File uploadedFile;
			try
			{
				uploadedFile = _boxManager.CreateFile(parentId, fileSystemEntry.Name, targetDataStream);
			}
			catch (BoxException be)
			{
				// Only a name clash is handled, by replacing the existing file; every other Box
				// error is rethrown unchanged.
				if (be.Error.Code == "item_name_in_use")
				{
					// The file already exists, so we need to determine its id.
					uploadedFile = OverwriteFile(_boxManager, parentId, fileSystemEntry.Name, targetDataStream);
				}
				else
				{
					throw;
				}
			}
			// The stored file's id is also written onto the entry, so later downloads and share
			// links address it.
			_lastUploadedFile = uploadedFile;
			(fileSystemEntry as BaseFileEntry).SetPropertyValue("id", uploadedFile.Id);
		}

		private static BoxApi.V2.Model.File OverwriteFile(BoxApi.V2.IUserManager boxManager, string parentId, string name, Stream targetDataStream)
		{
			var folder = boxManager.GetFolder(parentId);
			// The name comparison is ordinal and case-sensitive. If no file matches, nothing is
			// deleted and the create is simply tried again.
			foreach (var file in folder.Files)
			{
				if (file.Name.Equals(name))
				{
					boxManager.Delete(file);
					break;
				}
			}
			// The first create attempt may have read part of the stream, so it is rewound; the
			// stream must support seeking.
			targetDataStream.Seek(0, SeekOrigin.Begin);
			return boxManager.CreateFile(parentId, name, targetDataStream);
		}

		public override Stream CreateUploadStream (IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, long uploadSize)
		{
			if (!IsValidSession ()) {
				return null;
			}

			var service = new OAuthService();

			// we have to check if there is a existing upload for the named entry
			string url;
			Dictionary<string, string> webheaders = null;
			var name= fileSystemEntry.Name;
			// An existing child with the same name decides the endpoint: that file's own content
			// URL, or otherwise the generic content URL with the parent id sent as folder_id.
			var existingFile = fileSystemEntry.Parent.GetChild(name,false);
			if (existingFile != null) {
				url = string.Format ("https://api.box.com/2.0/files/{0}/content", existingFile.GetPropertyValue ("id"));
			} else {
				url = "https://api.box.com/2.0/files/content";
				webheaders = new Dictionary<string, string>{{ "folder_id",fileSystemEntry.Parent.GetPropertyValue ("id")}};
			}
			

			var request = service.CreateWebRequestMultiPartUpload(url, null);
			SignRequest(request);

			var uploadStream = service.GetRequestStreamMultiPartUpload (request, name, uploadSize, webheaders);
			// The array order must match the indexes CommitUploadStream reads: service at 0,
			// request at 1 and entry at 3.
			uploadStream.PushPostDisposeOperation (CommitUploadStream, new object[] {service,request,uploadSize,fileSystemEntry,uploadStream});

			return uploadStream;
		}

		public override string GetShareLink (IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
		{
			// A shared link with default settings is created on the file, found by its id, and
			// that link's URL is returned.
			var file = _boxManager.ShareFileLink(fileSystemEntry.GetPropertyValue("id"), new BoxApi.V2.Model.SharedLink());
			return file.SharedLink.Url;
		}

		#endregion
		
	}
}
