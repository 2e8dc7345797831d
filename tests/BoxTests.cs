using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, which matters because some tests
    /// here change host-wide settings such as the page size.
    /// </summary>
    [Collection("stand-ins")]
    public class BoxTests
    {
        private const string Key = "box-client";
        private const string Secret = "box-secret";
        /// <summary>
        /// Used as the redirect address for BoxWebAuth and WebLogin; the played approval sends the
        /// browser back to an address starting with it.
        /// </summary>
        private const string Callback = "http://127.0.0.1:45680/box";
        private readonly StandInFixture _standIns;

        public BoxTests(StandInFixture standIns)
        {
            _standIns = standIns;
            _standIns.Host.Box.AddClient(Key, Secret);
        }

        /// <summary>
        /// Asks the played service to issue an access and refresh token pair directly, skipping any
        /// sign-in.
        /// </summary>
        private Box2Token NewToken()
        {
            string accessToken, refreshToken;
            _standIns.Host.Box.IssueTokens(Key, out accessToken, out refreshToken);
            return new Box2Token(accessToken, refreshToken);
        }

        private static CloudStorage Open(ICloudStorageAccessToken token)
        {
            return StorageHelper.Open(nSupportedCloudConfigurations.BoxV2, token);
        }

        [Fact]
        public void BrowseAndChangeTheTree()
        {
            var storage = Open(NewToken());
            var root = storage.GetRoot();
            // The test expects the account behind a freshly issued token to start with an empty
            // root.
            Assert.Empty(root);

            var docs = storage.CreateFolder("docs", root);
            var old = storage.CreateFolder("old", root);
            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("box file");
            var file = storage.UploadFile(new MemoryStream(content), "a.txt", root, (s, e) => progress.Add(e.PercentageProgress));
            // For this small upload the progress callback is expected to fire only at 0 and 100
            // percent.
            Assert.Equal(new[] { 0, 100 }, progress);
            Assert.Equal(content, Download(storage, file));
            // The file is looked up by name in a newly fetched root, so the name comes back from
            // the service rather than from the local entry.
            Assert.Equal("a.txt", storage.GetFileSystemObject("a.txt", storage.GetRoot()).Name);
            Assert.Null(storage.GetFileSystemObject("missing.txt", root));

            storage.RenameFileSystemEntry(file, "renamed.txt");
            // The copy is made under a new name while the file is already renamed, so docs will
            // hold copy.txt until it is deleted.
            var copy = storage.CopyFileSystemEntry(file, docs, "copy.txt");
            storage.MoveFileSystemEntry(file, docs);
            // Downloading through the same entry after the move checks that the entry still
            // reaches the moved file.
            Assert.Equal(content, Download(storage, file));
            storage.DeleteFileSystemEntry(copy);
            storage.UploadFile(new MemoryStream(content), "inner.txt", old);
            // A moved folder takes the new id too: a file still goes into it.
            storage.MoveFileSystemEntry(old, docs);
            storage.UploadFile(new MemoryStream(content), "later.txt", old);
            // Deleting old removes it together with the inner.txt and later.txt uploaded into it.
            storage.DeleteFileSystemEntry(old);
            // A refused or failed delete is reported.
            Assert.Throws<SharpBoxException>(() => storage.DeleteFileSystemEntry(copy));
            Assert.Throws<SharpBoxException>(() => storage.DeleteFileSystemEntry(storage.GetRoot()));

            // After all steps the root holds only docs, and docs holds only renamed.txt, because
            // copy.txt and old were deleted.
            Assert.Equal(new[] { "docs" }, storage.GetRoot().Select(e => e.Name));
            Assert.Equal(new[] { "renamed.txt" }, storage.GetFolder("/docs").Select(e => e.Name));
        }

        [Fact]
        public void FolderListingIsReadPageByPage()
        {
            var storage = Open(NewToken());
            var big = storage.CreateFolder("big", storage.GetRoot());
            for (var i = 0; i < 5; i++)
            {
                storage.CreateFolder("f" + i, big);
            }

            // The page size is set on the shared host: with 2 per page, the five folders take
            // three pages (2 + 2 + 1), and the finally block restores 1000 so other tests see
            // single pages again.
            _standIns.Host.Box.MaxPageSize = 2;
            try
            {
                Assert.Equal(new[] { "f0", "f1", "f2", "f3", "f4" }, storage.GetFolder("/big").Select(e => e.Name));
            }
            finally
            {
                _standIns.Host.Box.MaxPageSize = 1000;
            }
        }

        [Fact]
        public void MetadataOfAccountAndEntry()
        {
            var storage = Open(NewToken());
            // Each requested key gets its own result: an unknown key yields a SharpBoxException as
            // its value instead of making the whole call throw.
            var account = storage.GetMetaData(new List<string> { SupportedMetadataKeys.UserName, SupportedMetadataKeys.UserID, "UserEmailAddress", "NoSuchKey" });
            Assert.False(string.IsNullOrEmpty(account[SupportedMetadataKeys.UserID] as string));
            Assert.Contains("@", (string)account["UserEmailAddress"]);
            Assert.IsType<SharpBoxException>(account["NoSuchKey"]);

            var file = storage.UploadFile(new MemoryStream(new byte[] { 1, 2, 3 }), "described.txt", storage.GetRoot());
            var written = storage.SetMetaData(new Dictionary<string, string>
            {
                { SupportedMetadataKeys.ItemDescription, "my file" },
                { SupportedMetadataKeys.ItemSize, "5" }
            }, file);
            // ItemSize is read-only, so its entry in the returned map carries
            // ErrorMetadataKeyReadonly.
            Assert.Equal(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, ((SharpBoxException)written[SupportedMetadataKeys.ItemSize]).ErrorCode);

            // The file is fetched again so the metadata reflects the service's state; its size
            // stays 3 bytes because the write of 5 was refused.
            file = storage.GetFileSystemObject("described.txt", storage.GetRoot());
            var read = storage.GetMetaData(new List<string> { SupportedMetadataKeys.ItemDescription, SupportedMetadataKeys.ItemSize, SupportedMetadataKeys.ItemType }, file);
            Assert.Equal("my file", read[SupportedMetadataKeys.ItemDescription]);
            Assert.Equal("3", read[SupportedMetadataKeys.ItemSize]);
            Assert.Equal("file", read[SupportedMetadataKeys.ItemType]);
        }

        [Fact]
        public void TokenSavedAndLoaded()
        {
            var token = NewToken();
            var storage = Open(token);

            var data = storage.StoreToken(token);
            // The token is loaded on a new, unopened CloudStorage and must still carry both parts
            // and open the account.
            var loaded = (Box2Token)new CloudStorage().LoadToken(data);

            Assert.Equal(token.AccessToken, loaded.AccessToken);
            Assert.Equal(token.RefreshToken, loaded.RefreshToken);
            Assert.NotNull(Open(loaded).GetRoot());
        }

        [Fact]
        public void SignInWithAuthorizationCodeAndRefresh()
        {
            var configuration = Box2Configuration.GetStandardConfiguration();
            configuration.AuthorizationCallBack = new Uri("http://localhost:45678/");
            var url = Box2StorageProviderTools.GetBox2AuthorizationUrl(configuration, Key);

            // Approve plays the user consenting at the authorization URL and returns the address
            // the service sends the browser back to.
            var redirect = StandInFixture.Approve(url);
            Assert.StartsWith("http://localhost:45678/?state=" + configuration.State + "&code=", redirect);
            // The callback server hands over the request target, as oAuth2Helper does.
            var code = Box2StorageProviderTools.RetriveBox2AuthCode(configuration, new Uri(redirect).PathAndQuery);
            // A callback with another sign-in's state is refused.
            Assert.Throws<SharpBoxException>(() => Box2StorageProviderTools.RetriveBox2AuthCode(configuration,
                new Uri(redirect).PathAndQuery.Replace("state=" + configuration.State, "state=other")));

            var token = Box2StorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, code, Key, Secret);
            // Refreshing must hand out a new access token and a new refresh token.
            var refreshed = Box2StorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, token, Key, Secret);

            Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
            Assert.NotEqual(token.RefreshToken, refreshed.RefreshToken);
            Assert.NotNull(Open(refreshed).GetRoot());
        }

        [Fact]
        public void RequestBoxTokenRefreshesOrSignsInAnew()
        {
            var token = NewToken();
            // With an existing token, RequestBoxToken refreshes it; with null and Callback_Custom
            // it signs in anew through the played browser.
            var refreshed = oAuth2Helper.RequestBoxToken(Key, Secret, token);
            Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
            Assert.NotNull(Open(refreshed).GetRoot());

            var browser = new PlayedBrowser();
            var signedIn = oAuth2Helper.RequestBoxToken(Key, Secret, null, oAuthCallbackMode.Callback_Custom, browser);
            Assert.True(browser.Succeeded);
            Assert.NotNull(Open(signedIn).GetRoot());
        }

        [Fact]
        public void BoxWebAuthRefreshesOrGivesTheAuthorizationUrl()
        {
            var manager = new OAuth2ProcessManager();
            var token = NewToken();
            // A usable token pair is refreshed, so a token comes back and there is no
            // authorization URL.
            var result = manager.BoxWebAuth(token.AccessToken, token.RefreshToken, Key, Secret, Callback);
            Assert.Null(result.AuthCallbackUrl);
            Assert.NotNull(Open(result.token).GetRoot());

            // The refresh used the refresh token up, so the same pair now leads to a new authorization.
            result = manager.BoxWebAuth(token.AccessToken, token.RefreshToken, Key, Secret, Callback);
            Assert.Null(result.token);
            Assert.StartsWith(Callback + "?state=", StandInFixture.Approve(result.AuthCallbackUrl));
        }

        [Fact]
        public void WebLoginThenCompleteWebLogin()
        {
            var broker = new AuthenticationBroker();
            var session = broker.WebLogin(nSupportedCloudConfigurations.BoxV2, null, null, null, Key, Secret, Callback);
            Assert.Equal(AuthResultCode.SUCCESS, session.ResultCode);
            var redirect = new Uri(StandInFixture.Approve(session.RediectUrl));
            // The code is taken from the query of the address the service redirected to.
            var code = Box2StorageProviderTools.RetriveBox2AuthCode(Box2Configuration.GetStandardConfiguration(), redirect.Query).Code;

            var result = broker.CompleteWebLogin(session, code);
            Assert.Equal(AuthResultCode.SUCCESS, result.ResultCode);
            Assert.NotNull(result.Storage.GetRoot());
            Assert.NotNull(Open(new Box2Token(result.Token, result.RefreshToken)).GetRoot());

            // An empty client key and a code the service never issued are reported as FAILED
            // results, not as exceptions.
            Assert.Equal(AuthResultCode.FAILED, broker.WebLogin(nSupportedCloudConfigurations.BoxV2, null, null, null, "", Secret, Callback).ResultCode);
            Assert.Equal(AuthResultCode.FAILED, broker.CompleteWebLogin(session, "box-code-never-issued").ResultCode);
        }

        [Fact]
        public void BrokerSignsInWithAStoredToken()
        {
            var broker = new AuthenticationBroker();
            // A stored refresh token alone is enough to log in; the storage is then found under
            // the session name given here.
            Assert.True(broker.WebLoginWithToken(nSupportedCloudConfigurations.BoxV2, null, NewToken().RefreshToken, Key, Secret, "box-client-1"));
            Assert.NotNull(broker.GetCloudStorage("box-client-1").GetRoot());

            var token = NewToken();
            // DirectLogin takes both tokens and returns a session id under which the broker keeps
            // the storage.
            var login = broker.DirectLogin(nSupportedCloudConfigurations.BoxV2, null, token.AccessToken, token.RefreshToken, Key, Secret);
            Assert.Equal(LoginResultCode.SUCCESS, login.Result);
            Assert.NotNull(broker.GetCloudStorage(login.SessionID).GetRoot());
        }

        [Fact]
        public void WrongSecretIsReportedAsSuch()
        {
            var e = Assert.Throws<SharpBoxException>(() => Box2StorageProviderTools.ExchangeRefreshTokenForAccessToken(
                Box2Configuration.GetStandardConfiguration(), NewToken(), Key, "wrong"));
            // A wrong client secret must map to ErrorInvalidConsumerKeyOrSecret rather than a
            // general failure.
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, e.ErrorCode);
        }

        [Fact]
        public void NameInUseIsRefused()
        {
            var storage = Open(NewToken());
            storage.CreateFolder("taken", storage.GetRoot());

            // A second folder with a name already in use is refused, and the root keeps its single
            // entry.
            Assert.Throws<SharpBoxException>(() => storage.CreateFolder("taken", storage.GetRoot()));
            Assert.Single(storage.GetRoot());
        }
    }
}
