using System;
using System.IO;
using System.Net;
using System.Text;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2
{
    /// <summary>
    /// Sends oAuth2Requests. It never throws: a transport failure or an HTTP error status comes
    /// back in the response's InnerException (a WebException for HTTP errors, with the server's
    /// body in Content).
    /// </summary>
    public static class oAuth2Client
    {
        public static oAuth2Response Execute(oAuth2Request request)
        {
            var response = new oAuth2Response();
            try
            {
                var webRequest = WebRequest.Create(request.GetRequestUrl());
                webRequest.Method = request.Method.ToString();
                webRequest.Timeout = Global.Configuration.TimeOut;
                if (request.AccessToken != null)
                {
                    webRequest.Headers[HttpRequestHeader.Authorization] = "Bearer " + request.AccessToken;
                }

                string contentType;
                var body = request.GetRequestBody(out contentType);
                LogManager.Log(webRequest);
                if (body != null)
                {
                    webRequest.ContentType = contentType;
                    // Mono sends no length of its own for a body of a verb it doesn't know (MOVE, COPY).
                    webRequest.ContentLength = body.Length;
                    using (var requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(body, 0, body.Length);
                    }
                }

                using (var webResponse = webRequest.GetResponse())
                {
                    ReadResponse(webResponse, response);
                }
            }
            catch (WebException e)
            {
                response.InnerException = e;
                if (e.Response != null)
                {
                    ReadResponse(e.Response, response);
                }
            }
            catch (Exception e)
            {
                response.InnerException = e;
            }
            return response;
        }

        private static void ReadResponse(WebResponse webResponse, oAuth2Response response)
        {
            using (var content = new MemoryStream())
            {
                using (var responseStream = webResponse.GetResponseStream())
                {
                    responseStream.CopyTo(content);
                }
                response.RawBytes = content.ToArray();
            }
            response.Content = Encoding.UTF8.GetString(response.RawBytes);
            LogManager.Log(webResponse, response.Content);
        }
    }
}
