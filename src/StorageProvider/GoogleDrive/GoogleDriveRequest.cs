/*
 * Changes only how the body is built. The URL, the token and the sending come from oAuth2Request,
 * and a request without a file gets the base body unchanged.
 */
using System;
using System.IO;
using System.Text;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    /// <summary>
    /// A Drive request. With a file attached the body is multipart/related: the parameters as
    /// one JSON object, then the file.
    /// </summary>
    internal class GoogleDriveRequest : oAuth2Request
    {
        public GoogleDriveRequest(string url)
            : base(url)
        {
        }

        public GoogleDriveRequest(string url, string accessToken)
            : base(url, accessToken)
        {
        }

        public override byte[] GetRequestBody(out string contentType)
        {
            if (File == null)
            {
                return base.GetRequestBody(out contentType);
            }

            var metadata = new JObject();
            foreach (var parameter in Parameters)
            {
                // Each value is converted by its runtime type, so a number stays a JSON number and
                // is not turned into a string.
                metadata.Add(parameter.Key, JToken.FromObject(parameter.Value));
            }

            // A new GUID in N format (32 hex digits, no dashes) gives a boundary that is very
            // unlikely to appear inside the JSON part or the file part.
            var boundary = "----" + Guid.NewGuid().ToString("N");
            contentType = "multipart/related; boundary=" + boundary;
            var body = new MemoryStream();
            WritePart(body, boundary, "Content-Type: application/json; charset=UTF-8", Encoding.UTF8.GetBytes(metadata.ToString()));
            WritePart(body, boundary, "Content-Type: application/octet-stream", ReadFile());
            // The closing delimiter is the boundary followed by two dashes, which ends the
            // multipart body.
            WriteText(body, "--" + boundary + "--\r\n");
            return body.ToArray();
        }
    }
}
