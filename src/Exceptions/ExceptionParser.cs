using System;
using System.Net;

namespace AppLimit.CloudComputing.SharpBox.Exceptions
{
    /// <summary>
    /// Turns the failures of the services' transports into SharpBoxException; it returns the
    /// exception for the caller to throw.
    /// </summary>
    public static class ExceptionParser
    {
        public static SharpBoxException GetSharpBoxException(Exception e, string commandName, string resourceName, string serviceUrl)
        {
            if (e is SharpBoxException)
            {
                return (SharpBoxException)e;
            }

            var webException = e as WebException;
            if (webException != null)
            {
                switch (webException.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                        return new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotContactStorageService, e, serviceUrl);
                    case WebExceptionStatus.Timeout:
                        return new SharpBoxException(SharpBoxErrorCodes.ErrorHttpTimeout, e, commandName);
                    case WebExceptionStatus.ProtocolError:
                        var response = webException.Response as HttpWebResponse;
                        if (response != null)
                        {
                            return GetSharpBoxException((int)response.StatusCode, e, resourceName);
                        }
                        break;
                }
            }

            var httpException = e as System.Web.HttpException;
            if (httpException != null)
            {
                return GetSharpBoxException(httpException.GetHttpCode(), e, resourceName);
            }

            return new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, e, commandName);
        }

        private static SharpBoxException GetSharpBoxException(int httpStatusCode, Exception e, string resourceName)
        {
            switch (httpStatusCode)
            {
                case 401:
                case 403:
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential, e, resourceName);
                case 404:
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, e, resourceName);
                case 429:
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorTooManyRequest, e, resourceName);
                case 507:
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorUserQuotaExceeded, e, resourceName);
                default:
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorHttpRequest, e, resourceName);
            }
        }
    }
}
