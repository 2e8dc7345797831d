// Stand-in for the outside library DropNet (a client of the Dropbox API v1), with only the members the Dropbox service
// calls. Each call is one HTTP request to the real Dropbox address, made with WebRequest.Create.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using DropNet.Models;
using Newtonsoft.Json.Linq;

namespace DropNet
{
    /// <summary>
    /// A Dropbox client for one application (key and secret) and, once known, one user (UserLogin). A user token
    /// without a secret is an OAuth 2 token and is sent as "Bearer"; otherwise requests are signed with OAuth 1
    /// (PLAINTEXT).
    /// </summary>
    public class DropNetClient
    {
        private const string ApiUrl = "https://api.dropbox.com/1/";
        private const string ContentUrl = "https://api-content.dropbox.com/1/";
        private const string AuthorizeUrl = "https://www.dropbox.com/1/oauth/authorize";
        private const string Root = "dropbox";

        private readonly string apiKey;
        private readonly string appSecret;

        /// <summary>How the client signs in; only OAuth 1 is played.</summary>
        public enum AuthenticationMethod
        {
            OAuth
        }

        public DropNetClient(string apiKey, string appSecret, string userToken, string userSecret)
        {
            this.apiKey = apiKey;
            this.appSecret = appSecret;
            UserLogin = new UserLogin { Token = userToken, Secret = userSecret };
        }

        public DropNetClient(string apiKey, string appSecret, AuthenticationMethod authenticationMethod)
            : this(apiKey, appSecret, null, null)
        {
        }

        /// <summary>The user's token pair; null when there is none yet.</summary>
        public UserLogin UserLogin { get; set; }

        /// <summary>Gets a request token (kept as UserLogin) and returns the address where the user approves it.</summary>
        public string GetTokenAndBuildUrl(string callback = null)
        {
            UserLogin = null;
            UserLogin = ReadTokenPair(Send("GET", ApiUrl + "oauth/request_token", null, null));
            string url = AuthorizeUrl + "?oauth_token=" + Uri.EscapeDataString(UserLogin.Token);
            return callback == null ? url : url + "&oauth_callback=" + Uri.EscapeDataString(callback);
        }

        /// <summary>Trades the approved request token in UserLogin for the access token, which then replaces it.</summary>
        public UserLogin GetAccessToken()
        {
            UserLogin = ReadTokenPair(Send("GET", ApiUrl + "oauth/access_token", null, null));
            return UserLogin;
        }

        public MetaData GetMetaData(string path)
        {
            return ReadMetaData(Send("GET", ApiUrl + "metadata/" + Root + EscapePath(path) + "?list=true", null, null));
        }

        public MetaData CreateFolder(string path)
        {
            return FileOperation("create_folder", new NameValueCollection { { "path", path } });
        }

        public MetaData Move(string fromPath, string toPath)
        {
            return FileOperation("move", new NameValueCollection { { "from_path", fromPath }, { "to_path", toPath } });
        }

        public MetaData Delete(string path)
        {
            return FileOperation("delete", new NameValueCollection { { "path", path } });
        }

        public byte[] GetFile(string path)
        {
            return Send("GET", ContentUrl + "files/" + Root + EscapePath(path), null, null);
        }

        /// <summary>Writes the stream as the file filename in the folder path.</summary>
        public MetaData UploadFile(string path, string filename, Stream fileStream, bool overwrite = true, string parentRevision = null)
        {
            var content = new MemoryStream();
            fileStream.CopyTo(content);
            string url = ContentUrl + "files_put/" + Root + EscapePath(path.TrimEnd('/') + "/" + filename)
                         + "?overwrite=" + (overwrite ? "true" : "false");
            if (parentRevision != null)
            {
                url += "&parent_rev=" + Uri.EscapeDataString(parentRevision);
            }

            return ReadMetaData(Send("PUT", url, "application/octet-stream", content.ToArray()));
        }

        public ShareResponse GetShare(string path, bool shortUrl = true)
        {
            string url = ApiUrl + "shares/" + Root + EscapePath(path) + "?short_url=" + (shortUrl ? "true" : "false");
            var json = JObject.Parse(Encoding.UTF8.GetString(Send("POST", url, null, new byte[0])));
            return new ShareResponse { Url = (string)json["url"] };
        }

        private MetaData FileOperation(string operation, NameValueCollection parameters)
        {
            parameters.Add("root", Root);
            string form = string.Join("&", parameters.AllKeys.Select(k => k + "=" + HttpUtility.UrlEncode(parameters[k])));
            return ReadMetaData(Send("POST", ApiUrl + "fileops/" + operation, "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes(form)));
        }

        /// <summary>Sends one request and returns the body; an HTTP error status throws the WebException.</summary>
        private byte[] Send(string method, string url, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = Authorization();
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                var result = new MemoryStream();
                stream.CopyTo(result);
                return result.ToArray();
            }
        }

        private string Authorization()
        {
            string token = UserLogin?.Token;
            string secret = UserLogin?.Secret;
            if (!string.IsNullOrEmpty(token) && string.IsNullOrEmpty(secret))
            {
                return "Bearer " + token;
            }

            string header = "OAuth oauth_version=\"1.0\", oauth_signature_method=\"PLAINTEXT\", oauth_consumer_key=\""
                            + Uri.EscapeDataString(apiKey ?? "") + "\"";
            if (!string.IsNullOrEmpty(token))
            {
                header += ", oauth_token=\"" + Uri.EscapeDataString(token) + "\"";
            }

            return header + ", oauth_signature=\"" + Uri.EscapeDataString(Uri.EscapeDataString(appSecret ?? "") + "&" + Uri.EscapeDataString(secret ?? "")) + "\"";
        }

        private static string EscapePath(string path)
        {
            return "/" + string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));
        }

        private static MetaData ReadMetaData(byte[] body)
        {
            return MetaData.FromJson(JObject.Parse(Encoding.UTF8.GetString(body)));
        }

        private static UserLogin ReadTokenPair(byte[] body)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            return new UserLogin { Token = form["oauth_token"], Secret = form["oauth_token_secret"] };
        }
    }
}
