// Stand-in for the Starksoft.Net.Ftp library: FtpClient hands every call on to FluentFTP.
using System;
using System.IO;
using System.Linq;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Starksoft.Net.Ftp
{
    /// <summary>A plain (unencrypted) FTP client for one server.</summary>
    public class FtpClient
    {
        private FluentFTP.FtpClient _client;

        /// <summary>Name or address of the server.</summary>
        public string Host { get; set; }

        /// <summary>Port of the server; 21 unless set.</summary>
        public int Port { get; set; } = 21;

        /// <summary>True while connected and logged in.</summary>
        public bool IsLoggingOn => _client != null && _client.IsConnected && _client.IsAuthenticated;

        /// <summary>Connects to Host on Port and logs in; throws if either fails. Closes any earlier connection first.</summary>
        public void Open(string user, string password)
        {
            Close();
            var client = new FluentFTP.FtpClient(Host, user, password, Port);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            _client = client;
        }

        private void Close()
        {
            if (_client == null)
                return;
            try { _client.Disconnect(); } catch (Exception) { /* the connection is dropped anyway */ }
            _client.Dispose();
            _client = null;
        }

        /// <summary>Lists the entries of a remote directory with LIST, so links show as links.</summary>
        public FtpItemCollection GetDirList(string path)
        {
            var items = Connected.GetListing(path, FtpListOption.ForceList)
                .Where(i => i.Name != "." && i.Name != "..")
                .Select(i => new FtpItem { Name = i.Name, Modified = i.Modified, Size = i.Size, ItemType = ToItemType(i.Type) });
            return new FtpItemCollection(items);
        }

        /// <summary>Downloads a remote file into outStream; restart is not used.</summary>
        public void GetFile(string remotePath, Stream outStream, bool restart)
        {
            if (!Connected.DownloadStream(outStream, remotePath))
                throw new FtpException("Download of '" + remotePath + "' failed.");
        }

        /// <summary>Uploads inStream as a remote file, overwriting an existing one.</summary>
        public void PutFile(Stream inStream, string remotePath, FileAction action)
        {
            if (Connected.UploadStream(inStream, remotePath, FtpRemoteExists.Overwrite) == FtpStatus.Failed)
                throw new FtpException("Upload to '" + remotePath + "' failed.");
        }

        /// <summary>Creates a remote directory.</summary>
        public void MakeDirectory(string path)
        {
            Connected.CreateDirectory(path);
        }

        /// <summary>Removes a remote directory (RMD): the server decides whether a non-empty one may go.</summary>
        public void DeleteDirectory(string path)
        {
            var reply = Connected.Execute("RMD " + path);
            if (!reply.Success)
                throw new FtpCommandException(reply);
        }

        /// <summary>Deletes a remote file.</summary>
        public void DeleteFile(string path)
        {
            Connected.DeleteFile(path);
        }

        /// <summary>Renames a remote file or directory.</summary>
        public void Rename(string name, string newName)
        {
            Connected.Rename(name, newName);
        }

        /// <summary>
        /// Moves a remote file. If <paramref name="to"/> is an existing directory the file goes
        /// into it under its own name; otherwise <paramref name="to"/> is the new path.
        /// </summary>
        public void MoveFile(string from, string to)
        {
            var client = Connected;
            var dest = to;
            if (client.DirectoryExists(to))
            {
                var name = from.TrimEnd('/');
                name = name.Substring(name.LastIndexOf('/') + 1);
                dest = to.TrimEnd('/') + "/" + name;
            }
            client.Rename(from, dest);
        }

        private FluentFTP.FtpClient Connected
        {
            get
            {
                if (_client == null)
                    throw new InvalidOperationException("Not connected: call Open first.");
                return _client;
            }
        }

        private static FtpItemType ToItemType(FtpObjectType type)
        {
            switch (type)
            {
                case FtpObjectType.File: return FtpItemType.File;
                case FtpObjectType.Directory: return FtpItemType.Directory;
                case FtpObjectType.Link: return FtpItemType.SymbolicLink;
                default: return FtpItemType.Unknown;
            }
        }
    }
}
