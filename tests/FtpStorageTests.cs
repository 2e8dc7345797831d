/*
 * Exercises the FTP storage provider against the FtpServer class fixture, which xUnit creates once
 * and shares with every test in this class. Each test opens a CloudStorage through
 * AuthenticationBroker.DirectLogin using the fixture's port and user, then browses, creates
 * folders, uploads, downloads, renames, moves and deletes. Results are checked both through the
 * API and directly in the fixture's Root folder on disk. Tests that write to that folder delete
 * what they made in finally blocks, because BrowseAndChangeTheServer asserts that the shared root
 * is empty when it starts and when it ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class FtpStorageTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _server;

        public FtpStorageTests(FtpServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Logs in by FTP URL, the fixture's user and the given password, then turns the session ID
        /// back into a CloudStorage. A refused password surfaces as an exception from this call,
        /// which WrongPasswordFailsToOpen relies on.
        /// </summary>
        private CloudStorage Open(string password)
        {
            var broker = new AuthenticationBroker();
            var session = broker.DirectLogin(nSupportedCloudConfigurations.FTP, "ftp://127.0.0.1:" + _server.Port, FtpServer.User, password);
            return broker.GetCloudStorage(session.SessionID);
        }

        /// <summary>
        /// Enumerating the folder reads its children. The names are sorted so assertions don't
        /// depend on the server's listing order: children b.txt, docs, a.txt come back as a.txt,
        /// b.txt, docs.
        /// </summary>
        private static string[] Names(ICloudDirectoryEntry folder)
        {
            return folder.Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void BrowseAndChangeTheServer()
        {
            var storage = Open(FtpServer.Password);
            var root = storage.GetRoot();
            // Every later name assertion assumes the served folder starts out empty.
            Assert.Empty(root);

            var docs = storage.CreateFolder("docs", root);
            var sub = storage.CreateFolder("sub", docs);
            storage.CreateFolder("deep", sub);
            var content = Encoding.UTF8.GetBytes("first file");
            // A do-nothing handler, needed only because these UploadFile calls take a progress
            // argument.
            FileOperationProgressChanged progress = (sender, e) => { };
            storage.UploadFile(new MemoryStream(content), "a.txt", root, progress);
            storage.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("second")), "b.txt", root, progress);
            // Uses the same name b.txt as in the root but under docs/sub, so later lookups have to
            // resolve the name per folder.
            storage.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("nested")), "b.txt", sub, progress);

            // Fetched again rather than reusing the earlier object, so the listing includes the
            // uploads.
            root = storage.GetRoot();
            Assert.Equal(new[] { "a.txt", "b.txt", "docs" }, Names(root));
            // The listed length must equal the uploaded byte count: "first file" is 10 bytes in
            // UTF-8.
            Assert.Equal(content.Length, root.GetChild("a.txt", true).Length);
            Assert.Equal(content, StorageHelper.Download(storage, root.GetChild("a.txt", true)));

            // In a nested folder: download, rename (the entry downloads under its new name), move there.
            sub = storage.GetFolder("/docs/sub");
            Assert.Equal(new[] { "b.txt", "deep" }, Names(sub));
            var nested = sub.GetChild("b.txt", true);
            Assert.Equal("nested", Encoding.UTF8.GetString(StorageHelper.Download(storage, nested)));
            storage.RenameFileSystemEntry(nested, "c.txt");
            Assert.Equal("nested", Encoding.UTF8.GetString(StorageHelper.Download(storage, nested)));
            // After the move, a.txt exists only under docs/sub; the disk check below confirms its
            // bytes arrived there.
            storage.MoveFileSystemEntry(root.GetChild("a.txt", true), sub);
            // Removes the root's b.txt, found by name in a freshly fetched root; the nested b.txt
            // is already c.txt by now.
            storage.DeleteFileSystemEntry(storage.GetFileSystemObject("b.txt", storage.GetRoot()));

            Assert.Equal(new[] { "docs" }, Names(storage.GetRoot()));
            Assert.Equal(new[] { "a.txt", "c.txt", "deep" }, Names(storage.GetFolder("/docs/sub")));
            // Reads the server's real file system, not only the provider's view of it.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(_server.Root, "docs", "sub", "a.txt")));

            // Each folder is emptied before it is deleted, deepest level first, and the folder is
            // fetched again for each name.
            foreach (var name in new[] { "a.txt", "c.txt", "deep" })
                storage.DeleteFileSystemEntry(storage.GetFileSystemObject(name, storage.GetFolder("/docs/sub")));
            storage.DeleteFileSystemEntry(storage.GetFolder("/docs/sub"));
            storage.DeleteFileSystemEntry(storage.GetFolder("/docs"));
            // Confirms on disk that nothing is left in the shared root for the other tests.
            Assert.Empty(Directory.GetFileSystemEntries(_server.Root));
            storage.Close();
        }

        [Fact]
        public void WrongPasswordFailsToOpen()
        {
            // Any exception type passes; the test only checks that opening fails.
            Assert.ThrowsAny<Exception>(() => Open("wrong"));
        }

        [Fact]
        public void FolderChildrenLoadWhenFirstAsked()
        {
            // Created on disk before login so the root listing includes it.
            Directory.CreateDirectory(Path.Combine(_server.Root, "lazy"));
            try
            {
                var storage = Open(FtpServer.Password);
                var lazy = storage.GetRoot().GetChild("lazy", true) as ICloudDirectoryEntry;

                // Written after the root was listed: the folder reads its children on first use.
                File.WriteAllText(Path.Combine(_server.Root, "lazy", "late.txt"), "x");
                Assert.Equal(new[] { "late.txt" }, Names(lazy));
                // With false, GetChild returns null for an absent name; with true, it throws
                // SharpBoxException.
                Assert.Null(lazy.GetChild("missing", false));
                Assert.Throws<SharpBoxException>(() => lazy.GetChild("missing", true));
            }
            finally
            {
                // The recursive delete keeps the shared root empty even when an assertion fails.
                Directory.Delete(Path.Combine(_server.Root, "lazy"), true);
            }
        }

        [Fact]
        public void SymbolicLinkInAListing()
        {
            var folder = Path.Combine(_server.Root, "links");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
                // Relies on an ln program on the path. WaitForExit makes sure the link exists
                // before the folder is listed.
                Process.Start("ln", "-s a.txt " + Path.Combine(folder, "b.txt")).WaitForExit();
                // The link is left out; the folder's other entries are listed.
                Assert.Equal(new[] { "a.txt" }, Names(Open(FtpServer.Password).GetFolder("/links")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StoredTokenNamesItsType()
        {
            var storage = Open(FtpServer.Password);
            var credentials = new GenericNetworkCredentials { UserName = "u", Password = "p" };

            // StoreToken turns the credentials into a string dictionary; the TokenCredType entry
            // holds the credential's full type name.
            var data = storage.StoreToken(credentials);

            Assert.Equal(typeof(GenericNetworkCredentials).ToString(), data["TokenCredType"]);
            // Loading the dictionary back fails with ErrorNoValidProvider for these generic
            // credentials.
            var e = Assert.Throws<SharpBoxException>(() => storage.LoadToken(data));
            Assert.Equal(SharpBoxErrorCodes.ErrorNoValidProvider, e.ErrorCode);
        }
    }
}
