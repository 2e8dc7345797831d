using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using AppLimit.CloudComputing.SharpBox;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using ServiceStandIns;

namespace Example
{
    /// <summary>
    /// Signs in to Box through AuthenticationBroker, against the service stand-ins, and uses the storage as a caller would.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (var host = StandInHost.Start())
            {
                host.Box.AddClient("example-app", "example-secret");
                var broker = new AuthenticationBroker();

                // The first half of the web sign-in gives the address the user approves at.
                var session = broker.WebLogin(nSupportedCloudConfigurations.BoxV2, "", "", "", "example-app", "example-secret", "http://127.0.0.1:8080/");

                // Play the user: the stand-in approves at once and redirects to the callback with the code.
                var approval = (HttpWebRequest)WebRequest.Create(session.RediectUrl);
                approval.AllowAutoRedirect = false;
                string callback;
                using (var response = approval.GetResponse())
                {
                    callback = response.Headers[HttpResponseHeader.Location];
                }
                var code = HttpUtility.ParseQueryString(new Uri(callback).Query)["code"];

                var storage = broker.CompleteWebLogin(session, code).Storage;
                var root = storage.GetRoot();
                Console.WriteLine("Root holds: " + root.Count + " entries");

                var folder = storage.CreateFolder("Example", root);
                storage.UploadFile(new MemoryStream(Encoding.UTF8.GetBytes("Hello from the example")), "hello.txt", folder);
                var content = new MemoryStream();
                storage.DownloadFile(storage.GetFileSystemObject("hello.txt", folder), content);
                Console.WriteLine("Read back: " + Encoding.UTF8.GetString(content.ToArray()));
                Console.WriteLine("Root now: " + string.Join(", ", storage.GetRoot().Select(entry => entry.Name)));
                storage.Close();

                var error = new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenExpired);
                SharpBoxLocalizationHelper.SetLanguage(Lang.EN_US);
                Console.WriteLine("EN-US: " + error.Message);
                SharpBoxLocalizationHelper.SetLanguage(Lang.DE_DE);
                Console.WriteLine("DE-DE: " + error.Message);
            }
        }
    }
}
