// Stand-in for the Evernote SDK: the Thrift transport and protocol names its clients are built with. The transport
// POSTs one call to the address it was given and returns the reply; the protocol only carries the transport.
using System;
using System.IO;
using System.Net;

namespace Thrift.Transport
{
    /// <summary>Carries one encoded call to the service and brings its reply back.</summary>
    public abstract class TTransport
    {
        internal abstract byte[] Send(byte[] message);
    }

    /// <summary>A transport that POSTs each call to one URL.</summary>
    public class THttpClient : TTransport
    {
        private readonly Uri uri;

        public THttpClient(Uri uri)
        {
            this.uri = uri;
        }

        internal override byte[] Send(byte[] message)
        {
            try
            {
                WebRequest request = WebRequest.Create(uri);
                request.Method = "POST";
                request.ContentType = "application/json";
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(message, 0, message.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (Stream reply = response.GetResponseStream())
                {
                    var content = new MemoryStream();
                    reply.CopyTo(content);
                    return content.ToArray();
                }
            }
            catch (WebException e)
            {
                var type = e.Status == WebExceptionStatus.Timeout
                    ? TTransportException.ExceptionType.TimedOut
                    : TTransportException.ExceptionType.Unknown;
                throw new TTransportException(type, e.Message, e);
            }
            catch (IOException e)
            {
                throw new TTransportException(TTransportException.ExceptionType.Unknown, e.Message, e);
            }
        }
    }

    /// <summary>The call could not be carried to the service or its reply not read.</summary>
    public class TTransportException : Exception
    {
        public enum ExceptionType
        {
            Unknown,
            NotOpen,
            AlreadyOpen,
            TimedOut,
            EndOfFile
        }

        public TTransportException(ExceptionType type, string message, Exception inner)
            : base(message, inner)
        {
            Type = type;
        }

        public ExceptionType Type { get; }
    }
}

namespace Thrift.Protocol
{
    using Thrift.Transport;

    /// <summary>How calls are written onto a transport.</summary>
    public abstract class TProtocol
    {
        protected TProtocol(TTransport transport)
        {
            Transport = transport;
        }

        internal TTransport Transport { get; }
    }

    /// <summary>The protocol the Evernote clients are built with.</summary>
    public class TBinaryProtocol : TProtocol
    {
        public TBinaryProtocol(TTransport transport)
            : base(transport)
        {
        }
    }
}
