using System.Linq;
using System.Net;
using System.Net.Sockets;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Helpers shared by the sign-in flows and the storage providers
    /// </summary>
    public static class GenericHelper
    {
        /// <summary>
        /// A TCP port that is free right now
        /// </summary>
        public static int GetUnusedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// This machine's IPv4 address as other machines see it, or 127.0.0.1 when it has none
        /// </summary>
        public static string GetLocalIP()
        {
            var address = Dns.GetHostAddresses(Dns.GetHostName())
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
            return (address ?? IPAddress.Loopback).ToString();
        }

        public static string GetHttpsCerificationPath()
        {
            return Global.Configuration.HttpsCertificationPath;
        }

        public static string GetHttpsCerificationPassword()
        {
            return Global.Configuration.HttpsCertificationPassword;
        }

        /// <summary>
        /// The path of an entry from the root, e.g. "/folder/file.txt"; the root gives "/"
        /// </summary>
        public static string GetResourcePath(ICloudFileSystemEntry entry)
        {
            var path = "";
            for (var current = entry; current != null; current = current.Parent)
            {
                var name = current.Name.Trim('/');
                if (name.Length > 0)
                {
                    path = "/" + name + path;
                }
            }
            return path.Length == 0 ? "/" : path;
        }
    }
}
