using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Impl;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context
{
    /// <summary>
    /// The application's consumer key and secret and how its requests are signed
    /// </summary>
    public class OAuthConsumerContext
    {
        public OAuthConsumerContext(string consumerKey, string consumerSecret, SignatureTypes signatureMethod)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
            SignatureMethod = signatureMethod;
        }

        public string ConsumerKey { get; private set; }

        public string ConsumerSecret { get; private set; }

        public SignatureTypes SignatureMethod { get; private set; }
    }
}
