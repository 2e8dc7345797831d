using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    [Collection("stand-ins")]
    public class AuthCallbackFormTests
    {
        private const string Key = "box-client";
        private const string Secret = "box-secret";
        private const string LiveKey = "live-client";
        private const string LiveSecret = "live-secret";

        public AuthCallbackFormTests(StandInFixture standIns)
        {
            standIns.Host.Box.AddClient(Key, Secret);
            standIns.Host.Live.AddClient(LiveKey, LiveSecret);
        }

        /// <summary>
        /// Starts a sign-in on a window thread of its own and hands back its window once it is up.
        /// </summary>
        private static AuthCallbackForm OpenWindow(Thread ui)
        {
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();

            AuthCallbackForm form = null;
            for (var i = 0; i < 200 && (form == null || !form.IsHandleCreated); i++)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<AuthCallbackForm>().FirstOrDefault();
            }
            return form;
        }

        /// <summary>
        /// Mono's WebBrowser has no engine: play it by raising Navigated on the window's thread.
        /// </summary>
        private static void Navigated(AuthCallbackForm form, Uri url)
        {
            var browser = form.Controls.OfType<WebBrowser>().Single();
            var onNavigated = typeof(WebBrowser).GetMethod("OnNavigated", BindingFlags.Instance | BindingFlags.NonPublic);
            form.Invoke(new MethodInvoker(() => onNavigated.Invoke(browser, new object[] { new WebBrowserNavigatedEventArgs(url) })));
        }

        /// <summary>
        /// Runs a sign-in that opens the window, and plays the user and the browser engine in it: approve
        /// takes the sign-in address to where the service sends the browser back.
        /// </summary>
        private static void PlayTheWindow(ThreadStart run, Func<Uri, Uri> approve)
        {
            var ui = new Thread(run);
            var form = OpenWindow(ui);
            Assert.Equal("Login", form.Text);

            var signIn = (Uri)typeof(AuthCallbackForm).GetField("_requestUri", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Navigated(form, signIn);
            Navigated(form, approve(signIn));
            form.Invoke(new MethodInvoker(form.Close));

            Assert.True(ui.Join(20000));
        }

        [Fact]
        public void SignInWindowOpens()
        {
            Box2Token token = null;
            // Box's window leaves the callback to its loopback listener, which the played browser reaches.
            PlayTheWindow(() => token = oAuth2Helper.RequestBoxToken(Key, Secret, null, oAuthCallbackMode.Callback_EmbedBrowser),
                signIn => { var played = new PlayedBrowser(); played.BeginAuthCallback(signIn); return played.Redirect; });
            Assert.NotNull(StorageHelper.Open(nSupportedCloudConfigurations.BoxV2, token).GetRoot());

            // OneDrive's window reads the code from the desktop page address Live sends the browser back to.
            OneDriveToken oneDrive = null;
            PlayTheWindow(() => oneDrive = oAuth2Helper.RequestOneDriveToken(LiveKey, LiveSecret, null, oAuthCallbackMode.Callback_EmbedBrowser),
                signIn => new Uri(StandInFixture.Approve(signIn.ToString())));
            Assert.NotNull(StorageHelper.Open(nSupportedCloudConfigurations.OneDrive, oneDrive).GetRoot());
        }

        [Fact]
        public void WindowReportsTheHandlersVerdict()
        {
            foreach (var verdict in new[] { true, false })
            {
                bool? result = null;
                var ui = new Thread(() =>
                {
                    var form = new AuthCallbackForm { CallbackUrl = "http://localhost:1/" };
                    form.ProcessCallbackParameters += url => verdict;
                    result = form.BeginAuthCallback(new Uri("http://localhost:1/sign-in"));
                });
                Navigated(OpenWindow(ui), new Uri("http://localhost:1/?code=c"));

                Assert.True(ui.Join(20000));
                Assert.Equal(verdict, result);
            }
        }
    }
}
