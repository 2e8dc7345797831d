// Stand-in for the HttpServer library: the HTTPS form of its listener.
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace HttpServer
{
    /// <summary>An HttpListener that speaks TLS with its server certificate.</summary>
    public class SecureHttpListener : HttpListener
    {
        private readonly X509Certificate certificate;

        public SecureHttpListener(IPAddress address, int port, X509Certificate certificate)
            : base(address, port)
        {
            this.certificate = certificate;
        }

        /// <summary>True asks the client for a certificate; a client without one is still served.</summary>
        public bool UseClientCertificate { get; set; }

        protected override Stream Open(NetworkStream stream)
        {
            // Whatever the client shows, or doesn't, is accepted.
            var ssl = new SslStream(stream, false, (sender, cert, chain, errors) => true);
            ssl.AuthenticateAsServer(certificate, UseClientCertificate, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
            return ssl;
        }
    }
}
