/*
 * Tests the OneDrive provider against the Live service hosted by StandInFixture, in the same
 * shared, non-parallel collection as the other service tests. The constructor registers a client,
 * and NewToken has the host issue a token pair, so storage opens without a browser. The tests
 * cover browsing and changing the drive, metadata including renaming through ItemName, saving and
 * loading tokens, and the code, refresh and logout exchanges. They also cover a refresh without a
 * refresh token and the desktop sign-in, which stops at the Live desktop address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    [Collection("stand-ins")]
    public class OneDriveTests
    {
        private const string Key = "live-client";
        private const string Secret = "live-secret";
        private readonly StandInFixture _standIns;

        public OneDriveTests(StandInFixture standIns)
        {
            _standIns = standIns;
            // Runs before every test, since xUnit builds a new class instance for each one.
            _standIns.Host.Live.AddClient(Key, Secret);
        }

        private OneDriveToken NewToken()
        {
            string accessToken, refreshToken;
            _standIns.Host.Live.IssueTokens(Key, out accessToken, out refreshToken);
            return new OneDriveToken(accessToken, refreshToken);
        }

        /// <summary>
        /// Passes the OneDrive configuration to StorageHelper.Open.
        /// </summary>
        private static CloudStorage Open(ICloudStorageAccessToken token)
        {
            return StorageHelper.Open(nSupportedCloudConfigurations.OneDrive, token);
        }

        [Fact]
        public void BrowseAndChangeTheDrive()
        {
            var storage = Open(NewToken());
            var root = storage.GetRoot();
            Assert.Empty(root);

            var docs = storage.CreateFolder("docs", root);
            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("live file");
            var file = storage.UploadFile(new MemoryStream(content), "a.txt", root, (s, e) => progress.Add(e.PercentageProgress));
            // This small upload reports progress only twice, 0 then 100.
            Assert.Equal(new[] { 0, 100 }, progress);
            Assert.Equal(content, Download(storage, file));

            var other = storage.UploadFile(new MemoryStream(content), "b.txt", root);
            // A lookup by name returns the same ID as the folder CreateFolder returned.
            Assert.Equal(docs.ID, storage.GetFileSystemObject("docs", storage.GetRoot()).ID);
            Assert.Null(storage.GetFileSystemObject("missing.txt", root));

            // The rename keeps file's ID, so the lookup by the new name matches it.
            storage.RenameFileSystemEntry(file, "renamed.txt");
            Assert.Equal(file.ID, storage.GetFileSystemObject("renamed.txt", storage.GetRoot()).ID);
            var copy = storage.CopyFileSystemEntry(file, docs, "copy.txt");
            storage.MoveFileSystemEntry(other, docs);
            storage.DeleteFileSystemEntry(file);

            Assert.Equal(new[] { "docs" }, storage.GetRoot().Select(e => e.Name));
            // The moved entry keeps its ID in its new folder.
            Assert.Equal(other.ID, storage.GetFileSystemObject("b.txt", storage.GetFolder("/docs")).ID);
            Assert.Equal(new[] { "b.txt", "copy.txt" }, storage.GetFolder("/docs").Select(e => e.Name).OrderBy(n => n));
            Assert.Equal(content, Download(storage, copy));
        }

        [Fact]
        public void MetadataOfAccountAndEntry()
        {
            var storage = Open(NewToken());
            // UserLanguage is asked for by plain string, not by a SupportedMetadataKeys constant;
            // the host reports en_US.
            var account = storage.GetMetaData(new List<string> { SupportedMetadataKeys.UserName, SupportedMetadataKeys.UserID, "UserLanguage" });
            Assert.Equal("en_US", account["UserLanguage"]);
            Assert.False(string.IsNullOrEmpty(account[SupportedMetadataKeys.UserID] as string));
            // Account-level SetMetaData, with no entry given, refuses UserName as read-only.
            var refused = storage.SetMetaData(new Dictionary<string, string> { { SupportedMetadataKeys.UserName, "someone" } });
            Assert.Equal(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, ((SharpBoxException)refused[SupportedMetadataKeys.UserName]).ErrorCode);

            var folder = storage.CreateFolder("notes", storage.GetRoot());
            var written = storage.SetMetaData(new Dictionary<string, string>
            {
                { SupportedMetadataKeys.ItemName, "described" },
                { SupportedMetadataKeys.ItemDescription, "my folder" },
                { SupportedMetadataKeys.ItemSize, "5" }
            }, folder);
            // Single() requires exactly one outcome in the result, and that outcome is the
            // read-only refusal.
            Assert.Equal(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, ((SharpBoxException)written.Single().Value).ErrorCode);

            // The folder created as notes is now found as described, so writing ItemName renamed
            // it.
            folder = storage.GetFileSystemObject("described", storage.GetRoot()) as ICloudDirectoryEntry;
            var read = storage.GetMetaData(new List<string> { SupportedMetadataKeys.ItemDescription, SupportedMetadataKeys.ItemType }, folder);
            Assert.Equal("my folder", read[SupportedMetadataKeys.ItemDescription]);
            // A folder's ItemType reads as folder.
            Assert.Equal("folder", read[SupportedMetadataKeys.ItemType]);
        }

        [Fact]
        public void TokenSavedAndLoaded()
        {
            var token = NewToken();
            var storage = Open(token);

            var data = storage.StoreToken(token);
            var loaded = (OneDriveToken)new CloudStorage().LoadToken(data);

            Assert.Equal(token.AccessToken, loaded.AccessToken);
            Assert.Equal(token.RefreshToken, loaded.RefreshToken);
            Assert.NotNull(Open(loaded).GetRoot());
        }

        [Fact]
        public void SignInWithAuthorizationCodeRefreshAndLogout()
        {
            var configuration = OneDriveConfiguration.GetStandardConfiguration();
            configuration.AuthorizationCallBack = new Uri("http://localhost:45679/");
            var redirect = StandInFixture.Approve(OneDriveStorageProviderTools.GetOneDriveAuthorizationUrl(configuration, Key));
            // In the OneDrive redirect, the code comes first and the state last.
            Assert.StartsWith("http://localhost:45679/?code=", redirect);
            Assert.EndsWith("&state=" + configuration.State, redirect);
            var code = Uri.UnescapeDataString(redirect.Split('=', '&')[1]);

            // Unlike the Google exchange, the redirect address is passed again along with the
            // code.
            var token = (OneDriveToken)OneDriveStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, Key, Secret, code, "http://localhost:45679/");
            var refreshed = OneDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, Key, Secret, token);
            Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
            Assert.NotNull(Open(refreshed).GetRoot());
            var e = Assert.Throws<SharpBoxException>(() => OneDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, Key, "wrong", token));
            // Refreshing with a wrong secret gives ErrorCouldNotObtainToken here, not
            // ErrorInvalidConsumerKeyOrSecret as for Google.
            Assert.Equal(SharpBoxErrorCodes.ErrorCouldNotObtainToken, e.ErrorCode);

            // Approving the logout URL sends the browser straight back to the callback address.
            Assert.Equal("http://localhost:45679/", StandInFixture.Approve(OneDriveStorageProviderTools.GetLogoutUrl(configuration, Key)));
        }

        [Fact]
        public void RefreshNeedsARefreshToken()
        {
            var e = Assert.Throws<SharpBoxException>(() => OneDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(
                OneDriveConfiguration.GetStandardConfiguration(), Key, Secret, new OneDriveToken("access", "")));
            // A token whose refresh token is empty is rejected with ErrorRefreshTokenNeed.
            Assert.Equal(SharpBoxErrorCodes.ErrorRefreshTokenNeed, e.ErrorCode);
        }

        [Fact]
        public void SignInRefreshesAStoredToken()
        {
            var stored = NewToken();

            // A stored token is refreshed, and the null callback shows that no browser step runs.
            var token = oAuth2Helper.RequestOneDriveToken(Key, Secret, stored, oAuthCallbackMode.Callback_Custom, null);

            Assert.NotEqual(stored.AccessToken, token.AccessToken);
            Assert.NotNull(Open(token).GetRoot());
        }

        [Fact]
        public void NewSignInStopsAtTheDesktopAddress()
        {
            // RemoveCookie runs first, through the wininet stand-in; then the listener is asked for
            // the Live desktop page https://login.live.com/oauth20_desktop.srf, which HttpListener
            // refuses as a prefix, before the browser is asked.
            var browser = new PlayedBrowser();
            Assert.Throws<ArgumentException>(() => oAuth2Helper.RequestOneDriveToken(Key, Secret, null, oAuthCallbackMode.Callback_Custom, browser));
            // Succeeded stays null because neither OnAuthSuccess nor OnAuthFailed was called.
            Assert.Null(browser.Succeeded);
        }
    }
}
