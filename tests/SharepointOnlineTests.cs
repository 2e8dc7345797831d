/*
 * Drives the SharePoint Online provider end to end against a played site on the shared host
 * fixture. It covers sign-in, browsing and changing folders, column metadata, uploads from a
 * stream that returns small pieces, and the mapping of service errors to SharpBoxErrorCodes. Each
 * test signs in through AuthenticationBroker.DirectLogin as its own user and gets a CloudStorage
 * for the session. The host is one object shared by every class in the collection, so tests add
 * users and columns to it rather than resetting it. PieceStream wraps a MemoryStream so that Read
 * hands back at most three bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline;
using ServiceStandIns;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// Joins the collection whose fixture starts one host and hands it to every test class in that
    /// collection.
    /// </summary>
    [Collection("stand-ins")]
    public class SharepointOnlineTests
    {
        private const string Password = "sp-secret";
        private readonly StandInFixture _standIns;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own user. The
        /// root listings asserted below rely on this, since other tests create folders at the root
        /// of their own.
        /// </summary>
        private readonly string _user = "user" + Guid.NewGuid().ToString("N") + "@contoso.example";

        public SharepointOnlineTests(StandInFixture standIns)
        {
            _standIns = standIns;
            // The display name given here is what the account metadata test reads back under
            // UserName.
            _standIns.Host.Sharepoint.AddUser(_user, Password, "Site User");
        }

        /// <summary>
        /// Signs in with the user name and password against the https site address and returns the
        /// storage bound to that session; a bad password throws from DirectLogin.
        /// </summary>
        private CloudStorage Open(string password = Password)
        {
            var broker = new AuthenticationBroker();
            var session = broker.DirectLogin(nSupportedCloudConfigurations.SharepointOnline, "https://" + SharepointStandIn.SiteHost, _user, password);
            return broker.GetCloudStorage(session.SessionID);
        }

        /// <summary>
        /// Sorted so the assertions don't depend on the order in which the service lists entries.
        /// </summary>
        private static string[] Names(ICloudDirectoryEntry folder)
        {
            return folder.Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Fails the test unless the action throws a SharpBoxException, and returns that
        /// exception's code.
        /// </summary>
        private static SharpBoxErrorCodes ErrorOf(Action action)
        {
            return Assert.Throws<SharpBoxException>(action).ErrorCode;
        }

        [Fact]
        public void SignInWithPassword()
        {
            // A new user's root holds only the Documents library.
            Assert.Equal(new[] { "Documents" }, Names(Open().GetRoot()));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidCredential, ErrorOf(() => Open("wrong")));
        }

        [Fact]
        public void BrowseAndChangeTheSite()
        {
            var storage = Open();
            var root = storage.GetRoot();
            var documents = (ICloudDirectoryEntry)storage.GetFileSystemObject("Documents", root);
            var projects = storage.CreateFolder("Projects", root);
            var reports = storage.CreateFolder("Reports", documents);
            Assert.Equal(new[] { "Documents", "Projects" }, Names(storage.GetRoot()));

            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("sharepoint file");
            // The space in the name checks that it survives both the upload and the later lookup
            // by name.
            var file = storage.UploadFile(new MemoryStream(content), "a b.txt", reports, (s, e) => progress.Add(e.PercentageProgress));
            // For this small upload the callback fires exactly twice, at 0 and at 100 percent.
            Assert.Equal(new[] { 0, 100 }, progress);
            var download = new MemoryStream();
            // The file is looked up again by path instead of using the returned entry, so the
            // download proves it can be found where it was put.
            storage.DownloadFile(storage.GetFileSystemObject("a b.txt", storage.GetFolder("/Documents/Reports")), download);
            Assert.Equal(content, download.ToArray());

            // The same file entry is used after the rename for copy and delete, so it must carry
            // the new name. The copy lands in Documents, that copy moves to Projects, the original
            // in Reports is deleted, and then Projects becomes Archive.
            storage.RenameFileSystemEntry(file, "renamed.txt");
            storage.CopyFileSystemEntry(file, documents);
            storage.MoveFileSystemEntry(storage.GetFileSystemObject("renamed.txt", storage.GetFolder("/Documents")), projects);
            storage.DeleteFileSystemEntry(file);
            storage.RenameFileSystemEntry(projects, "Archive");

            // Expected end state: the root holds Archive and Documents, Documents keeps only
            // Reports, Reports is empty, and Archive holds renamed.txt with the uploaded bytes.
            Assert.Equal(new[] { "Archive", "Documents" }, Names(storage.GetRoot()));
            Assert.Equal(new[] { "Reports" }, Names(storage.GetFolder("/Documents")));
            Assert.Empty(storage.GetFolder("/Documents/Reports"));
            var moved = storage.GetFileSystemObject("renamed.txt", storage.GetFolder("/Archive"));
            download = new MemoryStream();
            storage.DownloadFile(moved, download);
            Assert.Equal(content, download.ToArray());

            storage.DeleteFileSystemEntry(storage.GetFolder("/Archive"));
            Assert.Equal(new[] { "Documents" }, Names(storage.GetRoot()));
        }

        [Fact]
        public void MetadataOfAccountAndEntry()
        {
            var sharepoint = _standIns.Host.Sharepoint;
            // Adds a text column, a choice column and a taxonomy column to this user's Documents
            // library.
            sharepoint.AddColumn(_user, "Documents", "Project Code", "Text");
            sharepoint.AddColumn(_user, "Documents", "Status", "Choice", "Open", "Closed");
            sharepoint.AddColumn(_user, "Documents", "Colour", "TaxonomyFieldType", "Blue", "Red");
            var storage = Open();
            // Account metadata is requested by key: the display name comes back under UserName and
            // the sign-in address under UserEmailAddress.
            var account = storage.GetMetaData(new List<string> { SupportedMetadataKeys.UserName, "UserEmailAddress" });
            Assert.Equal("Site User", account[SupportedMetadataKeys.UserName]);
            Assert.Equal(_user, account["UserEmailAddress"]);

            storage.UploadFile(new MemoryStream(new byte[] { 1, 2, 3 }), "data.bin", storage.GetFolder("/Documents"));
            var file = storage.GetFileSystemObject("data.bin", storage.GetFolder("/Documents"));
            // The four built-in item keys come first, then the library's columns in the order they
            // were added.
            Assert.Equal(new[] { "ItemName", "ItemModified", "ItemSize", "ItemType", "Project Code", "Status", "Colour" }, storage.GetSupportedMetadataList(file));
            Assert.Equal("Choice", storage.GetMetaDataType(file, "Status"));
            Assert.Equal(new[] { "Open", "Closed" }, storage.GetMetaDataSupportedValues(file, "Status"));
            // Taxonomy terms are offered as id;#label strings, here 1;#Blue and 2;#Red, unlike the
            // plain labels of a choice column.
            Assert.Equal(new[] { "1;#Blue", "2;#Red" }, storage.GetMetaDataSupportedValues(file, "Colour"));

            // An empty result means every key in the dictionary was set.
            Assert.Empty(storage.SetMetaData(new Dictionary<string, string> { { "Project Code", "X-1" }, { "Status", "Closed" } }, file));
            // Pending is not one of the choice values, so that key comes back mapped to a
            // SharpBoxException instead of the call throwing.
            var refused = storage.SetMetaData(new Dictionary<string, string> { { "Status", "Pending" } }, file);
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidOperation, ((SharpBoxException)refused["Status"]).ErrorCode);

            // Fetched again so the entry carries the stored values. Status stays Closed because
            // the refused write changed nothing, and ItemSize comes back as the string 3 for three
            // bytes.
            file = storage.GetFileSystemObject("data.bin", storage.GetFolder("/Documents"));
            var read = storage.GetMetaData(new List<string> { "Project Code", "Status", SupportedMetadataKeys.ItemSize }, file);
            Assert.Equal(new object[] { "X-1", "Closed", "3" }, read.Values);
        }

        [Fact]
        public void UploadFromAStreamReadInPiecesAndRenameAFolderWithADot()
        {
            var storage = Open();
            var documents = storage.GetFolder("/Documents");
            var content = Encoding.UTF8.GetBytes("read three bytes at a time");
            // The upload has to keep reading until the stream is drained: the 26 bytes arrive as
            // eight reads of three and one of two, so a single Read would send only the first
            // three.
            storage.UploadFile(new PieceStream(content), "pieces.txt", documents);
            Assert.Equal(content, StorageHelper.Download(storage, storage.GetFileSystemObject("pieces.txt", storage.GetFolder("/Documents"))));

            var folder = storage.CreateFolder("Reports", documents);
            // A dot in the new name must not turn the folder into a file, and the entry object's
            // Name is updated in place.
            storage.RenameFileSystemEntry(folder, "v1.2");
            Assert.Equal("v1.2", folder.Name);
            Assert.Equal(new[] { "pieces.txt", "v1.2" }, Names(storage.GetFolder("/Documents")));
        }

        [Fact]
        public void ColumnValuesThatAreNotAllowed()
        {
            // A number column with Min 0 and Max 10 rejects both a word and an empty string.
            Assert.False(new SPNumberColumn { Min = 0, Max = 10 }.IsValueValid("ten"));
            Assert.False(new SPNumberColumn { Min = 0, Max = 10 }.IsValueValid(""));

            _standIns.Host.Sharepoint.AddColumn(_user, "Documents", "Colour", "TaxonomyFieldType", "Blue", "Red");
            // A taxonomy column comes with a hidden note field named after it; a term must be one of the set's.
            _standIns.Host.Sharepoint.AddColumn(_user, "Documents", "Colour_0", "Note");
            var storage = Open();
            var file = storage.UploadFile(new MemoryStream(new byte[] { 1 }), "data.bin", storage.GetFolder("/Documents"));
            // A term from the set, given as id;#label, is accepted.
            Assert.Empty(storage.SetMetaData(new Dictionary<string, string> { { "Colour", "1;#Blue" } }, file));
            // 3;#Green is not in the set, so it comes back refused with ErrorInvalidOperation.
            var refused = storage.SetMetaData(new Dictionary<string, string> { { "Colour", "3;#Green" } }, file);
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidOperation, ((SharpBoxException)refused["Colour"]).ErrorCode);
        }

        [Fact]
        public void ServiceErrorsBecomeSharpBoxErrors()
        {
            var storage = Open();
            var documents = storage.GetFolder("/Documents");
            storage.CreateFolder("twice", documents);
            // Creating a folder whose name already exists in the same parent throws
            // ErrorItemExist.
            Assert.Equal(SharpBoxErrorCodes.ErrorItemExist, ErrorOf(() => storage.CreateFolder("twice", documents)));

            var library = storage.CreateFolder("Gone", storage.GetRoot());
            storage.DeleteFileSystemEntry(library);
            // Deleting through a stale entry whose target is already gone throws
            // ErrorInvalidResource.
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidResource, ErrorOf(() => storage.DeleteFileSystemEntry(library)));
        }
    }

    /// <summary>A stream whose Read returns at most three bytes, as a network stream may.</summary>
    internal class PieceStream : MemoryStream
    {
        public PieceStream(byte[] content) : base(content)
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps each request: asked for 8192 bytes, it returns 3, and near the end it returns
            // fewer, then 0.
            return base.Read(buffer, offset, Math.Min(count, 3));
        }
    }
}
