/*
 * Turns an exception from a web request, an HTTP handler or a SharePoint SOAP call into a
 * SharpBoxException with an error code. GetSharpBoxException checks the exception's type in a
 * fixed order: SharpBoxException first, then WebException by status, then HttpException by status
 * code, then SoapException by its detail. Anything still unmatched becomes ErrorUnKnown. HTTP
 * status codes from both web and HTTP exceptions go through the private int overload. SharePoint
 * codes go through ParseSPErrorCodeToSharpBoxException, whose null for unknown codes lets the
 * caller fall through to the default.
 */
using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;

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
            // An exception that is already a SharpBoxException is returned unchanged, so passing
            // one through again keeps its first code.
            if (e is SharpBoxException)
            {
                return (SharpBoxException)e;
            }

            var webException = e as WebException;
            if (webException != null)
            {
                // Any status not listed here, and a protocol error with no HttpWebResponse, falls
                // through to the later checks. A WebException matches neither later type, so it
                // ends as ErrorUnKnown.
                switch (webException.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                        // Nothing was reached, so the argument is the service address. A timeout
                        // names the command instead.
                        return new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotContactStorageService, e, serviceUrl);
                    case WebExceptionStatus.Timeout:
                        return new SharpBoxException(SharpBoxErrorCodes.ErrorHttpTimeout, e, commandName);
                    case WebExceptionStatus.ProtocolError:
                        var response = webException.Response as HttpWebResponse;
                        if (response != null)
                        {
                            // For example, a 404 reply gives ErrorInvalidResource carrying
                            // resourceName.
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

            // A SharePoint fault names its cause in the errorcode of its detail.
            var soapException = e as SoapException;
            if (soapException != null && soapException.Detail != null)
            {
                // A missing errorcode child gives null. That becomes "" in the parser and returns
                // null, so the fault ends as ErrorUnKnown.
                var spException = ParseSPErrorCodeToSharpBoxException(GetDetail(soapException, "errorcode"), GetDetail(soapException, "errorstring"), commandName, resourceName);
                if (spException != null)
                {
                    return spException;
                }
            }

            return new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, e, commandName);
        }

        /// <summary>
        /// The exception for an error code of the SharePoint web services, or null for success and
        /// for the codes it does not know.
        /// </summary>
        public static SharpBoxException ParseSPErrorCodeToSharpBoxException(string spErrorCode, string spMessage, string commandName, string resourceName)
        {
            // Lower-casing lets a code sent as "0x8107090D" match the lower-case cases below.
            switch ((spErrorCode ?? "").ToLowerInvariant())
            {
                case "0x82000006": // the list does not exist
                case "0x81020016": // the item does not exist
                    // The server's message becomes the detail appended to the localized text, and
                    // resourceName fills its placeholder.
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, spMessage, null, resourceName);
                case "0x8107090d": // a folder of that name exists
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorItemExist, spMessage, null, resourceName);
                case "0x81020073": // the name is not valid
                case "0x800700ce": // the name is too long
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResourceName, spMessage, null, resourceName);
                case "0x80070005": // access denied
                case "0x80070021": // the file is checked out
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorOperationDeny, spMessage, null, resourceName);
                case "0x80004005": // the action cannot be completed
                    return new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, spMessage, null, resourceName);
                default:
                    return null;
            }
        }

        private static string GetDetail(SoapException e, string name)
        {
            // Only direct children of the detail are searched, matched by local name so a
            // namespace prefix does not matter. The first match wins.
            foreach (XmlNode node in e.Detail.ChildNodes)
            {
                if (node.LocalName == name)
                {
                    return node.InnerText;
                }
            }
            return null;
        }

        private static SharpBoxException GetSharpBoxException(int httpStatusCode, Exception e, string resourceName)
        {
            // 401 and 403 both read as bad credentials. Every other code, 500 included, becomes
            // the general ErrorHttpRequest.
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
