// Part of the stand-ins for cloud services (Google and the others the host plays), used by the tests and the
// example: one request as a played service sees it, with the ways to answer it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIns
{
    /// <summary>A request that arrived as /{real host}/{path}?{query}.</summary>
    public sealed class StandInRequest
    {
        private readonly HttpListenerContext context;
        private byte[] body;

        internal StandInRequest(HttpListenerContext context)
        {
            this.context = context;
            string raw = context.Request.RawUrl;
            int mark = raw.IndexOf('?');
            string path = mark < 0 ? raw : raw.Substring(0, mark);
            Query = ParseForm(mark < 0 ? "" : raw.Substring(mark + 1));

            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            Host = parts.Length > 0 ? parts[0] : "";
            Segments = parts.Skip(1).ToArray();
        }

        /// <summary>GET, POST, PUT, ...</summary>
        public string Method => context.Request.HttpMethod;

        /// <summary>The real host the request was meant for, e.g. "www.googleapis.com".</summary>
        public string Host { get; }

        /// <summary>The unescaped path segments after the host.</summary>
        public string[] Segments { get; }

        /// <summary>The path after the host without leading or trailing slash, e.g. "drive/v2/about".</summary>
        public string Path => string.Join("/", Segments);

        /// <summary>The decoded query parameters.</summary>
        public NameValueCollection Query { get; }

        public string ContentType => context.Request.ContentType;

        /// <summary>The whole request body (empty when there is none).</summary>
        public byte[] Body
        {
            get
            {
                if (body == null)
                {
                    var buffer = new MemoryStream();
                    if (context.Request.HasEntityBody)
                    {
                        context.Request.InputStream.CopyTo(buffer);
                    }

                    body = buffer.ToArray();
                }

                return body;
            }
        }

        public string BodyText => Encoding.UTF8.GetString(Body);

        /// <summary>The body read as application/x-www-form-urlencoded.</summary>
        public NameValueCollection Form => ParseForm(BodyText);

        /// <summary>The body as a JSON object (empty for an empty body), or null when it isn't one.</summary>
        public JObject Json => ParseJson(BodyText);

        /// <summary>The token of "Authorization: Bearer ..." or, failing that, of ?access_token=.</summary>
        public string BearerToken
        {
            get
            {
                string header = Header("Authorization");
                if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    return header.Substring(7).Trim();
                }

                return Query["access_token"];
            }
        }

        /// <summary>True once an answer was sent.</summary>
        public bool Answered { get; private set; }

        public string Header(string name)
        {
            return context.Request.Headers[name];
        }

        public void Reply(int status, string contentType, byte[] data)
        {
            Answered = true;
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            if (contentType != null)
            {
                response.ContentType = contentType;
            }

            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        public void ReplyText(int status, string text)
        {
            Reply(status, "text/plain; charset=UTF-8", Encoding.UTF8.GetBytes(text));
        }

        public void ReplyJson(int status, JToken json)
        {
            Reply(status, "application/json; charset=UTF-8", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));
        }

        /// <summary>An answer without a body, e.g. 204.</summary>
        public void ReplyEmpty(int status)
        {
            Reply(status, null, new byte[0]);
        }

        /// <summary>Adds a header to the answer, e.g. Set-Cookie; call it before the answer is sent.</summary>
        public void AddHeader(string name, string value)
        {
            context.Response.AppendHeader(name, value);
        }

        /// <summary>302 to the location, sent exactly as given.</summary>
        public void Redirect(string location)
        {
            context.Response.AddHeader("Location", location);
            Reply(302, null, new byte[0]);
        }

        /// <summary>The parts of a multipart body (multipart/related or multipart/form-data), in order.</summary>
        public List<MultipartPart> MultipartParts()
        {
            var parts = new List<MultipartPart>();
            string boundary = ContentTypeParameter("boundary");
            if (string.IsNullOrEmpty(boundary))
            {
                return parts;
            }

            byte[] data = Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(data, delimiter, 0);
            while (start >= 0)
            {
                int from = start + delimiter.Length;
                if (from + 1 < data.Length && data[from] == '-' && data[from + 1] == '-')
                {
                    break;
                }

                int next = IndexOf(data, delimiter, from);
                if (next < 0)
                {
                    break;
                }

                // Each part runs from the line after one delimiter to the line break before the next.
                from = SkipLineBreak(data, from);
                int to = next;
                if (to >= 2 && data[to - 2] == '\r' && data[to - 1] == '\n')
                {
                    to -= 2;
                }
                else if (to >= 1 && data[to - 1] == '\n')
                {
                    to -= 1;
                }

                parts.Add(MultipartPart.Parse(data, from, Math.Max(from, to)));
                start = next;
            }

            return parts;
        }

        /// <summary>Decodes name=value pairs joined by '&amp;' ('+' stands for a space).</summary>
        public static NameValueCollection ParseForm(string text)
        {
            var result = new NameValueCollection();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                result.Add(Decode(name), Decode(value));
            }

            return result;
        }

        /// <summary>Parses a JSON object, keeping date-like strings as strings; null when the text isn't one.</summary>
        public static JObject ParseJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JObject();
            }

            try
            {
                var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                return JToken.ReadFrom(reader) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private string ContentTypeParameter(string name)
        {
            foreach (string piece in (ContentType ?? "").Split(';').Skip(1))
            {
                string[] pair = piece.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair[1].Trim().Trim('"');
                }
            }

            return null;
        }

        private static int SkipLineBreak(byte[] data, int at)
        {
            if (at < data.Length && data[at] == '\r')
            {
                at++;
            }

            if (at < data.Length && data[at] == '\n')
            {
                at++;
            }

            return at;
        }

        internal static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    /// <summary>One part of a multipart body: its header lines and its content.</summary>
    public sealed class MultipartPart
    {
        private MultipartPart(NameValueCollection headers, byte[] content)
        {
            Headers = headers;
            Content = content;
        }

        public NameValueCollection Headers { get; }

        public byte[] Content { get; }

        public string ContentText => Encoding.UTF8.GetString(Content);

        internal static MultipartPart Parse(byte[] data, int from, int to)
        {
            byte[] raw = new byte[to - from];
            Array.Copy(data, from, raw, 0, raw.Length);

            // The headers end at the first empty line (which may be the very first line).
            int split = StandInRequest.IndexOf(raw, new byte[] { 13, 10, 13, 10 }, 0);
            int gap = 4;
            if (raw.Length >= 2 && raw[0] == 13 && raw[1] == 10)
            {
                split = 0;
                gap = 2;
            }
            else if (split < 0)
            {
                split = StandInRequest.IndexOf(raw, new byte[] { 10, 10 }, 0);
                gap = 2;
            }

            var headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (split < 0)
            {
                return new MultipartPart(headers, raw);
            }

            foreach (string line in Encoding.UTF8.GetString(raw, 0, split).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
                }
            }

            byte[] content = new byte[raw.Length - split - gap];
            Array.Copy(raw, split + gap, content, 0, content.Length);
            return new MultipartPart(headers, content);
        }
    }
}
