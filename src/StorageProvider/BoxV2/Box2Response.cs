using System;
using AppLimit.CloudComputing.SharpBox.Common.Net.Json;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2
{
    /// <summary>
    /// A reply of Box. Building it from a failed request throws: a rejected client key or secret
    /// as ErrorInvalidConsumerKeyOrSecret, anything else as ExceptionParser reads the failure.
    /// </summary>
    internal class Box2Response
    {
        public Box2Response(oAuth2Response response)
        {
            Content = response.Content;
            RawBytes = response.RawBytes;
            InnerException = response.InnerException;

            if (InnerException != null)
            {
                var helper = new JsonHelper();
                var error = helper.ParseJsonMessage(Content) ? helper.GetProperty("error") : null;
                if (error == "invalid_client" || error == "unauthorized_client")
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, InnerException);
                }
                throw ExceptionParser.GetSharpBoxException(InnerException, "", "", "");
            }
        }

        public string Content { get; private set; }

        public byte[] RawBytes { get; private set; }

        public Exception InnerException { get; private set; }
    }
}
