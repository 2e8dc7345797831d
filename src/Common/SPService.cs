using System;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using AppLimit.CloudComputing.SharpBox.Common.Net.Auth;
using AppLimit.CloudComputing.SharpBox.SharepointCopyService;
using AppLimit.CloudComputing.SharpBox.SharepointListService;
using AppLimit.CloudComputing.SharpBox.SharepointTaxonomyService;
using AppLimit.CloudComputing.SharpBox.SharepointUserGroupService;

namespace AppLimit.CloudComputing.SharpBox.Common
{
    /// <summary>
    /// One signed-in connection to a SharePoint Online site: it signs in with the user name and
    /// password of the token when it is made, keeps the session cookies, and hands out the site's
    /// web-service clients and downloads, all carrying those cookies.
    /// </summary>
    internal class SPService
    {
        private readonly ICredentials _credentials;
        private readonly CookieContainer _cookies;

        /// <summary>
        /// Signs in to the site the configuration names; it throws when the sign-in is refused.
        /// </summary>
        public SPService(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            Site = configuration.ServiceLocator;
            _credentials = token as ICredentials;
            NetworkCredential credential = _credentials.GetCredential(Site, "Basic");
            _cookies = SharepointOnlineSignIn.SignIn(Site, credential.UserName, credential.Password);
        }

        /// <summary>
        /// The address of the site
        /// </summary>
        public Uri Site { get; private set; }

        public Lists GetListService()
        {
            return PointAtSite(new Lists(), "Lists.asmx");
        }

        public Copy GetCopyService()
        {
            return PointAtSite(new Copy(), "Copy.asmx");
        }

        public UserGroup GetUserGroupService()
        {
            return PointAtSite(new UserGroup(), "usergroup.asmx");
        }

        public Taxonomywebservice GetTaxonomyWebService()
        {
            return PointAtSite(new Taxonomywebservice(), "TaxonomyClientService.asmx");
        }

        /// <summary>
        /// The content of the file at the (encoded) address, read into memory
        /// </summary>
        public Stream CreateDownloadStream(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            request.Credentials = _credentials;
            request.Timeout = Global.Configuration.TimeOut;
            using (var response = request.GetResponse())
            using (var content = response.GetResponseStream())
            {
                var data = new MemoryStream();
                content.CopyTo(data);
                data.Position = 0;
                return data;
            }
        }

        /// <summary>
        /// Moves a client from the address in the settings to the same service of this site
        /// </summary>
        private T PointAtSite<T>(T service, string page) where T : SoapHttpClientProtocol
        {
            service.Url = Site.ToString().TrimEnd('/') + "/_vti_bin/" + page;
            service.CookieContainer = _cookies;
            service.Credentials = _credentials;
            service.Timeout = Global.Configuration.TimeOut;
            return service;
        }
    }
}
