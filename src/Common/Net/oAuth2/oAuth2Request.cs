/*
 * Builds the URL and the body of one HTTP request. Callers set the method, add query values, form
 * fields, a JSON or text body, or a file, and then read GetRequestUrl and GetRequestBody to send
 * it. GetRequestBody picks the body each time it is called, in a fixed order: a set body first,
 * then a multipart form with the fields and the file, then a URL-encoded form of the fields, and
 * otherwise none.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2
{
    /// <summary>
    /// An HTTP request to an OAuth 2 service, sent with the access token as bearer token.
    /// </summary>
    public class oAuth2Request
    {
        /// <summary>
        /// Shared by every request; it writes property names in camel case, so a property Name is
        /// sent as "name".
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly NameValueCollection _query = new NameValueCollection();
        /// <summary>
        /// Set together with _bodyContentType by the two AddRequestBody methods, and the last of
        /// them called wins. A set body hides the fields and the file.
        /// </summary>
        private string _body;
        private string _bodyContentType;

        public oAuth2Request(string url)
            : this(url, null)
        {
        }

        public oAuth2Request(string url, string accessToken)
        {
            Url = url;
            AccessToken = accessToken;
            // Requests are GET unless the caller sets Method.
            Method = Method.GET;
            Parameters = new List<KeyValuePair<string, object>>();
        }

        public string Url { get; private set; }

        public string AccessToken { get; private set; }

        public Method Method { get; set; }

        protected List<KeyValuePair<string, object>> Parameters { get; private set; }

        protected string FileName { get; private set; }

        protected Stream File { get; private set; }

        /// <summary>
        /// A form field: the form is the body, or a part of it when a file is attached.
        /// </summary>
        public void AddParameter(string name, object value)
        {
            Parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>
        /// A parameter of the URL's query
        /// </summary>
        public void AddUrlSegment(string name, string value)
        {
            _query.Add(name, value);
        }

        /// <summary>
        /// The object as JSON body, its property names in camel case
        /// </summary>
        public void AddRequestBody(object body)
        {
            _body = JsonConvert.SerializeObject(body, JsonSettings);
            _bodyContentType = "application/json; charset=UTF-8";
        }

        /// <summary>
        /// A form-encoded body given as text
        /// </summary>
        public void AddRequestBodyString(string body)
        {
            _body = body;
            _bodyContentType = "application/x-www-form-urlencoded";
        }

        public void AddRequestFile(string fileName, Stream file)
        {
            FileName = fileName;
            File = file;
        }

        public string GetRequestUrl()
        {
            if (_query.Count == 0)
            {
                return Url;
            }
            // The query is joined with '&' when the URL already holds a '?', so the values are
            // added to a query the URL already has; otherwise it is joined with '?'.
            return Url + (Url.Contains("?") ? "&" : "?") + HttpUtilityEx.ConstructQueryString(_query);
        }

        /// <summary>
        /// The body to send, or null for none
        /// </summary>
        public virtual byte[] GetRequestBody(out string contentType)
        {
            contentType = _bodyContentType;
            if (_body != null)
            {
                return Encoding.UTF8.GetBytes(_body);
            }
            if (File != null)
            {
                // A fresh boundary is made for each call: "----" followed by the 32 hex digits of
                // a new GUID.
                var boundary = "----" + Guid.NewGuid().ToString("N");
                contentType = "multipart/form-data; boundary=" + boundary;
                var body = new MemoryStream();
                foreach (var parameter in Parameters)
                {
                    // Each field becomes a part named by its key. Its value goes through
                    // Convert.ToString, so a null value is sent as empty text.
                    WritePart(body, boundary, "Content-Disposition: form-data; name=\"" + parameter.Key + "\"", Encoding.UTF8.GetBytes(Convert.ToString(parameter.Value)));
                }
                // The file part comes after all the fields, under the field name "file", and its
                // bytes are read whole into memory.
                WritePart(body, boundary, "Content-Disposition: form-data; name=\"file\"; filename=\"" + FileName + "\"\r\nContent-Type: application/octet-stream", ReadFile());
                // The closing delimiter "--" + boundary + "--" ends the multipart body.
                WriteText(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
            if (Parameters.Count > 0)
            {
                contentType = "application/x-www-form-urlencoded";
                // Without a file, the fields are sent as key=value pairs joined by '&', with each
                // value URL-encoded; e.g. a=1 and b="x y" give "a=1&b=x+y".
                return Encoding.UTF8.GetBytes(string.Join("&", Parameters.Select(p => p.Key + "=" + HttpUtility.UrlEncode(Convert.ToString(p.Value)))));
            }
            return null;
        }

        /// <summary>
        /// Copies the stream from its current position to its end; the stream is neither rewound
        /// nor disposed here.
        /// </summary>
        protected byte[] ReadFile()
        {
            var content = new MemoryStream();
            File.CopyTo(content);
            return content.ToArray();
        }

        /// <summary>
        /// Writes one part as "--" and the boundary, CRLF, the header lines, an empty line, the
        /// content, and then CRLF.
        /// </summary>
        protected static void WritePart(Stream body, string boundary, string headers, byte[] content)
        {
            WriteText(body, "--" + boundary + "\r\n" + headers + "\r\n\r\n");
            body.Write(content, 0, content.Length);
            WriteText(body, "\r\n");
        }

        protected static void WriteText(Stream body, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
