/*
 * Runs an HttpListener on a single prefix and hands each incoming request to a caller-supplied
 * handler on its own thread, until the handler returns true. Create builds and starts the server
 * in one step. After the loop ends, or anything in it throws, the thread disposes the server,
 * which stops and closes the listener.
 */
using System;
using System.Net;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox
{
    public class AuthCallbackServer : System.IDisposable
    {
        public delegate bool ContextHandler(HttpListenerContext context);

        private readonly HttpListener _listener;
        private readonly ContextHandler _handler;
        private Thread _processor;

        public static AuthCallbackServer Create(string url, ContextHandler handler)
        {
            var listener = new HttpListener
            {
                Prefixes = { url }
            };
            var result = new AuthCallbackServer(listener, handler);
            result.Start();
            return result;
        }

        private AuthCallbackServer(HttpListener listener, ContextHandler handler)
        {
            _listener = listener;
            _handler = handler;
        }

        public void Start()
        {
            // Only starts when the listener is not already listening, so calling Start again while
            // it runs does nothing.
            if (!_listener.IsListening)
            {
                _listener.Start();
                _processor = new Thread(() =>
                                            {
                                                try
                                                {
                                                    var end = false;
                                                    while (!end)
                                                    {
                                                        var ctx = _listener.GetContext();
                                                        // A true return ends the loop once this request's
                                                        // response has been closed.
                                                        end = _handler(ctx);                                                     
                                                        // Closing the response sends it to the client even
                                                        // when the handler wrote nothing.
                                                        ctx.Response.Close();
                                                    }
                                                    Dispose();
                                                }
                                                catch
                                                {
                                                   // Any exception, including the abort sent by Dispose
                                                   // from another thread, also ends up disposing the
                                                   // server.
                                                   Dispose();
                                                }
                                            }) { Name = "AuthCallbackServer" };
                _processor.Start();
            }
        }

        public void Dispose()
        {
            try
            {
                // When Dispose runs at the end of the thread's own loop, the thread does not abort
                // itself.
                if (_processor.IsAlive && _processor != Thread.CurrentThread)
                {
                    _processor.Abort();
                }
                if (_listener.IsListening)
                {
                    _listener.Stop();
                    _listener.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
