/*
 * Checks that the callback server hands each incoming request to the handler and stops taking
 * requests once the handler returns true.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    public class AuthCallbackServerTests
    {
        [Fact]
        public void HandlerGetsEachRequestUntilItReturnsTrue()
        {
            // Binding port 0 lets the system pick a free port, which is read back and released so
            // the server can listen on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var received = new List<string>();
            var done = new ManualResetEvent(false);
            var url = "http://127.0.0.1:" + port + "/";
            using (AuthCallbackServer.Create(url, ctx =>
            {
                received.Add(ctx.Request.QueryString["code"]);
                // The handler returns false for the first request and true for the second, so the
                // server should take exactly two.
                var end = received.Count == 2;
                if (end) done.Set();
                return end;
            }))
            {
                using (var client = new WebClient())
                {
                    client.DownloadString(url + "?code=first");
                    client.DownloadString(url + "?code=second");
                }
                Assert.True(done.WaitOne(5000));
                Assert.Equal(new[] { "first", "second" }, received);

                Thread.Sleep(200);
                // Once the handler has returned true, a third request is expected to fail and
                // never reach it.
                Assert.Throws<WebException>(() => new WebClient().DownloadString(url + "?code=third"));
                Assert.Equal(2, received.Count);
            }
        }
    }
}
