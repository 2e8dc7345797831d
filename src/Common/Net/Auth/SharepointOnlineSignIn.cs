using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox.Common.Net.Auth
{
    /// <summary>
    /// The claims sign-in of SharePoint Online: the Microsoft Online security token service issues
    /// a token for the user name and password, and the site's sign-in page turns the token into
    /// the FedAuth and rtFa cookies that every later request carries.
    /// </summary>
    internal static class SharepointOnlineSignIn
    {
        private const string SecurityTokenService = "https://login.microsoftonline.com/extSTS.srf";

        private const string TokenRequest =
            "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\" xmlns:u=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">" +
            "<s:Header>" +
            "<a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue</a:Action>" +
            "<a:ReplyTo><a:Address>http://www.w3.org/2005/08/addressing/anonymous</a:Address></a:ReplyTo>" +
            "<a:To s:mustUnderstand=\"1\">{0}</a:To>" +
            "<o:Security s:mustUnderstand=\"1\" xmlns:o=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">" +
            "<o:UsernameToken><o:Username>{1}</o:Username><o:Password>{2}</o:Password></o:UsernameToken>" +
            "</o:Security>" +
            "</s:Header>" +
            "<s:Body>" +
            "<t:RequestSecurityToken xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">" +
            "<wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\"><a:EndpointReference><a:Address>{3}</a:Address></a:EndpointReference></wsp:AppliesTo>" +
            "<t:KeyType>http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey</t:KeyType>" +
            "<t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>" +
            "<t:TokenType>urn:oasis:names:tc:SAML:1.0:assertion</t:TokenType>" +
            "</t:RequestSecurityToken>" +
            "</s:Body>" +
            "</s:Envelope>";

        /// <summary>
        /// Signs in to the site and returns the cookies of the session. A refused user name or
        /// password throws ErrorInvalidCredential.
        /// </summary>
        public static CookieContainer SignIn(Uri site, string userName, string password)
        {
            string siteAddress = site.GetLeftPart(UriPartial.Authority);

            // 1. the security token for the site
            string envelope = string.Format(TokenRequest, SecurityTokenService, SecurityElement.Escape(userName), SecurityElement.Escape(password), SecurityElement.Escape(siteAddress + "/"));
            var tokenRequest = CreateRequest(SecurityTokenService, "application/soap+xml; charset=utf-8", null);
            string token;
            using (var response = Send(tokenRequest, envelope))
            {
                var answer = new XmlDocument();
                answer.LoadXml(ReadText(response));
                XmlNode tokenNode = answer.GetElementsByTagName("BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")[0];
                if (tokenNode == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential, "The sign-in service issued no token", null, userName);
                }
                token = tokenNode.InnerText;
            }

            // 2. the site's sign-in page turns the token into the session cookies
            var cookies = new CookieContainer();
            var signInRequest = CreateRequest(siteAddress + "/_forms/default.aspx?wa=wsignin1.0", "application/x-www-form-urlencoded", cookies);
            signInRequest.AllowAutoRedirect = false;
            using (var response = Send(signInRequest, token))
            {
                ReadText(response);
                if (response.Cookies["FedAuth"] == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential, "The site did not accept the sign-in token", null, userName);
                }
            }
            return cookies;
        }

        private static HttpWebRequest CreateRequest(string url, string contentType, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.CookieContainer = cookies;
            request.Timeout = Global.Configuration.TimeOut;
            return request;
        }

        /// <summary>
        /// Sends the body and returns the response, also when its status is an error: the caller
        /// reads a refusal from the content.
        /// </summary>
        private static HttpWebResponse Send(HttpWebRequest request, string body)
        {
            LogManager.Log(request);
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (var requestStream = request.GetRequestStream())
            {
                requestStream.Write(data, 0, data.Length);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    throw;
                }
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>
        /// The content of the response; the log gets only its status, because the content holds
        /// the token.
        /// </summary>
        private static string ReadText(HttpWebResponse response)
        {
            LogManager.Log(response);
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
