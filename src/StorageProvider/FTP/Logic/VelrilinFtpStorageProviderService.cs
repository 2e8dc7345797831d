using System;
using System.Linq;
using Starksoft.Net.Ftp;
using System.Net;
using System.IO;
using AppLimit.CloudComputing.SharpBox.StorageProvider;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.Common.IO;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.FTP;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.FTP.Logic
{
    /// <summary>
    /// Service provider entry for the FTP service provider. Every interaction
    /// with the server is passed through this entry point. At registration
    /// a type instance of this class will be passed to the provide interface
    /// of SharpBox.
    /// </summary>
    class VelrilinFtpStorageProviderService : GenericStorageProviderService
    {
        // We assume that every FTP connetion has it's own session. If wanted we could also chose
        // only a connection at one time and muliplex over this.
        readonly FtpClient _ftpClient = new FtpClient();

        private IStorageProviderSession _session;
        

        /// <summary>
        /// At the first time this method is called only the initial Logon token
        /// will be passed. After that the token passed here will be the one
        /// the service provider created by itself and returned to SharpBox for 
        /// session persistance.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            // Any ICredentials is accepted here, but CreateSession further requires
            // GenericNetworkCredentials.
            return (token is ICredentials);
        }

        /// <summary>
        /// Creates a new session instance that is used for all communicaiton
        /// with the storage provider. At the time this method is called the 
        /// configuration token here is the initial one created from the so called
        /// logon method and not one given back by the service provider itself.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            var netCreds = token as GenericNetworkCredentials;
            if (netCreds == null)
            {
                throw new ArgumentException("token");
            }

            // The host and port are taken from ServerUrl; its path is not applied.
            _ftpClient.Host = netCreds.ServerUrl.Host;
            _ftpClient.Port = netCreds.ServerUrl.Port;
            
            // Opening happens in the session call, so the single shared FtpClient holds one login
            // at a time. A second CreateSession call reopens that same client.
            _ftpClient.Open(netCreds.UserName, netCreds.Password);


            _session = new FtpStorageProviderSession(token, configuration as FtpConfiguration, this);

            return _session;
        }
        
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string name, ICloudDirectoryEntry parent)
        {
            ICloudFileSystemEntry retEntry = null;

            // check if upper folder especially if its the root folder 
            if (parent == null)
            {
                // return the new one
                retEntry = GenericStorageProviderFactory.CreateDirectoryEntry(session, name);
            }           
            else
            {
                retEntry = parent.GetChild(name, false);
            }

            if (retEntry is ICloudDirectoryEntry)
            {
                RefreshResource(session, retEntry as ICloudDirectoryEntry);
            }

            return retEntry;
        }

        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            if (resource is ICloudDirectoryEntry)
            {
                RefreshChildsOfDirectory(session, resource as ICloudDirectoryEntry);
            }                           
        }        

        public override void DeleteResource(IStorageProviderSession session, 
                                           ICloudFileSystemEntry entry)
        {
            if (entry is ICloudDirectoryEntry)
            {
                // Directory deletion depends on the server; many servers refuse to remove a
                // non-empty directory.
                _ftpClient.DeleteDirectory(GenericHelper.GetResourcePath(entry));
            }
            else
            {
                _ftpClient.DeleteFile(GenericHelper.GetResourcePath(entry));
            }
        }

        /// <summary>
        /// Moves an existing resource from one to another folder
        /// </summary>
        /// <param name="session">the session under which the move should happen</param>
        /// <param name="fsentry">the resource</param>
        /// <param name="newParent">the new parent folder for the resource</param>
        public override void MoveResource(IStorageProviderSession session, 
                                          ICloudFileSystemEntry fsentry,
                                          ICloudDirectoryEntry newParent) {

            this._ftpClient.MoveFile(GenericHelper.GetResourcePath(fsentry), PathHelper.Combine(GenericHelper.GetResourcePath(newParent), fsentry.Name));                                
          
            // update the parent relation
            (fsentry.Parent as BaseDirectoryEntry).RemoveChild(fsentry as BaseFileEntry);
            (newParent as BaseDirectoryEntry).AddChild(fsentry as BaseFileEntry);
                                         
        }

        /// <summary>
        /// Creates a stream that can be used for download from storage
        /// </summary>
        /// <param name="session">the session to use</param>
        /// <param name="fileSystemEntry">the file system entry to be downloaded</param>
        /// <returns>
        /// A stream to read the file system entry content
        /// </returns>
        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
         
           
                System.IO.Stream MyTargetStream = new System.IO.MemoryStream();

                // The file is downloaded fully into memory before the wrapper stream is returned.
                _ftpClient.GetFile(GenericHelper.GetResourcePath(fileSystemEntry), MyTargetStream, true);
                return new BaseFileEntryDownloadStream(MyTargetStream,fileSystemEntry);
        }

        public override void UploadFile(FileOperationProgressChanged progressCallback, IStorageProviderSession session,ICloudFileSystemEntry  fileSystemEntry,Stream targetDataStream, long uploadSize)
        {
       
                try
                {
                    // The full path is the parent's resource path plus the entry name; uploadSize
                    // and progressCallback are unused.
                    var remotePath = PathHelper.Combine(GenericHelper.GetResourcePath(fileSystemEntry.Parent), fileSystemEntry.Name);

                    _ftpClient.PutFile(targetDataStream, remotePath, FileAction.Create);
            
                }
                catch (global::System.Exception)
                {
                    // Rethrowing with a bare throw keeps the original stack trace.
                    throw;
                }


         }

        /// <summary>
        /// Callers must use UploadFile instead; this override always throws.
        /// </summary>
        public override Stream CreateUploadStream(IStorageProviderSession session,ICloudFileSystemEntry fileSystemEntry,long uploadSize)
        {
            
            throw new NotImplementedException("CreateUploadStream is not implemented for FTP");
        }

        /// <summary>
        /// After an download or upload operation has be finished the service provider
        /// must be called to ensure that file system entry have up to date properties.
        /// This is important for an upload operation.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="fileSystemEntry"></param>
        /// <param name="direction">the direction for the transfer</param>
        /// <param name="notDisposedStream">notDisposedStream if the DisposeStream flag is set to false. otherwise null</param>
        public override void CommitStreamOperation(IStorageProviderSession session, 
                                      ICloudFileSystemEntry fileSystemEntry,
                                      nTransferDirection direction,
                                      Stream notDisposedStream)
        {

        }

        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session,string name, ICloudDirectoryEntry parent)
        {
            // create directory
            _ftpClient.MakeDirectory(PathHelper.Combine(GenericHelper.GetResourcePath(parent), name));
            
            // return the new one
            return GenericStorageProviderFactory.CreateDirectoryEntry(session, name, parent);
        }

        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            
            _ftpClient.Rename(GenericHelper.GetResourcePath(fsentry), PathHelper.Combine(GenericHelper.GetResourcePath(fsentry.Parent), newName));
            (fsentry as BaseFileEntry).Name = newName;
        }

        private void RefreshChildsOfDirectory(IStorageProviderSession session,ICloudDirectoryEntry dir)
        {
            // drop all childs
            GenericStorageProviderFactory.ClearAllChilds(dir);

            // get the current folder list
            var path = GenericHelper.GetResourcePath(dir);
            // Unknown item types abort the whole refresh with NotSupportedException, leaving a
            // partly filled directory.
            var list = _ftpClient.GetDirList(path);
            // An empty listing marks the directory as refreshed, so it is not treated as never
            // loaded.
            if (list.Count == 0)
            {
                (dir as BaseDirectoryEntry).SetDirRefreshedInitially(true);
            }

            // walk through all items
            foreach (var folderItem in list)
            {
                switch (folderItem.ItemType)
                {
                    case FtpItemType.File:
                        GenericStorageProviderFactory.CreateFileSystemEntry(session, folderItem.Name, folderItem.Modified, folderItem.Size,dir);
                        break;

                    case FtpItemType.Directory:
                        GenericStorageProviderFactory.CreateDirectoryEntry(session, folderItem.Name, folderItem.Modified, dir);
                        break;

                    case FtpItemType.SymbolicLink:
                        // Links are not supported: they are left out of the listing.
                        break;

                    default:
                        throw new NotSupportedException("Ftp item type is not supported.");
                }                
            }
        }

        /// <summary>
        /// Pulls a new folder from the storage provider
        /// </summary>
        /// <param name="path">the path of the folder</param>
        /// <param name="parentParamEntry">the parent of the new folder</param>
        /// <returns>a new folder or null if an error occurs</returns>
        public ICloudDirectoryEntry GetFolder(IStorageProviderSession session,string path, ICloudDirectoryEntry parentParamEntry)
        {

            var pathtofolder = string.Empty;
            var resourcePath = string.Empty;
            ICloudDirectoryEntry parent;
            if (parentParamEntry == null)
            {
                parent = GenericStorageProviderFactory.CreateDirectoryEntry(session, path);  

            }
            else
            {
                // Unlike the DropBox provider, the full path string is used as the entry name
                // here, with no splitting.
                parent = GenericStorageProviderFactory.CreateDirectoryEntry(session, path, parentParamEntry);
                pathtofolder = GenericHelper.GetResourcePath(parent);
            }

            // resourcePath is always empty, so a root call lists "/" and a nested call lists its
            // path with a trailing slash.
            var actualpath = pathtofolder + "/" + resourcePath;
            var list = _ftpClient.GetDirList(actualpath);
            if (list.Count == 0)
            {
                (parent as BaseDirectoryEntry).SetDirRefreshedInitially(true);
                return parent;
            }

            // walk through all items
            foreach (var folderItem in list)
            {
                switch (folderItem.ItemType)
                {
                    case FtpItemType.File:
                        GenericStorageProviderFactory.CreateFileSystemEntry(session, folderItem.Name, folderItem.Modified, folderItem.Size,parent);
                        break;

                    case FtpItemType.Directory:
                        GenericStorageProviderFactory.CreateDirectoryEntry(session, folderItem.Name, folderItem.Modified, parent);
                        break;

                    case FtpItemType.SymbolicLink:
                        // Links are not supported: they are left out of the listing.
                        break;

                    default:
                        throw new NotSupportedException("Ftp item type is not supported.");
                }
            }            
            return parent;
        }
    }
}
