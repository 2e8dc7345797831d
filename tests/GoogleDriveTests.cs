using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// Classes in one xUnit collection share its fixture and never run in parallel, which matters
    /// because they share the host and Global.Configuration.
    /// </summary>
    [Collection("stand-ins")]
    public class GoogleDriveTests
    {
        private const string Key = "google-client";
        private const string Secret = "google-secret";
        private readonly StandInFixture _standIns;

        public GoogleDriveTests(StandInFixture standIns)
        {
            _standIns = standIns;
            // Runs before every test, since xUnit builds a new class instance for each test.
            _standIns.Host.Google.AddClient(Key, Secret);
        }

        private GoogleDriveToken NewToken()
        {
            string accessToken, refreshToken;
            _standIns.Host.Google.IssueTokens(Key, out accessToken, out refreshToken);
            return new GoogleDriveToken(accessToken, refreshToken);
        }

        /// <summary>
        /// Passes the GoogleDrive configuration to StorageHelper.Open; Download below is the static
        /// import from StorageHelper.
        /// </summary>
        private static CloudStorage Open(ICloudStorageAccessToken token)
        {
            return StorageHelper.Open(nSupportedCloudConfigurations.GoogleDrive, token);
        }

        [Fact]
        public void BrowseAndChangeTheDrive()
        {
            var storage = Open(NewToken());
            var root = storage.GetRoot();
            Assert.Empty(root);

            var docs = storage.CreateFolder("docs", root);
            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("drive file");
            var file = storage.UploadFile(new MemoryStream(content), "a.txt", root, (s, e) => progress.Add(e.PercentageProgress));
            // This small upload reports progress only twice, 0 then 100.
            Assert.Equal(new[] { 0, 100 }, progress);
            Assert.Equal(content, Download(storage, file));

            // Overload without a progress callback.
            var second = storage.UploadFile(new MemoryStream(content), "b.txt", root);
            Assert.Equal("b.txt", storage.GetFileSystemObject("b.txt", storage.GetRoot()).Name);
            // An unknown name gives null here rather than an exception.
            Assert.Null(storage.GetFileSystemObject("missing.txt", root));

            storage.RenameFileSystemEntry(file, "renamed.txt");
            // Renaming keeps the entry's ID, so a lookup by the new name finds the same item.
            Assert.Equal(file.ID, storage.GetFileSystemObject("renamed.txt", storage.GetRoot()).ID);
            // The copy goes into docs under a new name, while file stays in the root as
            // renamed.txt until the delete below.
            var copy = storage.CopyFileSystemEntry(file, docs, "copy.txt");
            storage.MoveFileSystemEntry(second, docs);
            storage.DeleteFileSystemEntry(file);

            // Only docs is left in the root: renamed.txt was deleted and b.txt was moved.
            Assert.Equal(new[] { "docs" }, storage.GetRoot().Select(e => e.Name));
            Assert.Equal(new[] { "b.txt", "copy.txt" }, storage.GetFolder("/docs").Select(e => e.Name).OrderBy(n => n));
            Assert.Equal(content, Download(storage, copy));
            // The moved entry is still downloadable through the object returned by its upload.
            Assert.Equal(content, Download(storage, second));
            // A failed download is reported, not handed back as the file's content.
            Assert.ThrowsAny<Exception>(() => Download(storage, file));
        }

        [Fact]
        public void ChildrenWithTheSameName()
        {
            var storage = Open(NewToken());
            var root = storage.GetRoot();
            // A file and a folder with the same name can sit side by side in one folder.
            storage.UploadFile(new MemoryStream(new byte[] { 1 }), "same.txt", root);
            storage.CreateFolder("same.txt", root);

            // GetFileSystemObjects returns every child with the name, here two.
            Assert.Equal(2, storage.GetFileSystemObjects("same.txt", storage.GetRoot()).Count);
        }

        [Fact]
        public void MetadataOfAccountAndEntry()
        {
            var storage = Open(NewToken());
            // NoSuchKey is unsupported. Instead of throwing, the result holds a SharpBoxException
            // as that key's value.
            var account = storage.GetMetaData(new List<string> { SupportedMetadataKeys.UserName, SupportedMetadataKeys.UserID, "NoSuchKey" });
            Assert.False(string.IsNullOrEmpty(account[SupportedMetadataKeys.UserID] as string));
            Assert.IsType<SharpBoxException>(account["NoSuchKey"]);

            var folder = storage.CreateFolder("described", storage.GetRoot());
            // SetMetaData returns an outcome per key: the description is written, and ItemSize is
            // refused as read-only.
            var written = storage.SetMetaData(new Dictionary<string, string>
            {
                { SupportedMetadataKeys.ItemDescription, "my folder" },
                { SupportedMetadataKeys.ItemSize, "5" }
            }, folder);
            Assert.Equal(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, ((SharpBoxException)written[SupportedMetadataKeys.ItemSize]).ErrorCode);

            // Looked up again by name before its metadata is read.
            folder = storage.GetFileSystemObject("described", storage.GetRoot()) as ICloudDirectoryEntry;
            var read = storage.GetMetaData(new List<string> { SupportedMetadataKeys.ItemDescription, SupportedMetadataKeys.ItemName }, folder);
            Assert.Equal("my folder", read[SupportedMetadataKeys.ItemDescription]);
            Assert.Equal("described", read[SupportedMetadataKeys.ItemName]);

            var image = storage.UploadFile(new MemoryStream(new byte[] { 1 }), "photo.png", storage.GetRoot());
            // The supported key list depends on the entry: the uploaded photo.png offers
            // ImageWidth, and a folder does not.
            Assert.Contains(SupportedMetadataKeys.ImageWidth, storage.GetSupportedMetadataList(image));
            Assert.DoesNotContain(SupportedMetadataKeys.ImageWidth, storage.GetSupportedMetadataList(folder));
        }

        [Fact]
        public void TokenSavedAndLoaded()
        {
            var token = NewToken();
            var storage = Open(token);

            // The dictionary from StoreToken can be turned back into a GoogleDriveToken by a
            // brand-new CloudStorage.
            var data = storage.StoreToken(token);
            var loaded = (GoogleDriveToken)new CloudStorage().LoadToken(data);

            Assert.Equal(token.AccessToken, loaded.AccessToken);
            Assert.Equal(token.RefreshToken, loaded.RefreshToken);
            // The loaded token opens storage, so both token strings survived the round trip.
            Assert.NotNull(Open(loaded).GetRoot());
        }

        [Fact]
        public void SignInWithAuthorizationCodeAndRefresh()
        {
            var configuration = GoogleDriveConfiguration.GetStandardConfiguration();
            configuration.AuthorizationCallBack = new Uri("http://localhost:45678/");
            // The redirect address is only parsed as a string below; no listener is started for it
            // here.
            var url = GoogleDriveStorageProviderTools.GetGoogleDriveAuthorizationUrl(configuration, Key);

            // Approve returns where the service would send the browser, with the configuration's
            // state first and then the code.
            var redirect = StandInFixture.Approve(url);
            Assert.StartsWith("http://localhost:45678/?state=" + configuration.State + "&code=", redirect);
            var code = GoogleDriveStorageProviderTools.RetriveGoogleDriveCode(redirect);
            // Extracting the code does not depend on parameter order and unescapes the value: the
            // same code is found when it comes first, escaped, with another state after it.
            Assert.Equal(code, GoogleDriveStorageProviderTools.RetriveGoogleDriveCode("http://localhost:45678/?code=" + Uri.EscapeDataString(code) + "&state=x"));

            var token = (GoogleDriveToken)GoogleDriveStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, Secret, code);
            // Refreshing gives a new access token but keeps the same refresh token.
            var refreshed = GoogleDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, Key, Secret, token);

            Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
            Assert.Equal(token.RefreshToken, refreshed.RefreshToken);
            Assert.NotNull(Open(refreshed).GetRoot());
            // A wrong secret on refresh is reported as ErrorInvalidConsumerKeyOrSecret.
            var e = Assert.Throws<SharpBoxException>(() => GoogleDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, Key, "wrong", token));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, e.ErrorCode);
        }

        [Fact]
        public void UnknownTokenFailsToOpen()
        {
            // A token the host never issued fails when storage is opened, with
            // ErrorInvalidCredential.
            var e = Assert.Throws<SharpBoxException>(() => Open(new GoogleDriveToken("unknown", "unknown")));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidCredential, e.ErrorCode);
        }

        [Fact]
        public void SignInRefreshesAStoredToken()
        {
            var stored = NewToken();

            // A stored token is refreshed; passing null as the callback shows that no browser step
            // is taken.
            var token = oAuth2Helper.RequestGoogleDriveToken(Key, Secret, stored, oAuthCallbackMode.Callback_Custom, null);

            Assert.NotEqual(stored.AccessToken, token.AccessToken);
            Assert.NotNull(Open(token).GetRoot());
            // A refused client secret is passed on instead of starting a new sign-in.
            var e = Assert.Throws<SharpBoxException>(() => oAuth2Helper.RequestGoogleDriveToken(Key, "wrong", stored, oAuthCallbackMode.Callback_Custom, null));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, e.ErrorCode);
        }

        [Fact]
        public void NewSignInThroughThePlayedBrowserIsLogged()
        {
            // Global.Configuration applies to the whole process, so it is restored in finally.
            var saved = Global.Configuration;
            // A unique folder, so the single log file found below belongs to this run.
            var folder = Path.Combine(Path.GetTempPath(), "sbx-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The log file is set up once per process, by the first step logged.
                Global.Configuration = new CloudStorageConfiguration { LogEnable = true, LogFolderPath = folder };
                var browser = new PlayedBrowser();

                // No stored token, so a full sign-in runs: PlayedBrowser approves and delivers the
                // redirect to the library's listener.
                var token = oAuth2Helper.RequestGoogleDriveToken(Key, Secret, null, oAuthCallbackMode.Callback_Custom, browser);

                Assert.True(browser.Succeeded);
                Assert.NotNull(Open(token).GetRoot());
                // Single() requires exactly one cloudlog.*.log file in the folder.
                var log = File.ReadAllText(Directory.GetFiles(folder, "cloudlog.*.log").Single());
                Assert.Contains("oAuth2Helper:RequestGoogleDriveToken", log);
                Assert.Contains("accounts.google.com/o/oauth2/token", log);
            }
            finally
            {
                Global.Configuration = saved;
            }
        }

        [Fact]
        public void DirectLoginWithARefreshableToken()
        {
            var stored = NewToken();
            var broker = new AuthenticationBroker();

            // The access and refresh tokens are passed together with the client key and secret. In
            // the second call, the empty secret makes the login throw.
            var session = broker.DirectLogin(nSupportedCloudConfigurations.GoogleDrive, null, stored.AccessToken, stored.RefreshToken, Key, Secret);

            Assert.Equal(LoginResultCode.SUCCESS, session.Result);
            Assert.NotNull(broker.GetCloudStorage(session.SessionID).GetRoot());
            Assert.ThrowsAny<Exception>(() => broker.DirectLogin(nSupportedCloudConfigurations.GoogleDrive, null, stored.AccessToken, stored.RefreshToken, Key, ""));
        }
    }
}
