/*
 * Runs the Evernote provider through CloudStorage against the Evernote host supplied by the shared
 * StandInFixture; notebooks appear as folders under the root and notes as files. Tests open
 * storage either with a token the host issues directly (NewToken) or with one obtained through the
 * request token, approval, verifier and exchange flow. Others cover metadata reads and writes,
 * token store and load, and the AuthenticationBroker and OAuth2ProcessManager entry points. The
 * constructor registers Key and Secret before each test, and the token secret "s1" used by
 * NewToken is the one the sign-in test expects back from an exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using Xunit;
using static AppLimit.CloudComputing.SharpBox.Tests.StorageHelper;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    [Collection("stand-ins")]
    public class EvernoteTests
    {
        private const string Key = "evernote-consumer";
        private const string Secret = "evernote-secret";
        private const string Callback = "http://127.0.0.1:45681/evernote";
        /// <summary>
        /// Kept because NewToken asks this host to issue a token for Key.
        /// </summary>
        private readonly StandInFixture _standIns;

        public EvernoteTests(StandInFixture standIns)
        {
            _standIns = standIns;
            _standIns.Host.Evernote.AddClient(Key, Secret);
        }

        private EvernoteToken NewToken()
        {
            var info = new EvernoteBaseTokenInformation { ConsumerKey = Key, ConsumerSecret = Secret };
            // IssueToken gives a token key the host already accepts, so no browser sign-in is
            // needed; "s1" is the token secret paired with it.
            return new EvernoteToken(_standIns.Host.Evernote.IssueToken(Key), "s1", info);
        }

        private static CloudStorage Open(ICloudStorageAccessToken token)
        {
            return StorageHelper.Open(nSupportedCloudConfigurations.Evernote, token);
        }


        private static string[] Names(ICloudDirectoryEntry folder)
        {
            // Sorted so assertions don't depend on the order the service lists entries.
            return folder.Select(e => e.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void NotebooksAndNotes()
        {
            var storage = Open(NewToken());
            // A newly issued token starts with no notebooks.
            Assert.Empty(storage.GetRoot());
            storage.CreateFolder("work", storage.GetRoot());
            var home = storage.CreateFolder("home", storage.GetRoot());
            Assert.Equal(new[] { "home", "work" }, Names(storage.GetRoot()));

            var progress = new List<int>();
            var content = Encoding.UTF8.GetBytes("%PDF-1.4 scanned page");
            // The folder is re-read by path rather than taken from CreateFolder's result.
            var work = storage.GetFolder("/work");
            var uploaded = storage.UploadFile(new MemoryStream(content), "scan.pdf", work, (s, e) => progress.Add(e.PercentageProgress));
            // Progress for this upload is reported at start and end only, so exactly 0 then 100
            // must arrive.
            Assert.Equal(new[] { 0, 100 }, progress);
            Assert.Equal(content, Download(storage, uploaded));
            // The same name into the same folder object updates that note.
            storage.UploadFile(new MemoryStream(content), "scan.pdf", work);
            // Single proves the second upload replaced the note rather than adding another.
            var note = Assert.Single(storage.GetFolder("/work"));
            Assert.Equal(content.Length, note.Length);
            Assert.Equal(content, Download(storage, note));

            storage.RenameFileSystemEntry(note, "renamed.pdf");
            // The copy is made before the move, so both copy.pdf and renamed.pdf land in home and
            // work ends empty.
            var copy = storage.CopyFileSystemEntry(note, home, "copy.pdf");
            storage.MoveFileSystemEntry(note, home);
            Assert.Empty(storage.GetFolder("/work"));
            Assert.Equal(new[] { "copy.pdf", "renamed.pdf" }, Names(storage.GetFolder("/home")));

            // The note entry still refers to the moved note, so deleting it leaves only the copy.
            storage.DeleteFileSystemEntry(note);
            Assert.Equal(new[] { "copy.pdf" }, Names(storage.GetFolder("/home")));
            // The copy has its own content: it still downloads after the original is deleted.
            Assert.Equal(content, Download(storage, storage.GetFileSystemObject("copy.pdf", storage.GetFolder("/home"))));

            // Notebooks can't be deleted, and a note takes only the file types Evernote keeps.
            Assert.Equal(content, Download(storage, storage.UploadFile(new MemoryStream(content), "jingle.mpeg", home)));
            // A stream that hands its bytes over a few at a time uploads them all.
            Assert.Equal(content, Download(storage, storage.UploadFile(new PieceStream(content), "pieces.pdf", home)));
            // Deleting a notebook is refused with the same file-type code that a .txt upload gets
            // below.
            var e1 = Assert.Throws<SharpBoxException>(() => storage.DeleteFileSystemEntry(home));
            Assert.Equal(SharpBoxErrorCodes.ErrorFileTypeNotSupport, e1.ErrorCode);
            var e2 = Assert.Throws<SharpBoxException>(() => storage.UploadFile(new MemoryStream(content), "a.txt", home));
            Assert.Equal(SharpBoxErrorCodes.ErrorFileTypeNotSupport, e2.ErrorCode);
        }

        [Fact]
        public void MetadataOfAccountAndEntry()
        {
            var storage = Open(NewToken());
            // Unknown keys don't throw; each key maps either to its value or to a
            // SharpBoxException, as NoSuchKey shows.
            var account = storage.GetMetaData(new List<string> { SupportedMetadataKeys.UserName, SupportedMetadataKeys.MaximumFileSize, "NoSuchKey" });
            Assert.StartsWith("Stand-in User", (string)account[SupportedMetadataKeys.UserName]);
            // The maximum file size comes back as a string, not a number.
            Assert.Equal("62914560", account[SupportedMetadataKeys.MaximumFileSize]);
            Assert.IsType<SharpBoxException>(account["NoSuchKey"]);

            var notebook = storage.CreateFolder("work", storage.GetRoot());
            // The result holds an exception for the refused ItemSize and no entry for the accepted
            // ItemName.
            var written = storage.SetMetaData(new Dictionary<string, string>
            {
                { SupportedMetadataKeys.ItemName, "office" },
                { SupportedMetadataKeys.ItemSize, "5" }
            }, notebook);
            Assert.False(written.ContainsKey(SupportedMetadataKeys.ItemName));
            Assert.Equal(SharpBoxErrorCodes.ErrorMetadataKeyReadonly, ((SharpBoxException)written[SupportedMetadataKeys.ItemSize]).ErrorCode);

            // The rename took effect: the notebook is now found at /office.
            var read = storage.GetMetaData(new List<string> { SupportedMetadataKeys.ItemName, SupportedMetadataKeys.ItemType }, storage.GetFolder("/office"));
            Assert.Equal("office", read[SupportedMetadataKeys.ItemName]);
            Assert.Equal("Notebook", read[SupportedMetadataKeys.ItemType]);
        }

        [Fact]
        public void TokensSavedAndLoaded()
        {
            var token = NewToken();
            var storage = Open(token);

            // Reloaded through a separate CloudStorage; the consumer secret travels with the
            // token, so the loaded token opens storage on its own.
            var loaded = (EvernoteToken)new CloudStorage().LoadToken(storage.StoreToken(token));
            Assert.Equal(token.TokenKey, loaded.TokenKey);
            Assert.Equal(Secret, loaded.BaseTokenInformation.ConsumerSecret);
            Assert.NotNull(Open(loaded).GetRoot());

            // A request token from the host goes through the same store and load path.
            var requestToken = EvernoteStorageProviderTools.GetEvernoteRequestToken(EvernoteConfiguration.GetStandardConfiguration(), Key, Secret);
            var loadedRequest = (EvernoteRequestToken)new CloudStorage().LoadToken(storage.StoreToken(requestToken));
            Assert.Equal(requestToken.RealToken.TokenKey, loadedRequest.RealToken.TokenKey);
            Assert.Equal(requestToken.RealToken.TokenSecret, loadedRequest.RealToken.TokenSecret);
        }

        [Fact]
        public void SignInWithRequestTokenAndVerifier()
        {
            var configuration = EvernoteConfiguration.GetStandardConfiguration();
            // Approve sends the browser here after approval, so the redirect below must begin with
            // this address.
            configuration.AuthorizationCallBack = new Uri("http://localhost:45679/");
            var requestToken = EvernoteStorageProviderTools.GetEvernoteRequestToken(configuration, Key, Secret);
            var url = EvernoteStorageProviderTools.GetEvernoteAuthorizationUrl(configuration, requestToken);
            Assert.StartsWith("https://www.evernote.com/OAuth.action?oauth_token=", url);

            var redirect = StandInFixture.Approve(url);
            Assert.StartsWith("http://localhost:45679/?oauth_token=", redirect);
            // Only path and query are passed; the verifier is read from the query parameters.
            var verifier = EvernoteStorageProviderTools.RetriveEvernoteOauthVerifier(new Uri(redirect).PathAndQuery);

            var token = EvernoteStorageProviderTools.ExchangeEvernoteRequestTokenIntoAccessToken(configuration, Key, Secret, verifier, requestToken);
            // The exchange returns the secret the host pairs with its tokens, the same "s1" that
            // NewToken uses.
            Assert.Equal("s1", token.TokenSecret);
            Assert.NotNull(Open(token).GetRoot());

            // A declined sign-in comes back without a verifier; a used request token is not exchanged again.
            Assert.Throws<SharpBoxException>(() => EvernoteStorageProviderTools.RetriveEvernoteOauthVerifier("/?oauth_token=" + requestToken.RealToken.TokenKey));
            // The first exchange consumed the request token, so repeating it fails.
            var e = Assert.Throws<SharpBoxException>(() => EvernoteStorageProviderTools.ExchangeEvernoteRequestTokenIntoAccessToken(configuration, Key, Secret, verifier, requestToken));
            Assert.Equal(SharpBoxErrorCodes.ErrorCouldNotObtainToken, e.ErrorCode);
        }

        [Fact]
        public void RequestEvernoteTokenKeepsAWorkingTokenOrSignsInAnew()
        {
            var token = NewToken();
            // Given a working token, the helper returns that very object and does no new sign-in.
            Assert.Same(token, oAuth2Helper.RequestEvernoteToken(Key, Secret, token));

            var browser = new PlayedBrowser();
            // With no token it signs in through the given browser in the custom callback mode.
            var signedIn = oAuth2Helper.RequestEvernoteToken(Key, Secret, null, oAuthCallbackMode.Callback_Custom, browser);
            Assert.True(browser.Succeeded);
            Assert.NotNull(Open(signedIn).GetRoot());
        }

        [Fact]
        public void WebLoginThenCompleteWebLogin()
        {
            var token = NewToken();
            // Given an existing token key and secret, the web login returns that token and no
            // callback URL, since no user step is needed.
            var kept = new OAuth2ProcessManager().EvernoteWebLogin(token.TokenKey, "s1", Key, Secret, Callback);
            Assert.Null(kept.AuthCallbackUrl);
            Assert.Equal(token.TokenKey, ((EvernoteToken)kept.token).TokenKey);

            var broker = new AuthenticationBroker();
            // With no token, the broker starts a web login and returns the URL for the user to
            // approve.
            var session = broker.WebLogin(nSupportedCloudConfigurations.Evernote, null, null, null, Key, Secret, Callback);
            Assert.Equal(AuthResultCode.SUCCESS, session.ResultCode);
            // Approve returns the redirect the callback would receive, and the verifier is read
            // from it.
            var verifier = EvernoteStorageProviderTools.RetriveEvernoteOauthVerifier(StandInFixture.Approve(session.RediectUrl));
            // The session object from WebLogin is passed back with the verifier to finish the
            // exchange.
            var result = broker.CompleteWebLogin(session, verifier);
            Assert.Equal(AuthResultCode.SUCCESS, result.ResultCode);
            Assert.NotNull(result.Storage.GetRoot());
        }

        [Fact]
        public void BrokerSignsInWithAStoredToken()
        {
            var broker = new AuthenticationBroker();
            var token = NewToken();
            // DirectLogin with a token key and secret opens storage at once and keeps it under
            // login.SessionID.
            var login = broker.DirectLogin(nSupportedCloudConfigurations.Evernote, null, token.TokenKey, "s1", Key, Secret);
            Assert.Equal(LoginResultCode.SUCCESS, login.Result);
            Assert.NotNull(broker.GetCloudStorage(login.SessionID).GetRoot());

            // The storage is kept under the id the caller chose, which GetCloudStorage then looks
            // up.
            Assert.True(broker.WebLoginWithToken(nSupportedCloudConfigurations.Evernote, token.TokenKey, "s1", Key, Secret, "evernote-client-1"));
            Assert.NotNull(broker.GetCloudStorage("evernote-client-1").GetRoot());
        }

        [Fact]
        public void WrongConsumerSecretIsRefused()
        {
            // The request-token step already checks the consumer secret, so a wrong one fails
            // before any user approval.
            var e = Assert.Throws<SharpBoxException>(() => EvernoteStorageProviderTools.GetEvernoteRequestToken(EvernoteConfiguration.GetStandardConfiguration(), Key, "wrong"));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, e.ErrorCode);
        }

        [Fact]
        public void UnknownTokenFailsToOpen()
        {
            var info = new EvernoteBaseTokenInformation { ConsumerKey = Key, ConsumerSecret = Secret };
            // A well-formed key the host never issued fails at Open itself with the
            // invalid-credential code.
            var e = Assert.Throws<SharpBoxException>(() => Open(new EvernoteToken("S=s1:U=1:H=unknown", "s1", info)));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidCredential, e.ErrorCode);
        }
    }
}
