using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic;
using AppLimit.CloudComputing.SharpBox.StorageProvider.FTP;
using AppLimit.CloudComputing.SharpBox.StorageProvider.FTP.Logic;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
using AppLimit.CloudComputing.SharpBox.StorageProvider.WebDav;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;
using AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// The way into a storage: open it with a configuration and a token, then browse and change
    /// it. Every operation goes to the service of the provider registered for the configuration.
    /// </summary>
    public class CloudStorage
    {
        public const string TokenCredType = "TokenCredType";

        /// <summary>
        /// Provider factories by configuration type and by the token types their services load.
        /// </summary>
        private static readonly Dictionary<Type, Func<GenericStorageProvider>> Providers = new Dictionary<Type, Func<GenericStorageProvider>>();

        private GenericStorageProvider _provider;

        /// <summary>
        /// Registers the built-in providers; it does nothing once they are registered.
        /// </summary>
        public static void EnsureStorageProviderIsRegistered()
        {
            lock (Providers)
            {
                if (Providers.Count > 0)
                {
                    return;
                }
                Register(() => new GenericStorageProvider(new VelrilinFtpStorageProviderService()), typeof(FtpConfiguration));
                Register(() => new GoogleDriveStorageProvider(), typeof(GoogleDriveConfiguration), typeof(GoogleDriveToken));
                Register(() => new GenericStorageProvider(new WebDavStorageProviderService()), typeof(WebDavConfiguration));
                Register(() => new GenericStorageProvider(new Box2StorageProviderService()), typeof(Box2Configuration), typeof(Box2Token));
                Register(() => new GenericStorageProvider(new VelrilinDropBoxStorageProviderService()), typeof(DropBoxConfiguration), typeof(DropBoxToken), typeof(DropBoxRequestToken));
                Register(() => new OneDriveStorageProvider(), typeof(OneDriveConfiguration), typeof(OneDriveToken));
                Register(() => new SharepointOnlineStorageProvider(), typeof(SharepointOnlineConfiguration));
                Register(() => new GenericStorageProvider(new EvernoteStorageProviderService()), typeof(EvernoteConfiguration), typeof(EvernoteToken), typeof(EvernoteRequestToken));
            }
        }

        private static void Register(Func<GenericStorageProvider> create, params Type[] keys)
        {
            foreach (var key in keys)
            {
                Providers.Add(key, create);
            }
        }

        /// <summary>
        /// The standard configuration of a cloud; param holds what that cloud needs to build it.
        /// </summary>
        public ICloudStorageConfiguration GetCloudConfiguration(nSupportedCloudConfigurations configtype, params object[] param)
        {
            switch (configtype)
            {
                case nSupportedCloudConfigurations.DropBox:
                    return DropBoxConfiguration.GetStandardConfiguration();
                case nSupportedCloudConfigurations.GoogleDrive:
                    return GoogleDriveConfiguration.GetStandardConfiguration();
                case nSupportedCloudConfigurations.WebDav:
                    return WebDavConfiguration.GetStandardConfiguration((Uri)param[0]);
                // The WebDAV clouds at a fixed address; StoreGate and CloudMe put the user in it.
                case nSupportedCloudConfigurations.SmartDrive:
                    return WebDavConfiguration.GetStandardConfiguration(new Uri("https://webdav.smartdrive.de/"));
                case nSupportedCloudConfigurations.BoxNet:
                    return WebDavConfiguration.GetStandardConfiguration(new Uri("https://dav.box.com/dav/"));
                case nSupportedCloudConfigurations.CloudMe:
                    return WebDavConfiguration.GetStandardConfiguration(new Uri("https://webdav.cloudme.com/" + ((GenericNetworkCredentials)param[0]).UserName + "/"));
                case nSupportedCloudConfigurations.StoreGate:
                    var user = ((GenericNetworkCredentials)param[0]).UserName;
                    return WebDavConfiguration.GetStandardConfiguration(new Uri("https://webdav1.storegate.com/" + user + "/home/" + user + "/"));
                case nSupportedCloudConfigurations.BoxV2:
                    return Box2Configuration.GetStandardConfiguration();
                case nSupportedCloudConfigurations.OneDrive:
                    return OneDriveConfiguration.GetStandardConfiguration();
                case nSupportedCloudConfigurations.SharepointOnline:
                    return SharepointOnlineConfiguration.GetStandardConfiguration((Uri)param[0]);
                case nSupportedCloudConfigurations.Evernote:
                    return EvernoteConfiguration.GetStandardConfiguration();
                default:
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorNoValidProvider);
            }
        }

        /// <summary>
        /// Opens the storage and returns the token of the new session. It throws when the token is
        /// missing or of a kind the provider does not take, or when the service refuses it.
        /// </summary>
        public ICloudStorageAccessToken Open(ICloudStorageConfiguration configuration, ICloudStorageAccessToken token)
        {
            if (configuration == null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorNoValidProvider);
            }
            if (token == null)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing);
            }

            var provider = CreateProvider(configuration.GetType());
            if (!provider.Service.VerifyAccessTokenType(token))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential);
            }

            // Credentials name their server only through the configuration.
            var credentials = token as GenericNetworkCredentials;
            if (credentials != null && credentials.ServerUrl == null)
            {
                credentials.ServerUrl = configuration.ServiceLocator;
            }

            var sessionToken = provider.Open(configuration, token);
            _provider = provider;
            return sessionToken;
        }

        /// <summary>
        /// Closes the session; a storage that is not open is left as it is.
        /// </summary>
        public void Close()
        {
            if (_provider != null)
            {
                _provider.Close();
                _provider = null;
            }
        }

        public ICloudDirectoryEntry GetRoot()
        {
            return Service.RequestResource(Session, "/", null) as ICloudDirectoryEntry;
        }

        /// <summary>
        /// The folder at a path from the root such as "/a/b", or null when there is none
        /// </summary>
        public ICloudDirectoryEntry GetFolder(string path)
        {
            var folder = GetRoot();
            foreach (var name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = GetFileSystemObject(name, folder) as ICloudDirectoryEntry;
                if (folder == null)
                {
                    return null;
                }
            }
            return folder;
        }

        /// <summary>
        /// The child of parent with that name, or null
        /// </summary>
        public ICloudFileSystemEntry GetFileSystemObject(string name, ICloudDirectoryEntry parent)
        {
            return Service.RequestResource(Session, name, parent);
        }

        /// <summary>
        /// Every child of parent with that name, for the services that allow several
        /// </summary>
        public List<ICloudFileSystemEntry> GetFileSystemObjects(string name, ICloudDirectoryEntry parent)
        {
            return Service.RequestResourceWithSameName(Session, name, parent);
        }

        public ICloudDirectoryEntry CreateFolder(string name, ICloudDirectoryEntry parent)
        {
            return Service.CreateResource(Session, name, parent) as ICloudDirectoryEntry;
        }

        /// <summary>
        /// Writes the data into the file of that name in parent, which is made when it is not there.
        /// </summary>
        public ICloudFileSystemEntry UploadFile(Stream data, string name, ICloudDirectoryEntry parent, FileOperationProgressChanged progressCallback = null, object progressContext = null)
        {
            var file = parent.GetChild(name, false) ?? GenericStorageProviderFactory.CreateFileSystemEntry(Session, name, DateTime.Now, 0, parent);
            Service.UploadResourceContent(Session, file, data, progressCallback, progressContext);
            return file;
        }

        public void DownloadFile(ICloudFileSystemEntry file, Stream target)
        {
            using (var data = Service.CreateDownloadStream(Session, file))
            {
                data.CopyTo(target);
                Service.CommitStreamOperation(Session, file, nTransferDirection.nDownload, data);
            }
        }

        public void DeleteFileSystemEntry(ICloudFileSystemEntry entry)
        {
            Service.DeleteResource(Session, entry);
        }

        public void RenameFileSystemEntry(ICloudFileSystemEntry entry, string newName)
        {
            Service.RenameResource(Session, entry, newName);
        }

        public void MoveFileSystemEntry(ICloudFileSystemEntry entry, ICloudDirectoryEntry newParent)
        {
            Service.MoveResource(Session, entry, newParent);
        }

        /// <summary>
        /// Copies the entry into newParent, under newName when one is given
        /// </summary>
        public ICloudFileSystemEntry CopyFileSystemEntry(ICloudFileSystemEntry entry, ICloudDirectoryEntry newParent, string newName = null)
        {
            return newName == null
                       ? Service.CopyResource(Session, entry, newParent)
                       : Service.CopyResource(Session, entry, newParent, newName);
        }

        public string GetShareLink(ICloudFileSystemEntry entry)
        {
            return Service.GetShareLink(Session, entry);
        }

        public string GetResourceUrl(ICloudFileSystemEntry entry, string additionalPath)
        {
            return Service.GetResourceUrl(Session, entry, additionalPath);
        }

        /// <summary>
        /// The metadata keys of the account, or of the entry when one is given
        /// </summary>
        public List<string> GetSupportedMetadataList(ICloudFileSystemEntry entry = null)
        {
            return entry == null
                       ? Service.GetSupportedMetadataList(Session)
                       : Service.GetSupportedMetadataList(Session, entry);
        }

        public Dictionary<string, object> GetMetaData(List<string> keys, ICloudFileSystemEntry entry = null)
        {
            return entry == null
                       ? Service.GetMetaData(Session, keys)
                       : Service.GetMetaData(Session, entry, keys);
        }

        public Dictionary<string, object> SetMetaData(Dictionary<string, string> metadata, ICloudFileSystemEntry entry = null)
        {
            return entry == null
                       ? Service.SetMetaData(Session, metadata)
                       : Service.SetMetaData(Session, entry, metadata);
        }

        public List<string> GetMetaDataSupportedValues(ICloudFileSystemEntry entry, string key)
        {
            return Service.GetMetaDataSupportedValues(Session, entry, key);
        }

        public string GetMetaDataType(ICloudFileSystemEntry entry, string key)
        {
            return Service.GetMetaDataType(Session, entry, key);
        }

        /// <summary>
        /// The token as text values, for LoadToken to rebuild it
        /// </summary>
        public Dictionary<string, string> StoreToken(ICloudStorageAccessToken token)
        {
            var tokendata = new Dictionary<string, string> { { TokenCredType, token.GetType().ToString() } };
            Service.StoreToken(Session, tokendata, token);
            return tokendata;
        }

        /// <summary>
        /// Rebuilds a token with the provider whose token type the data names
        /// </summary>
        public ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            EnsureStorageProviderIsRegistered();
            var tokenType = Providers.Keys.FirstOrDefault(type => type.ToString() == tokendata[TokenCredType]);
            return CreateProvider(tokenType).Service.LoadToken(tokendata);
        }

        private static GenericStorageProvider CreateProvider(Type key)
        {
            EnsureStorageProviderIsRegistered();
            Func<GenericStorageProvider> create;
            if (key == null || !Providers.TryGetValue(key, out create))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorNoValidProvider);
            }
            return create();
        }

        private GenericStorageProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorOpenProviderNeed);
                }
                return _provider;
            }
        }

        private IStorageProviderService Service
        {
            get { return Provider.Service; }
        }

        private IStorageProviderSession Session
        {
            get { return Provider.Session; }
        }
    }
}
