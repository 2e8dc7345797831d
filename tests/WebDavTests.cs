/*
 * Runs the WebDAV provider against the real server that the WebDavServer fixture starts for this
 * class. Browsing, upload, download, rename, move, copy and delete are checked both through the
 * storage API and on the served folder on disk. Each test signs in through
 * AuthenticationBroker.DirectLogin with the fixture's user. One fixed-address configuration is
 * also tried; its address reaches the local server through the web request prefix the fixture
 * registers. The tests share one server and folder, so each removes what it creates, and the last
 * test only builds configurations and checks their service addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// One server serves this test class, started before the first test and disposed after the
    /// last.
    /// </summary>
    public class WebDavTests : IClassFixture<WebDavServer>
    {
        private readonly WebDavServer _server;

        public WebDavTests(WebDavServer server)
        {
            _server = server;
        }

        /// <summary>
        /// url is the service address; null is passed for a configuration that carries its own.
        /// </summary>
        private static CloudStorage Open(nSupportedCloudConfigurations cloud, string url, string password)
        {
            var broker = new AuthenticationBroker();
            var session = broker.DirectLogin(cloud, url, WebDavServer.User, password);
            return broker.GetCloudStorage(session.SessionID);
        }

        private static string[] Names(ICloudDirectoryEntry folder)
        {
            return folder.Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void BrowseAndChangeTheServer()
        {
            var storage = Open(nSupportedCloudConfigurations.WebDav, _server.Url.ToString(), WebDavServer.Password);
            var root = storage.GetRoot();
            // An empty root is expected, which holds only because the other tests here delete what
            // they create.
            Assert.Empty(root);

            var docs = storage.CreateFolder("my docs", root);
            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("first file");
            var file = storage.UploadFile(new MemoryStream(content), "a file.txt", root, (s, e) => progress.Add(e.PercentageProgress));
            // Exactly two progress reports, 0 and 100, for this small upload.
            Assert.Equal(new[] { 0, 100 }, progress);
            storage.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("second")), "b.txt", root);

            root = storage.GetRoot();
            Assert.Equal(new[] { "a file.txt", "b.txt", "my docs" }, Names(root));
            // The listed Length matches the number of bytes uploaded.
            Assert.Equal(content.Length, storage.GetFileSystemObject("a file.txt", root).Length);
            // A missing name yields null rather than an exception.
            Assert.Null(storage.GetFileSystemObject("missing.txt", root));
            Assert.Equal(content, Download(storage, file));

            storage.RenameFileSystemEntry(root.GetChild("b.txt", true), "c.txt");
            storage.MoveFileSystemEntry(root.GetChild("a file.txt", true), docs);
            // Copying under a new name returns the entry of the copy, which the download below
            // reads.
            var copy = storage.CopyFileSystemEntry(root.GetChild("c.txt", true), docs, "copy.txt");
            storage.DeleteFileSystemEntry(root.GetChild("c.txt", true));

            Assert.Equal(new[] { "my docs" }, Names(storage.GetRoot()));
            Assert.Equal(new[] { "a file.txt", "copy.txt" }, Names(storage.GetFolder("/my docs")));
            Assert.Equal(Encoding.UTF8.GetBytes("second"), Download(storage, copy));
            // Read straight from disk in the served folder, so the move is checked outside the
            // provider.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_server.Root, "my docs", "a file.txt")));

            storage.DeleteFileSystemEntry(storage.GetFolder("/my docs"));
            // Deleting the folder also removed its two files, leaving the served folder empty.
            Assert.Empty(Directory.GetFileSystemEntries(_server.Root));
            storage.Close();
        }

        [Fact]
        public void WrongPasswordFailsToOpen()
        {
            var e = Assert.Throws<SharpBoxException>(() => Open(nSupportedCloudConfigurations.WebDav, _server.Url.ToString(), "wrong"));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidCredential, e.ErrorCode);
        }

        [Fact]
        public void SmartDriveReachesTheServerThroughItsFixedAddress()
        {
            // No address is given; the configuration's fixed https address reaches the local
            // server through the prefix the fixture registered.
            var storage = Open(nSupportedCloudConfigurations.SmartDrive, null, WebDavServer.Password);
            storage.CreateFolder("smart", storage.GetRoot());

            // The new folder has to show up on disk in the served folder.
            Assert.True(Directory.Exists(Path.Combine(_server.Root, "smart")));
            storage.DeleteFileSystemEntry(storage.GetFolder("/smart"));
        }

        [Fact]
        public void FixedCloudsHaveTheirWebDavAddresses()
        {
            var storage = new CloudStorage();
            var credentials = new GenericNetworkCredentials { UserName = "anna", Password = "secret" };

            Assert.Equal("https://webdav.smartdrive.de/", storage.GetCloudConfiguration(nSupportedCloudConfigurations.SmartDrive).ServiceLocator.ToString());
            Assert.Equal("https://dav.box.com/dav/", storage.GetCloudConfiguration(nSupportedCloudConfigurations.BoxNet).ServiceLocator.ToString());
            // These two configurations put the user name from the credentials into their address
            // path, once and twice respectively.
            Assert.Equal("https://webdav.cloudme.com/anna/", storage.GetCloudConfiguration(nSupportedCloudConfigurations.CloudMe, credentials).ServiceLocator.ToString());
            Assert.Equal("https://webdav1.storegate.com/anna/home/anna/", storage.GetCloudConfiguration(nSupportedCloudConfigurations.StoreGate, credentials).ServiceLocator.ToString());
            // Asking for a configuration that has no working provider throws ErrorNoValidProvider.
            var e = Assert.Throws<SharpBoxException>(() => storage.GetCloudConfiguration(nSupportedCloudConfigurations.HiDrive));
            Assert.Equal(SharpBoxErrorCodes.ErrorNoValidProvider, e.ErrorCode);
        }
    }
}
