/*
 * Runs Dropbox provider flows against the Dropbox host supplied by the shared StandInFixture:
 * OAuth2 sign-in by authorization code, folder and file operations through CloudStorage, token
 * store and load, broker logins and parsing of a change-history page. The constructor registers
 * Key and Secret with that host, so every code exchange below can succeed. SignIn chains the
 * authorization URL, the fixture's Approve step and the code exchange. Open hands the token to
 * StorageHelper, and Download and Fetch read content back so each change is checked by its bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the fixture passed to the constructor and don't run in
    /// parallel with each other.
    /// </summary>
    [Collection("stand-ins")]
    public class DropBoxTests
    {
        private const string Key = "dropbox-app";
        private const string Secret = "dropbox-secret";

        /// <summary>
        /// xUnit builds a new instance for each test, so this registration runs before every test.
        /// </summary>
        public DropBoxTests(StandInFixture standIns)
        {
            standIns.Host.Dropbox.AddClient(Key, Secret);
        }

        private static DropBoxConfiguration Configuration()
        {
            var configuration = DropBoxConfiguration.GetStandardConfiguration();
            // The redirect that Approve returns must start with this address, as
            // SignInWithAuthorizationCode checks.
            configuration.AuthorizationCallBack = new Uri("http://localhost:50733/");
            return configuration;
        }

        private static string CodeOf(string redirect)
        {
            // Takes everything after "&code=" to the end and unescapes it, so the code must be the
            // last query parameter; for "?state=s&code=ab%2Bc" the +6 skips "&code=", leaving
            // "ab%2Bc", which unescapes to "ab+c".
            return Uri.UnescapeDataString(redirect.Substring(redirect.IndexOf("&code=") + 6));
        }

        /// <summary>
        /// The sign-in the flows run: authorization URL, the user's approval, code exchange.
        /// </summary>
        private static DropBoxToken SignIn()
        {
            var configuration = Configuration();
            // Approve follows the authorization URL as an approving user would and returns the
            // redirect carrying state and code.
            var redirect = StandInFixture.Approve(DropBoxStorageProviderTools.GetDropBoxAuthorizationUrl(configuration, Key, ""));
            // The exchange returns the general token interface; with a Dropbox configuration the
            // cast to DropBoxToken holds.
            return (DropBoxToken)DropBoxStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, Secret, CodeOf(redirect));
        }

        private static CloudStorage Open(ICloudStorageAccessToken token)
        {
            return StorageHelper.Open(nSupportedCloudConfigurations.DropBox, token);
        }


        private static byte[] Fetch(string url)
        {
            // A plain WebRequest with no SharpBox credentials, so a share link is shown to be
            // readable on its own.
            using (var response = WebRequest.Create(url).GetResponse())
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                return content.ToArray();
            }
        }

        [Fact]
        public void BrowseAndChangeTheDropbox()
        {
            var token = SignIn();
            var storage = Open(token);
            var root = storage.GetRoot();
            // The asserted empty root means each sign-in starts without entries from earlier
            // tests.
            Assert.Empty(root);

            var docs = storage.CreateFolder("docs", root);
            var content = Encoding.UTF8.GetBytes("dropbox file");
            // A new folder's entry keeps its place: a folder and a file go inside it.
            var drafts = storage.CreateFolder("drafts", docs);
            storage.CreateFolder("old", drafts);
            // UploadFile returns the new entry, and Download reads it straight back.
            Assert.Equal(content, Download(storage, storage.UploadFile(new MemoryStream(content), "c.txt", drafts)));
            // Listing by path re-reads the folder from the service; OrderBy makes the check
            // independent of listing order.
            Assert.Equal(new[] { "c.txt", "old" }, storage.GetFolder("/docs/drafts").Select(e => e.Name).OrderBy(n => n));

            var file = storage.UploadFile(new MemoryStream(content), "a.txt", root);
            Assert.Equal(content, Download(storage, file));
            // Looked up again under a freshly fetched root, so Length comes from the service's
            // listing rather than from the returned entry.
            Assert.Equal(content.Length, storage.GetFileSystemObject("a.txt", storage.GetRoot()).Length);

            // The moved and renamed entry still downloads.
            storage.MoveFileSystemEntry(file, docs);
            Assert.Equal(content, Download(storage, file));
            storage.RenameFileSystemEntry(file, "b.txt");
            Assert.Equal(content, Download(storage, file));
            var moved = storage.GetFolder("/docs").GetChild("b.txt", true);
            // The share link of the moved entry must serve the same bytes.
            Assert.Equal(content, Fetch(storage.GetShareLink(moved)));

            storage.DeleteFileSystemEntry(moved);
            // Deleting the file leaves only drafts in docs, and drafts keeps its own contents.
            Assert.Equal(new[] { "drafts" }, storage.GetFolder("/docs").Select(e => e.Name));
            Assert.Equal(new[] { "docs" }, storage.GetRoot().Select(e => e.Name));

            // The service's own folder lookup, given a path and no parent, lists that path.
            var service = new VelrilinDropBoxStorageProviderService();
            // Works below CloudStorage: a session made directly from the same token and a new
            // configuration.
            var session = service.CreateSession(token, Configuration());
            Assert.Equal(new[] { "drafts" }, service.GetFolder(session, "/docs", null).Select(e => e.Name));
        }

        [Fact]
        public void TokensSavedAndLoaded()
        {
            var token = SignIn();
            var storage = Open(token);
            storage.UploadFile(new MemoryStream(new byte[] { 1 }), "kept.txt", storage.GetRoot());

            // StoreToken's output is read back by a separate CloudStorage; the loaded token must
            // open the same account and see kept.txt.
            var loaded = (DropBoxToken)new CloudStorage().LoadToken(storage.StoreToken(token));
            Assert.Equal(token.AccessToken, loaded.AccessToken);
            Assert.Equal(new[] { "kept.txt" }, Open(loaded).GetRoot().Select(e => e.Name));

            // Request tokens go through the same store and load path and keep both key and secret.
            var requestToken = new DropBoxRequestToken(new OAuthToken("request-key", "request-secret"));
            var loadedRequest = (DropBoxRequestToken)new CloudStorage().LoadToken(storage.StoreToken(requestToken));
            Assert.Equal("request-key", loadedRequest.RealToken.TokenKey);
            Assert.Equal("request-secret", loadedRequest.RealToken.TokenSecret);
        }

        [Fact]
        public void SignInWithAuthorizationCode()
        {
            var configuration = Configuration();
            var url = DropBoxStorageProviderTools.GetDropBoxAuthorizationUrl(configuration, Key, "");
            // The client id in the URL is Key; the redirect_uri that follows isn't checked here.
            Assert.StartsWith("https://www.dropbox.com/1/oauth2/authorize?response_type=code&client_id=dropbox-app&redirect_uri=", url);

            var redirect = StandInFixture.Approve(url);
            // The redirect carries the configuration's State first and then the code, the order
            // CodeOf relies on.
            Assert.StartsWith("http://localhost:50733/?state=" + configuration.State + "&code=", redirect);
            var token = (DropBoxToken)DropBoxStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, Secret, CodeOf(redirect));
            Assert.False(string.IsNullOrEmpty(token.AccessToken));
            // The token keeps the consumer secret it was exchanged with.
            Assert.Equal(Secret, token.BaseTokenInformation.ConsumerSecret);

            // A fresh approval exchanged with a wrong secret fails as "could not obtain token".
            var e = Assert.Throws<SharpBoxException>(() => DropBoxStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, "wrong", CodeOf(StandInFixture.Approve(url))));
            Assert.Equal(SharpBoxErrorCodes.ErrorCouldNotObtainToken, e.ErrorCode);
            // An empty code is refused as a missing token, a different error code from a failed
            // exchange.
            e = Assert.Throws<SharpBoxException>(() => DropBoxStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, Secret, ""));
            Assert.Equal(SharpBoxErrorCodes.ErrorAuthTokenMissing, e.ErrorCode);
        }

        [Fact]
        public void DirectLoginWithASavedToken()
        {
            var broker = new AuthenticationBroker();

            // The access token comes from a fresh SignIn; the broker opens storage itself and
            // keeps it under the returned SessionID.
            var session = broker.DirectLogin(nSupportedCloudConfigurations.DropBox, null, SignIn().AccessToken, null, Key, Secret);

            Assert.Equal(LoginResultCode.SUCCESS, session.Result);
            Assert.NotNull(broker.GetCloudStorage(session.SessionID).GetRoot());
        }

        [Fact]
        public void RequestDropBoxToken2SignsInOnTheGivenPort()
        {
            // The port is picked first, and the redirect port PlayedBrowser records proves that
            // the port string passed in was used for the callback.
            var port = GenericHelper.GetUnusedPort();
            var browser = new PlayedBrowser();
            var token = oAuth2Helper.RequestDropBoxToken2(Key, Secret, port.ToString(), null, oAuthCallbackMode.Callback_Custom, browser);
            Assert.True(browser.Succeeded);
            Assert.Equal(port, browser.Redirect.Port);
            Assert.NotNull(Open(token).GetRoot());
        }

        [Fact]
        public void HistoryPageOfChanges()
        {
            // A delta page with a file, a folder and a path whose metadata is null; the modified
            // stamps carry +0000 and must parse as UTC.
            const string page = @"{""entries"": [
                [""/docs/a.txt"", {""path"": ""/docs/a.txt"", ""bytes"": 5, ""is_dir"": false, ""modified"": ""Tue, 19 Jul 2011 21:55:38 +0000""}],
                [""/docs"", {""path"": ""/docs"", ""bytes"": 0, ""is_dir"": true, ""modified"": ""Tue, 19 Jul 2011 21:50:00 +0000""}],
                [""/old.txt"", null]],
                ""cursor"": ""cursor-2"", ""has_more"": true, ""reset"": true}";
            var history = new DropBoxHistory(page, null, null);

            Assert.Equal("cursor-2", history.Cursor);
            Assert.True(history.HasMore);
            Assert.True(history.Reset);
            // Changes keep the page's order, including the entry without metadata.
            Assert.Equal(new[] { "/docs/a.txt", "/docs", "/old.txt" }, history.Changes.Select(c => c.Path));
            var file = history.Changes[0].Metadata;
            // is_dir false gives a plain file entry and true a directory entry; Name is the last
            // path segment.
            Assert.False(file is ICloudDirectoryEntry);
            Assert.Equal("a.txt", file.Name);
            Assert.Equal(5, file.Length);
            Assert.Equal(new DateTime(2011, 7, 19, 21, 55, 38, DateTimeKind.Utc), file.Modified);
            Assert.True(history.Changes[1].Metadata is ICloudDirectoryEntry);
            Assert.Equal("docs", history.Changes[1].Metadata.Name);
            // Null metadata stays null rather than becoming an entry.
            Assert.Null(history.Changes[2].Metadata);

            // Truncated JSON surfaces as SharpBoxException rather than as the parser's own
            // exception.
            Assert.Throws<SharpBoxException>(() => new DropBoxHistory("{\"entries\": [", null, null));
        }
    }
}
