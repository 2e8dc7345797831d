// Stand-in for the HttpServer library: a request as its handlers see it.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace HttpServer
{
    /// <summary>What RequestReceived hands to its handlers.</summary>
    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(IHttpContext context)
        {
            Context = context;
        }

        public IHttpContext Context { get; }
    }

    /// <summary>One exchange between a client and the listener.</summary>
    public interface IHttpContext
    {
        IRequest Request { get; }
    }

    /// <summary>A request that arrived.</summary>
    public interface IRequest
    {
        /// <summary>The request target exactly as on the request line, e.g. "/?state=a&amp;code=b".</summary>
        Uri Uri { get; }

        /// <summary>The decoded query parameters; a missing one reads null.</summary>
        NameValueCollection QueryString { get; }
    }

    internal sealed class HttpContext : IHttpContext
    {
        public HttpContext(IRequest request)
        {
            Request = request;
        }

        public IRequest Request { get; }
    }

    internal sealed class Request : IRequest
    {
        private Request(string target)
        {
            // A target in origin form ("/path?query") is kept as a relative Uri: Mono would read "/path" given
            // as RelativeOrAbsolute as a file path.
            Uri = new Uri(target, target.StartsWith("/", StringComparison.Ordinal) ? UriKind.Relative : UriKind.Absolute);
            QueryString = new NameValueCollection();
            int mark = target.IndexOf('?');
            if (mark >= 0)
            {
                foreach (string pair in target.Substring(mark + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    QueryString.Add(Decode(equals < 0 ? pair : pair.Substring(0, equals)),
                                    equals < 0 ? "" : Decode(pair.Substring(equals + 1)));
                }
            }
        }

        public Uri Uri { get; }

        public NameValueCollection QueryString { get; }

        /// <summary>Reads the request line and the headers, and skips the body; null when the client sent nothing.</summary>
        public static Request Read(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }

            string[] parts = line.Split(' ');
            if (parts.Length != 3)
            {
                throw new InvalidDataException("Bad request line: " + line);
            }

            long length = 0;
            string header;
            while (!string.IsNullOrEmpty(header = ReadLine(stream)))
            {
                int colon = header.IndexOf(':');
                if (colon > 0 && header.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    length = long.Parse(header.Substring(colon + 1).Trim());
                }
            }

            var skip = new byte[4096];
            while (length > 0)
            {
                int read = stream.Read(skip, 0, (int)Math.Min(skip.Length, length));
                if (read <= 0)
                {
                    break;
                }

                length -= read;
            }

            return new Request(parts[1]);
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }

            return b < 0 && line.Length == 0 ? null : line.ToString();
        }
    }
}
