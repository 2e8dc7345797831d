using System;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2
{
    /// <summary>
    /// The reply to an oAuth2Request. A failed request keeps its exception in InnerException and
    /// the body the server sent, if any.
    /// </summary>
    public class oAuth2Response
    {
        public string Content { get; set; }

        public byte[] RawBytes { get; set; }

        public Exception InnerException { get; set; }
    }
}
