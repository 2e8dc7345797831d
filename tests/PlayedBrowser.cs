using System;
using System.Net;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// A Callback_Custom callback that plays the user's browser: it approves at the stand-in, then brings the
    /// redirect to the library's loopback listener itself, and waits (bounded) for the flow's verdict.
    /// </summary>
    public sealed class PlayedBrowser : oAuth2Callback
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        /// <summary>True after OnAuthSuccess, false after OnAuthFailed, null while neither was called.</summary>
        public bool? Succeeded { get; private set; }

        /// <summary>Where the stand-in sent the browser after approving.</summary>
        public Uri Redirect { get; private set; }

        public bool BeginAuthCallback(Uri uri)
        {
            var redirect = Redirect = new Uri(StandInFixture.Approve(uri.ToString()));
            // Sent to 127.0.0.1 under the redirect's own host name, which the listener's prefix names.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + redirect.Port + redirect.PathAndQuery);
            request.Host = redirect.Authority;
            request.GetResponse().Close();
            return true;
        }

        public bool EndAuthCallabck()
        {
            return _done.WaitOne(10000);
        }

        public void OnAuthing()
        {
        }

        public void OnAuthFailed()
        {
            Succeeded = false;
            _done.Set();
        }

        public void OnAuthSuccess()
        {
            Succeeded = true;
            _done.Set();
        }
    }
}
