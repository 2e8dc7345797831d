// Stand-in for the HttpServer library: the listener that serves the sign-in callbacks, one request per connection.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace HttpServer
{
    /// <summary>
    /// Listens on an address and port and raises RequestReceived once for every request, on a pool thread. The
    /// handlers write nothing themselves: the client then gets a plain page.
    /// </summary>
    public abstract class HttpListener
    {
        private const string Page = "The sign-in has reached this application. You can close this window.";

        private readonly TcpListener listener;

        protected HttpListener(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
        }

        /// <summary>Raised for every request that arrives.</summary>
        public event EventHandler<RequestEventArgs> RequestReceived;

        /// <summary>An HTTPS listener that speaks TLS with the certificate, which must hold its private key.</summary>
        public static HttpListener Create(IPAddress address, int port, X509Certificate certificate)
        {
            return new SecureHttpListener(address, port, certificate);
        }

        /// <summary>Starts listening; backlog is the most connections that may wait to be accepted.</summary>
        public void Start(int backlog)
        {
            listener.Start(backlog);
            new Thread(Accept) { IsBackground = true, Name = "HttpServer.HttpListener" }.Start();
        }

        /// <summary>Stops listening; a request being handled still gets its answer. A handler may call it.</summary>
        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>The stream the request is read from and the answer written to.</summary>
        protected abstract Stream Open(NetworkStream stream);

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop closed the socket.
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream network = client.GetStream();
                    network.ReadTimeout = 30000;
                    network.WriteTimeout = 30000;
                    using (Stream stream = Open(network))
                    {
                        Request request = Request.Read(stream);
                        if (request == null)
                        {
                            return;
                        }

                        int status = 200;
                        string text = Page;
                        try
                        {
                            RequestReceived?.Invoke(this, new RequestEventArgs(new HttpContext(request)));
                        }
                        catch (Exception)
                        {
                            status = 500;
                            text = "The request could not be handled.";
                        }

                        byte[] body = Encoding.UTF8.GetBytes(text);
                        string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error") + "\r\n"
                                      + "Content-Type: text/plain; charset=utf-8\r\n"
                                      + "Content-Length: " + body.Length + "\r\n"
                                      + "Connection: close\r\n\r\n";
                        byte[] headBytes = Encoding.ASCII.GetBytes(head);
                        stream.Write(headBytes, 0, headBytes.Length);
                        stream.Write(body, 0, body.Length);
                        stream.Flush();
                    }
                }
                catch (Exception)
                {
                    // A failed handshake or a client that went away: nothing to answer.
                }
            }
        }
    }
}
