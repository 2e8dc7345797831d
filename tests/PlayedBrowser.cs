using System;
using System.Net;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// A Callback_Custom sign-in callback that plays the user's browser (DESIGN decision 11): it
    /// approves the authorization URL at the stand-in, requests the redirect address from the
    /// library's loopback listener, and waits until the library reports how the sign-in went.
    /// </summary>
    public sealed class PlayedBrowser : oAuth2Callback
    {
        private readonly ManualResetEvent _reported = new ManualResetEvent(false);

        /// <summary>True or false once the library called OnAuthSuccess or OnAuthFailed.</summary>
        public bool? Succeeded { get; private set; }

        public bool BeginAuthCallback(Uri uri)
        {
            var redirect = new Uri(StandInFixture.Approve(uri.ToString()));
            // Sent to 127.0.0.1 with the redirect's own host name, which the listener's prefix names.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + redirect.Port + redirect.PathAndQuery);
            request.Host = redirect.Authority;
            request.GetResponse().Close();
            return true;
        }

        public bool EndAuthCallabck()
        {
            return _reported.WaitOne(TimeSpan.FromSeconds(30));
        }

        public void OnAuthing()
        {
        }

        public void OnAuthFailed()
        {
            Succeeded = false;
            _reported.Set();
        }

        public void OnAuthSuccess()
        {
            Succeeded = true;
            _reported.Set();
        }
    }
}
