using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// A real WebDAV server (Debian's rclone) on a free loopback port over a fresh folder, for one
    /// test class. SmartDrive's fixed address is sent to it, the way the service stand-ins play
    /// their hosts.
    /// </summary>
    public sealed class WebDavServer : IDisposable
    {
        public const string User = "sbxuser";
        public const string Password = "sbxpass";
        public const string SmartDriveAddress = "https://webdav.smartdrive.de/";

        private static int _port;
        private readonly Process _process;

        public string Root { get; private set; }

        public Uri Url
        {
            get { return new Uri("http://127.0.0.1:" + _port + "/"); }
        }

        public WebDavServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "sbx-dav-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            _port = GenericHelper.GetUnusedPort();
            _process = Process.Start(new ProcessStartInfo("/usr/bin/rclone",
                "serve webdav " + Root + " --addr 127.0.0.1:" + _port + " --user " + User + " --pass " + Password)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            // Process-wide and permanent; a second registration answers false, which is fine.
            WebRequest.RegisterPrefix(SmartDriveAddress, new ToLocalServer());
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", _port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("WebDAV server did not start");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Sends https://host/path?query to the running server's /path?query.
        /// </summary>
        private sealed class ToLocalServer : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp("http://127.0.0.1:" + _port + uri.PathAndQuery);
            }
        }
    }
}
