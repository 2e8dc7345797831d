// Stand-in host for the cloud services that can't be reached here (Google, and the others added beside it), used by
// the tests and the example: one loopback HTTP listener that plays each service's real https host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ServiceStandIns
{
    /// <summary>
    /// Listens on http://127.0.0.1:{Port}/ and registers, with WebRequest.RegisterPrefix, every real https host the
    /// services play, so a request made with WebRequest.Create("https://host/path?query") arrives here as
    /// /host/path?query. Only one host runs at a time; dispose it before starting the next one.
    /// </summary>
    public sealed class StandInHost : IDisposable
    {
        private static readonly object StartLock = new object();
        private static StandInHost current;

        private readonly List<StandInService> services = new List<StandInService>();
        private readonly Dictionary<string, StandInService> byHost =
            new Dictionary<string, StandInService>(StringComparer.OrdinalIgnoreCase);
        private readonly HttpListener listener;
        private readonly Thread loop;

        private StandInHost()
        {
            // Every concrete StandInService in this assembly is played; adding a service is adding its class.
            foreach (Type type in typeof(StandInService).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(StandInService).IsAssignableFrom(type))
                {
                    continue;
                }

                var service = (StandInService)Activator.CreateInstance(type);
                services.Add(service);
                foreach (string host in service.Hosts)
                {
                    byHost[host] = service;
                    // Process-wide and permanent; a second registration answers false, which is fine.
                    WebRequest.RegisterPrefix("https://" + host + "/", Redirector.Instance);
                }
            }

            listener = Listen(out int port);
            Port = port;
            loop = new Thread(Serve) { IsBackground = true, Name = "StandInHost" };
            loop.Start();
        }

        /// <summary>The loopback port the listener took.</summary>
        public int Port { get; }

        /// <summary>Google sign-in (accounts.google.com) and Drive v2 (www.googleapis.com).</summary>
        public GoogleStandIn Google => Get<GoogleStandIn>();

        /// <summary>Box sign-in (account.box.com, api.box.com) and the Content API 2.0 (api.box.com, upload.box.com).</summary>
        public BoxStandIn Box => Get<BoxStandIn>();
        /// <summary>Dropbox sign-in and API v1 (www.dropbox.com, api.dropbox.com, api-content.dropbox.com).</summary>
        public DropboxStandIn Dropbox => Get<DropboxStandIn>();
        /// <summary>Microsoft Live sign-in (login.live.com) and OneDrive through Live Connect (apis.live.net).</summary>
        public LiveStandIn Live => Get<LiveStandIn>();
        /// <summary>SharePoint Online: the sign-in service (login.microsoftonline.com) and the site contoso.sharepoint.com.</summary>
        public SharepointStandIn Sharepoint => Get<SharepointStandIn>();
        /// <summary>Evernote's OAuth 1 sign-in and its user and note stores (www.evernote.com).</summary>
        public EvernoteStandIn Evernote => Get<EvernoteStandIn>();

        /// <summary>The running instance of one played service.</summary>
        public T Get<T>() where T : StandInService
        {
            return services.OfType<T>().First();
        }

        /// <summary>Starts a host with a fresh state for every service. Throws if another host still runs.</summary>
        public static StandInHost Start()
        {
            lock (StartLock)
            {
                if (current != null)
                {
                    throw new InvalidOperationException("A stand-in host is already running; dispose it first.");
                }

                current = new StandInHost();
                return current;
            }
        }

        /// <summary>Stops the listener. Requests to the played hosts then fail as they would without a network.</summary>
        public void Dispose()
        {
            lock (StartLock)
            {
                if (current == this)
                {
                    current = null;
                }
            }

            listener.Close();
            loop.Join(1000);
        }

        private static HttpListener Listen(out int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                // Ask the system for a free port, then take it for the listener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();

                var candidate = new HttpListener();
                candidate.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    candidate.Start();
                    return candidate;
                }
                catch (HttpListenerException)
                {
                    candidate.Close();
                    if (attempt == 9)
                    {
                        throw;
                    }
                }
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    if (!listener.IsListening)
                    {
                        return;
                    }

                    continue;
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = new StandInRequest(context);
            try
            {
                if (byHost.TryGetValue(request.Host, out StandInService service))
                {
                    lock (service.Sync)
                    {
                        service.Handle(request);
                    }
                }

                if (!request.Answered)
                {
                    request.ReplyText(404, "Not found: " + context.Request.RawUrl);
                }
            }
            catch (Exception e)
            {
                if (!request.Answered)
                {
                    try
                    {
                        request.ReplyText(500, e.ToString());
                    }
                    catch (Exception)
                    {
                        // The client went away; nothing left to tell it.
                    }
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // Same as above.
                }
            }
        }

        /// <summary>Sends a request for a played https host to the running host's listener.</summary>
        private sealed class Redirector : IWebRequestCreate
        {
            public static readonly Redirector Instance = new Redirector();

            public WebRequest Create(Uri uri)
            {
                StandInHost host = current;
                if (host == null)
                {
                    // Nothing running: the real address, which can't be reached here.
                    return WebRequest.CreateHttp(uri);
                }

                return WebRequest.CreateHttp("http://127.0.0.1:" + host.Port + "/" + uri.Host + uri.PathAndQuery);
            }
        }
    }
}
