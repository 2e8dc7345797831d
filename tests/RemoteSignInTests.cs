using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// A self-made PFX certificate for the HTTPS callback listeners, in a fresh folder.
    /// </summary>
    public sealed class CallbackCertificate : IDisposable
    {
        /// <summary>
        /// Used to export the PFX and read back by the listeners through
        /// HttpsCertificationPassword.
        /// </summary>
        public const string Password = "secret";

        public CallbackCertificate()
        {
            Folder = Path.Combine(Path.GetTempPath(), "sbx-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Self-signed for CN=localhost, valid for two days, with an unencrypted key (-nodes)
            // so the export step can read it.
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=localhost");
            // Mono 6.8 reads only the older PKCS#12 encryption.
            OpenSsl("pkcs12 -export -out cert.pfx -inkey key.pem -in cert.pem -passout pass:" + Password
                    + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            // Set only after both openssl runs succeed; a failing run stops the constructor
            // through its Assert.
            PfxPath = Path.Combine(Folder, "cert.pfx");
        }

        public string Folder { get; private set; }

        public string PfxPath { get; private set; }

        private void OpenSsl(string arguments)
        {
            // Standard error is redirected and read to the end before waiting, so a long error
            // output cannot block openssl on a full pipe.
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            // Deletes the key, the certificate and the PFX together with the folder once the
            // class's tests are done.
            Directory.Delete(Folder, true);
        }
    }

    [Collection("stand-ins")]
    public class RemoteSignInTests : IClassFixture<CallbackCertificate>
    {
        private const string Key = "remote-client";
        private const string Secret = "remote-secret";

        /// <summary>
        /// One shape for the provider Begin*AuthProcess calls, so SignInThenReuse and the state
        /// test can drive any of them the same way.
        /// </summary>
        private delegate oAuthProcessResult Begin(OAuth2ProcessManager manager, string sessionId, string token, string refreshToken);

        /// <summary>
        /// Set by the static AuthenticationBroker.OnRemoteAuthSucess hook, which each new instance
        /// points at its own field.
        /// </summary>
        private bool _signedIn;
        private readonly StandInFixture _standIns;

        public RemoteSignInTests(StandInFixture standIns, CallbackCertificate certificate)
        {
            _standIns = standIns;
            standIns.Host.Google.AddClient(Key, Secret);
            standIns.Host.Live.AddClient(Key, Secret);
            standIns.Host.Dropbox.AddClient(Key, Secret);
            standIns.Host.Evernote.AddClient(Key, Secret);
            // These settings are global, so every listener started in these tests serves the
            // fixture's certificate.
            Global.Configuration.HttpsCertificationPath = certificate.PfxPath;
            Global.Configuration.HttpsCertificationPassword = CallbackCertificate.Password;
            AuthenticationBroker.OnRemoteAuthSucess = () => _signedIn = true;
        }

        /// <summary>
        /// Plays the browser's last step: the redirect's path and query go to the listener on this
        /// machine, over TLS with the listener's self-made certificate accepted.
        /// </summary>
        private static void Callback(string redirect)
        {
            var target = new Uri(redirect);
            // Connects by IP and accepts any server certificate, since the listener's certificate
            // is self-signed; the name localhost is sent as SNI and Host.
            using (var client = new TcpClient("127.0.0.1", target.Port))
            using (var tls = new SslStream(client.GetStream(), false, (s, c, chain, errors) => true))
            {
                tls.AuthenticateAsClient("localhost");
                // HTTP/1.1 with Connection: close, so the server ends the stream and ReadToEnd
                // returns.
                var request = Encoding.ASCII.GetBytes("GET " + target.PathAndQuery + " HTTP/1.1\r\nHost: localhost\r\nConnection: close\r\n\r\n");
                tls.Write(request, 0, request.Length);
                new StreamReader(tls).ReadToEnd();
            }
        }

        /// <summary>
        /// A first sign-in through the listener, then a second start with the token it gave.
        /// </summary>
        private void SignInThenReuse(Begin begin, Func<ICloudStorageAccessToken, string[]> saved)
        {
            var manager = new OAuth2ProcessManager();
            var session = Guid.NewGuid().ToString();
            // A first start has no token: the result carries only the URL to send the user to.
            var result = begin(manager, session, null, null);
            Assert.Null(result.token);
            // Completing before the callback arrives reports that the user has not confirmed yet.
            var e = Assert.Throws<SharpBoxException>(() => manager.CompleteProcess(session));
            Assert.Equal(SharpBoxErrorCodes.ErrorRemoteLoginWaitUserConfirmed, e.ErrorCode);

            Callback(StandInFixture.Approve(result.AuthCallbackUrl));
            var token = manager.CompleteProcess(session);
            Assert.NotNull(token);
            // The success hook fired while the listener handled the callback.
            Assert.True(_signedIn);
            Assert.NotNull(manager.GetStorageBySession(session).GetRoot());

            // saved turns the provider's token back into the two strings that Begin takes.
            var stored = saved(token);
            var again = begin(manager, Guid.NewGuid().ToString(), stored[0], stored[1]);
            Assert.NotNull(again.token);
            // With stored strings, the token comes back at once and no URL is returned.
            Assert.Null(again.AuthCallbackUrl);
        }

        [Fact]
        public void GoogleDriveProcess()
        {
            SignInThenReuse((m, id, t, r) => m.BeginGoogleDriveAuthProcess(id, t, r, Key, Secret),
                t => new[] { ((GoogleDriveToken)t).AccessToken, ((GoogleDriveToken)t).RefreshToken });
        }

        [Fact]
        public void OneDriveProcess()
        {
            SignInThenReuse((m, id, t, r) => m.BeginOneDriveAuthProcess(id, t, r, Key, Secret),
                t => new[] { ((OneDriveToken)t).AccessToken, ((OneDriveToken)t).RefreshToken });
        }

        [Fact]
        public void DropBoxProcess()
        {
            // A DropBox token has one string, so the second slot is null.
            SignInThenReuse((m, id, t, r) => m.BeginDropBoxAuthProcess(id, t, r, Key, Secret),
                t => new[] { ((DropBoxToken)t).AccessToken, null });
        }

        [Fact]
        public void EvernoteProcess()
        {
            // For Evernote, the pair is the token key and the token secret.
            SignInThenReuse((m, id, t, r) => m.BeginEvernoteAuthProcess(id, t, r, Key, Secret),
                t => new[] { ((EvernoteToken)t).TokenKey, ((EvernoteToken)t).TokenSecret });
        }

        /// <summary>
        /// Plays the browser, but asks the service to send back a state other than the library's.
        /// </summary>
        private sealed class OtherState : oAuth2Callback
        {
            public readonly PlayedBrowser Browser = new PlayedBrowser();

            /// <summary>
            /// Rewrites state=abc to state=otherabc in the URL sent for approval, so the service
            /// echoes back a state the library did not send.
            /// </summary>
            public bool BeginAuthCallback(Uri uri) { return Browser.BeginAuthCallback(new Uri(uri.ToString().Replace("state=", "state=other"))); }

            public bool EndAuthCallabck() { return Browser.EndAuthCallabck(); }

            public void OnAuthing() { }

            public void OnAuthFailed() { Browser.OnAuthFailed(); }

            public void OnAuthSuccess() { Browser.OnAuthSuccess(); }
        }

        [Fact]
        public void CallbackWithAnotherStateIsAFailure()
        {
            var manager = new OAuth2ProcessManager();
            foreach (var begin in new Begin[] {
                (m, id, t, r) => m.BeginGoogleDriveAuthProcess(id, t, r, Key, Secret),
                (m, id, t, r) => m.BeginOneDriveAuthProcess(id, t, r, Key, Secret),
                (m, id, t, r) => m.BeginDropBoxAuthProcess(id, t, r, Key, Secret) })
            {
                _signedIn = false;
                var session = Guid.NewGuid().ToString();
                // The state is altered after approval, turning state=abc into state=otherabc in
                // the redirect.
                Callback(StandInFixture.Approve(begin(manager, session, null, null).AuthCallbackUrl).Replace("state=", "state=other"));
                var e = Assert.Throws<SharpBoxException>(() => manager.CompleteProcess(session));
                // A mismatched state counts as unparsable callback data, and the success hook does
                // not fire.
                Assert.Equal(SharpBoxErrorCodes.ErrorRemoteLoginParsingCallbackData, e.ErrorCode);
                Assert.False(_signedIn);
            }

            // The desktop sign-ins report it to their callback the same way.
            var google = new OtherState();
            // The desktop helper returns null and calls OnAuthFailed, which sets Succeeded to
            // false.
            Assert.Null(oAuth2Helper.RequestGoogleDriveToken(Key, Secret, null, oAuthCallbackMode.Callback_Custom, google));
            Assert.False(google.Browser.Succeeded);
            var dropBox = new OtherState();
            // Dropbox's desktop sign-in takes a listener port, here one that GetUnusedPort finds
            // free.
            Assert.Null(oAuth2Helper.RequestDropBoxToken2(Key, Secret, GenericHelper.GetUnusedPort().ToString(), null, oAuthCallbackMode.Callback_Custom, dropBox));
            Assert.False(dropBox.Browser.Succeeded);
        }

        [Fact]
        public void RefusedOrAbandonedSignInIsDropped()
        {
            var manager = new OAuth2ProcessManager();
            // An unknown session ID gives null rather than throwing.
            Assert.Null(manager.CompleteProcess("unknown"));
            // An empty secret is refused when the process begins, so no URL is returned.
            var empty = Assert.Throws<SharpBoxException>(() => manager.BeginGoogleDriveAuthProcess("empty", null, null, Key, ""));
            Assert.Equal(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, empty.ErrorCode);

            var session = Guid.NewGuid().ToString();
            var redirect = StandInFixture.Approve(manager.BeginGoogleDriveAuthProcess(session, null, null, Key, Secret).AuthCallbackUrl);
            // Keeps everything up to code= and replaces the code with refused, so the token
            // exchange fails.
            Callback(redirect.Substring(0, redirect.IndexOf("code=")) + "code=refused");
            var e = Assert.Throws<SharpBoxException>(() => manager.CompleteProcess(session));
            Assert.Equal(SharpBoxErrorCodes.ErrorRemoteLoginParsingCallbackData, e.ErrorCode);
            // A user who never approves: the sign-in started a minute ago.
            var abandoned = Guid.NewGuid().ToString();
            manager.BeginOneDriveAuthProcess(abandoned, null, null, Key, Secret);
            ((OneDriveAuth2Process)manager.oAuthProcessDict[abandoned]).StartedTime = DateTime.Now.AddMinutes(-1);

            // The monitor looks every 5 seconds.
            for (var i = 0; i < 120 && (manager.oAuthProcessDict.ContainsKey(session) || manager.oAuthProcessDict.ContainsKey(abandoned)); i++)
            {
                Thread.Sleep(100);
            }
            // Once dropped, both sessions complete like unknown ones, with null.
            Assert.Null(manager.CompleteProcess(session));
            Assert.Null(manager.CompleteProcess(abandoned));
        }

        [Fact]
        public void RemoteLoginOpensCredentialCloud()
        {
            var broker = new AuthenticationBroker();
            // A separate FtpServer, disposed at the end of the block.
            using (var server = new FtpServer())
            {
                // For a credential provider, RemoteLogin signs in right away, and the session
                // opens storage at once.
                var login = broker.RemoteLogin(nSupportedCloudConfigurations.FTP, "ftp://127.0.0.1:" + server.Port, FtpServer.User, FtpServer.Password);
                Assert.Equal(LoginResultCode.SUCCESS, login.Result);
                Assert.NotNull(broker.GetCloudStorage(login.SessionID).GetRoot());
            }
        }

        [Fact]
        public void RemoteLoginStartsOAuthProcess()
        {
            var broker = new AuthenticationBroker();
            // Empty token strings start the OAuth flow; the result reports SUCCESS and carries the
            // URL to approve.
            var login = broker.RemoteLogin(nSupportedCloudConfigurations.GoogleDrive, null, "", "", Key, Secret);
            Assert.Equal(LoginResultCode.SUCCESS, login.Result);
            Callback(StandInFixture.Approve(login.RediectUrl));
            // The callback alone finishes the sign-in: the session's storage is then available
            // with no CompleteProcess call.
            Assert.True(_signedIn);
            Assert.NotNull(broker.GetCloudStorage(login.SessionID).GetRoot());

            string token, refreshToken;
            _standIns.Host.Google.IssueTokens(Key, out token, out refreshToken);
            // Freshly issued tokens let the broker skip the browser step, so no redirect URL is
            // returned.
            var again = broker.RemoteLogin(nSupportedCloudConfigurations.GoogleDrive, null, token, refreshToken, Key, Secret);
            Assert.Null(again.RediectUrl);
            Assert.NotNull(broker.GetCloudStorage(again.SessionID).GetRoot());

            // The Dropbox listener waits on its fixed port; the user approves at the address the broker returned.
            _signedIn = false;
            Callback(StandInFixture.Approve(broker.RemoteLogin(nSupportedCloudConfigurations.DropBox, null, "", "", Key, Secret).RediectUrl));
            Assert.True(_signedIn);
        }
    }
}
