using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace AppLimit.CloudComputing.SharpBox.Tests
{
    /// <summary>
    /// A real FTP server (Debian's pyftpdlib) on a free loopback port over a fresh folder, for one test class.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        public const string User = "sbxuser";
        public const string Password = "sbxpass";

        private readonly Process _process;

        public string Root { get; private set; }

        public int Port { get; private set; }

        public FtpServer()
        {
            Root = Path.Combine(Path.GetTempPath(), "sbx-ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Port = GenericHelper.GetUnusedPort();
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -u " + User + " -P " + Password + " -d " + Root)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Standard error is redirected and drained asynchronously with its output discarded,
            // so a full pipe can't stall the server.
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginErrorReadLine();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connect means the server is listening; the client is closed at
                    // once.
                    using (new TcpClient("127.0.0.1", Port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("FTP server did not start");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
