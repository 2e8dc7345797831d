/*
 * Adapts a DropNet client to SharpBox's generic storage provider contract for a Dropbox account. A
 * single DropNetClient is held per service instance and is created by whichever of CreateSession,
 * LoadToken, GetAuthenticationUrl or GetAccessToken(configuration, ...) runs first; later calls
 * reuse it, so keys passed to them afterwards are ignored. StoreToken turns tokens into string
 * dictionaries, and LoadToken turns those dictionaries back into tokens. File operations turn
 * entries into server paths with GenericHelper.GetResourcePath, call the client, then mirror the
 * change in the in-memory entry tree. Directory contents come from one GetMetaData call each and
 * are rebuilt as child entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DropNet;
using DropNet.Models;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;
using AppLimit.CloudComputing.SharpBox.StorageProvider;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox.Logic;

namespace AppLimit.CloudComputing.SharpBox
{    
    public class VelrilinDropBoxStorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Every file operation and the parameterless GetAccessToken use this client, so one of the
        /// creating methods must have run first on the same instance.
        /// </summary>
        private DropNetClient _client;
        /// <summary>
        /// Each CreateSession call replaces this field; only the latest session is kept.
        /// </summary>
        private IStorageProviderSession _session;

        /// <summary>
        /// Dictionary keys shared by StoreToken and LoadToken. Despite their names, the Username
        /// and Password keys hold the OAuth token key and token secret, not a login.
        /// </summary>
        public const string TokenDropBoxCredUsername = "TokenDropBoxUsername";
        public const string TokenDropBoxCredPassword = "TokenDropBoxPassword";
        public const string TokenDropBoxAppKey = "TokenDropBoxAppKey";
        public const string TokenDropBoxAppSecret = "TokenDropBoxAppSecret";

        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            // CreateSession casts the token to DropBoxToken as well, so callers are expected to
            // pass this check first.
            return (token is DropBoxToken);
        }

        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token,
                                                      ICloudStorageConfiguration configuration)
        {
            var dboxtoken = token as DropBoxToken;

            // An existing client is kept, so a later session with a different token still uses the
            // first client's keys.
            if (_client == null)
            {
                _client = new DropNetClient(dboxtoken.BaseTokenInformation.ConsumerKey, dboxtoken.BaseTokenInformation.ConsumerSecret, dboxtoken.TokenKey, dboxtoken.TokenSecret);
            }
            _session = new DropBoxStorageProviderSession(dboxtoken,
                                                         configuration as DropBoxConfiguration,
                                                         null, this);
            return _session;
        }

        public override void StoreToken(IStorageProviderSession session,
                              Dictionary<string, string> tokendata, ICloudStorageAccessToken token)
        {
            // A request token stores only its wrapped real token's key and secret, under the app
            // key and app secret names; LoadToken reads the same two keys back. Dictionary.Add
            // throws if a key is already present, so tokendata must not already contain any of
            // these keys.
            if (token is DropBoxRequestToken)
            {
                var drToken = token as DropBoxRequestToken;
                tokendata.Add(TokenDropBoxAppKey, (drToken).RealToken.TokenKey);
                tokendata.Add(TokenDropBoxAppSecret, (drToken).RealToken.TokenSecret);
            }
            else
            {
                // A full token writes six entries: the token pair, the consumer pair from
                // BaseTokenInformation and the plane pair.
                var drToken = token as DropBoxToken;
                //Add additional attributes to the token data
                tokendata.Add(TokenDropBoxCredPassword, drToken.TokenSecret);
                tokendata.Add(TokenDropBoxCredUsername, drToken.TokenKey);
                tokendata.Add(TokenDropBoxAppKey, drToken.BaseTokenInformation.ConsumerKey);
                tokendata.Add(TokenDropBoxAppSecret, drToken.BaseTokenInformation.ConsumerSecret);
                tokendata.Add("PlaneToken", drToken.PlaneToken);
                tokendata.Add("PlaneSecret", drToken.PlaneSecret);
            }
        }

        /// <summary>
        /// Load a CloudStorage token from a token dictionary
        /// </summary>
        /// <param name="tokendata">The token dictionary data</param>
        /// <returns>the token</returns>
        public override ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            // TokenCredType must be present, or the indexer throws KeyNotFoundException. Its value
            // is compared with Type.ToString, which gives the namespace-qualified type name.
            var tokenType = tokendata["TokenCredType"];

            if (tokenType.Equals(typeof(DropBoxToken).ToString()))
            {
                var planeToken = tokendata["PlaneToken"];
                var planeSecret = tokendata["PlaneSecret"];
                var tokenSecret = tokendata[TokenDropBoxCredPassword];
                var tokenKey = tokendata[TokenDropBoxCredUsername];

                //Recreate the base token
                var tokeninfo = new DropBoxBaseTokenInformation();
                tokeninfo.ConsumerKey = tokendata[TokenDropBoxAppKey];
                tokeninfo.ConsumerSecret = tokendata[TokenDropBoxAppSecret];


                //Create the actual token
                var drToken = new DropBoxToken(tokenKey, tokenSecret, tokeninfo);
                // The token key and secret and the plane pair are restored separately, because the
                // client below is built from the plane pair.
                drToken.PlaneToken = planeToken;
                drToken.PlaneSecret = planeSecret;
                // This client is built with consumer key and secret first and the plane token
                // second.
                if (_client == null) {
                    _client = new DropNetClient(tokeninfo.ConsumerKey, tokeninfo.ConsumerSecret, drToken.PlaneToken, drToken.PlaneSecret);
                }
                return drToken;
            }
            else if (tokenType.Equals(typeof(DropBoxRequestToken).ToString()))
            {
                var appSecret = tokendata[TokenDropBoxAppSecret];
                var appKey = tokendata[TokenDropBoxAppKey];


                // The key and secret written by StoreToken are rebuilt into an OAuthToken in the
                // same key-then-secret order.
                return new DropBoxRequestToken(new OAuthToken(appKey, appSecret));
            }
            else
            {
                // Any other TokenCredType value ends here with an exception instead of a null
                // token.
                throw new InvalidCastException("Token type not supported through this provider");

            }
        }



        /// <summary>
        /// Request the content of a file entry.
        /// If this method is called for a file entry the fail will be
        /// returned. For directory entries the content will be feteched directly
        /// after calling this method.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            // With no parent, the name becomes a new root entry; otherwise the child is taken from
            // the cached tree. Only directories are refreshed, so a file comes back as it is
            // cached.
            var result = parent == null
                             ? GenericStorageProviderFactory.CreateDirectoryEntry(session, name)
                             : parent.GetChild(name, false);

            if (result is ICloudDirectoryEntry)
            {
                RefreshResource(session, result as ICloudDirectoryEntry);
            }

            return result;
        }

        
        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            // The server's reply supplies the new entry's name, size and date. The entry is
            // attached to the cached parent only when that parent is a BaseDirectoryEntry.
            var result = _client.CreateFolder(Path.Combine (GenericHelper.GetResourcePath(parent),name));
            var entry = new BaseDirectoryEntry(result.Name, result.Bytes, result.ModifiedDate, this, session);
            if (parent is BaseDirectoryEntry)
                (parent as BaseDirectoryEntry).AddChild(entry);
            return entry;
        }

        
        /// <summary>
        /// Locally only the entry's Name changes; it stays under the same parent object.
        /// </summary>
        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            // The destination path is the entry's own folder plus the new name.
            _client.Move(GenericHelper.GetResourcePath(fsentry), Path.Combine(GenericHelper.GetResourcePath(fsentry.Parent), newName));
            (fsentry as BaseFileEntry).Name = newName;
        }

        
        /// <summary>
        /// The entry stays in its parent's cached child list until a later RefreshResource rebuilds
        /// that list.
        /// </summary>
        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            // Failures surface only as exceptions from the client.
            _client.Delete(GenericHelper.GetResourcePath(entry));
        }

        
        /// <summary>
        /// The server move runs first, so if Move throws, the local tree is not rewired.
        /// </summary>
        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            // The destination is the new parent's own path with the entry's name appended.
            _client.Move(GenericHelper.GetResourcePath(fsentry),
                                            Path.Combine(GenericHelper.GetResourcePath(newParent), fsentry.Name));
            (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
            (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
        }

        
        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            // The whole file is read into a byte array before anything is returned, so memory use
            // grows with file size. The MemoryStream wraps that array and starts at position 0.
            var content = _client.GetFile(GenericHelper.GetResourcePath(fileSystemEntry));
            return new MemoryStream(content);
        }
        
        public override Stream CreateUploadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, long uploadSize)
        {
            // Uploads go through UploadFile instead.
            throw new NotImplementedException("CreateUploadStream is not implemented for Drop Box");
        }

        /// <summary>
        /// The length and progressCallback are unused, and the client is asked to
        /// overwrite an existing file of the same name.
        /// </summary>
        public override void UploadFile(FileOperationProgressChanged progressCallback, IStorageProviderSession session,ICloudFileSystemEntry  fileSystemEntry,Stream targetDataStream, long length)
        {
            this._client.UploadFile(GenericHelper.GetResourcePath(fileSystemEntry.Parent), fileSystemEntry.Name, targetDataStream, true, null);
        }
        
        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            // The Is_Dir test below compares against this value. Since it is always true, every
            // directory item takes the CreateDirectoryEntry branch.
            var overwriteexisting = true;
            var dir = resource as BaseDirectoryEntry;
            // Children are dropped before the server call, so if GetMetaData throws, the directory
            // is left empty in memory.
            GenericStorageProviderFactory.ClearAllChilds(dir);
            var path = GenericHelper.GetResourcePath(dir);
            var res = _client.GetMetaData(path);
            // Only an empty listing sets the refreshed-initially flag here.
            if (res.Contents.Count == 0)
            {
                dir.SetDirRefreshedInitially(true);
            }
            foreach (var folderItem in res.Contents)
            {
                if (folderItem.Is_Dir)
                {
                    if (folderItem.Is_Dir == overwriteexisting)
                    {
                        GenericStorageProviderFactory.CreateDirectoryEntry(session, folderItem.Name,
                                                                           folderItem.ModifiedDate, dir);
                    }
                    else
                    {
                        throw new NotSupportedException("DropBox item type is not supported.");
                    }
                }
                else
                {
                    GenericStorageProviderFactory.CreateFileSystemEntry(session, folderItem.Name, folderItem.ModifiedDate, folderItem.Bytes,dir);
                    
                }
            }
        }


        /// <summary>
        /// Builds a new directory entry for path and fills it from one metadata call, much like
        /// RefreshResource but without clearing existing children first.
        /// </summary>
        public ICloudDirectoryEntry GetFolder(IStorageProviderSession session, string path, ICloudDirectoryEntry parent)
        {
            Boolean overwriteexisting = true;
            // pathtofolder stays empty only for the root, so the root case lists "/".
            var pathtofolder = string.Empty;
            var resourcePath = string.Empty;
            ICloudDirectoryEntry folder;
            if (parent == null)
            {
                folder = GenericStorageProviderFactory.CreateDirectoryEntry(session, path);        
                // Trailing slashes are trimmed so the '/' appended below is not doubled.
                pathtofolder = GenericHelper.GetResourcePath(folder).TrimEnd('/');
            }
            else
            {
                // Only the last path segment names the new entry. For example, '/a/b/c/' trims to
                // 'a/b/c' and splits into three parts, and 'c' is created under parent.
                var trimmedPath = path.Trim(new[] {'/'});
                var paths = trimmedPath.Split(new[] {'/'});  
                var foldername  = paths[paths.Length - 1];
                
                folder = GenericStorageProviderFactory.CreateDirectoryEntry(session, foldername, parent);
                pathtofolder = GenericHelper.GetResourcePath(folder);
                
            }
            
            // resourcePath is empty, so the queried path is pathtofolder plus a single '/'; for
            // example, '/Docs' is queried as '/Docs/'.
            var actualpath = pathtofolder + "/" + resourcePath;
            var res = _client.GetMetaData(actualpath);
            if (res.Contents.Count == 0)
            {
                (folder as BaseDirectoryEntry).SetDirRefreshedInitially(true);
                return folder;
            }            
            
            foreach (var folderItem in res.Contents)
            {
                if (folderItem.Is_Dir)
                {
                    if (folderItem.Is_Dir == overwriteexisting)
                    {
                        GenericStorageProviderFactory.CreateDirectoryEntry(session, folderItem.Name,
                                                                           folderItem.ModifiedDate, folder);
                    }
                    else
                    {
                        throw new NotSupportedException("DropBox item type is not supported.");
                    }
                }
                else
                {
                    GenericStorageProviderFactory.CreateFileSystemEntry(session, folderItem.Name, folderItem.ModifiedDate, folderItem.Bytes, folder);
                    
                }
            }
            return folder;
        }


        //Authentication
        public string GetAuthenticationUrl(DropBoxConfiguration configuration,
            string applicationKey, string applicationSecret)
        {
            // An existing client has its UserLogin cleared and keeps its original keys;
            // applicationKey and applicationSecret are used only when no client exists yet.
            if (_client != null)   {
               _client.UserLogin =  null;

            }
            if (_client == null) {
                _client = new DropNetClient(applicationKey, applicationSecret,DropNetClient.AuthenticationMethod.OAuth);
            }
            // The flow is finished by calling GetAccessToken later on this same service instance,
            // because both methods use the one _client.
            return _client.GetTokenAndBuildUrl("turboapp");
            
        }

        public ICloudStorageAccessToken GetAccessToken()
        {
            // This overload wraps only access_token.Token, with no secret and no consumer keys,
            // unlike the overload below.
            var access_token = _client.GetAccessToken();

            return new DropBoxToken(access_token.Token);

        }

        /// <summary>
        /// Ges the configuration token to access the users dropbox
        /// </summary>
        /// <param name="configuration">the dropbox configuration</param>
        /// <param name="applicationKey">the dropbox application key</param>
        /// <param name="applicationSecret">the dropbox application secret key</param>
        /// <returns>the access token for the users dropbox</returns>
        public ICloudStorageAccessToken GetAccessToken(DropBoxConfiguration configuration, string applicationKey, string applicationSecret)
        {
            // A client with no user token is built only if none exists. Usually the client set up
            // by GetAuthenticationUrl is reused, so its state is what gets exchanged.
            if (_client == null)
            {
                _client = new DropNetClient(applicationKey, applicationSecret, null, null);
            }
            var access_token = _client.GetAccessToken();
            var OAuthBasetoken = new DropBoxBaseTokenInformation();
            OAuthBasetoken.ConsumerKey = applicationKey;
            OAuthBasetoken.ConsumerSecret = applicationSecret;
            // The token pair and the plane pair hold the same values here; LoadToken later builds
            // its client from the plane pair.
            return new DropBoxToken(access_token.Token, access_token.Secret, OAuthBasetoken) { PlaneToken = access_token.Token, PlaneSecret = access_token.Secret };
        }
        
        public override string GetShareLink(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {

            // The path is rebuilt from the parent's path plus the entry name, the second argument
            // is passed as true, and only the Url of the result is returned.
            var share = _client.GetShare(Path.Combine(GenericHelper.GetResourcePath(fileSystemEntry.Parent), fileSystemEntry.Name),true);
            return share.Url;
        }

        
    }
}
