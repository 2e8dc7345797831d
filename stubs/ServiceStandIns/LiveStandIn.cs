// Stand-in for Microsoft Live (the OAuth 2 sign-in at login.live.com and the Live Connect REST API v5.0 of OneDrive at
// apis.live.net), used by the tests and the example. Sign-in approves every login at once; each account keeps a real
// in-memory drive.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ServiceStandIns
{
    /// <summary>
    /// Plays login.live.com (oauth20_authorize.srf, oauth20_token.srf, oauth20_logout.srf, the desktop page
    /// oauth20_desktop.srf) and the OneDrive part of apis.live.net/v5.0.
    /// </summary>
    public sealed class LiveStandIn : StandInService
    {
        private const string LoginHost = "login.live.com";
        private const string ApiUrl = "https://apis.live.net/v5.0/";

        private readonly OAuthRegistry<Account> oauth = new OAuthRegistry<Account>("live");
        private int accountCount;
        private int itemCount;

        public override string[] Hosts => new[] { LoginHost, "apis.live.net" };

        /// <summary>Registers an OAuth client; sign-in and token calls from other clients are refused.</summary>
        public void AddClient(string clientId, string clientSecret)
        {
            lock (Sync)
            {
                oauth.AddClient(clientId, clientSecret);
            }
        }

        /// <summary>Like a finished sign-in: a new account with an empty drive, and tokens for it.</summary>
        public void IssueTokens(string clientId, out string accessToken, out string refreshToken)
        {
            lock (Sync)
            {
                oauth.IssueTokens(clientId, NewAccount, out accessToken, out refreshToken);
            }
        }

        public override void Handle(StandInRequest request)
        {
            if (string.Equals(request.Host, LoginHost, StringComparison.OrdinalIgnoreCase))
            {
                HandleLogin(request);
                return;
            }

            if (request.Segments.Length < 2 || request.Segments[0] != "v5.0")
            {
                return;
            }

            Account account = oauth.FindAccount(request.BearerToken);
            if (account == null)
            {
                Error(request, 401, "request_token_invalid", "The access token isn't valid.");
                return;
            }

            HandleApi(request, account, request.Segments.Skip(1).ToArray());
        }

        // ---- Sign-in ----

        private void HandleLogin(StandInRequest request)
        {
            switch (request.Path)
            {
                case "oauth20_authorize.srf":
                    Authorize(request);
                    break;
                case "oauth20_token.srf":
                    // The token call comes as a form POST or, for a refresh, as a GET with the query.
                    Token(request, request.Method == "POST" ? request.Form : request.Query);
                    break;
                case "oauth20_logout.srf":
                    string redirectUri = request.Query["redirect_uri"];
                    if (oauth.HasClient(request.Query["client_id"]) && !string.IsNullOrEmpty(redirectUri))
                    {
                        request.Redirect(redirectUri);
                    }
                    else
                    {
                        request.ReplyText(400, "invalid_request");
                    }

                    break;
                case "oauth20_desktop.srf":
                    // The blank page desktop clients are sent to; they read the address, not the page.
                    request.Reply(200, "text/html; charset=UTF-8", new byte[0]);
                    break;
            }
        }

        private void Authorize(StandInRequest request)
        {
            string clientId = request.Query["client_id"];
            string redirectUri = request.Query["redirect_uri"];
            string state = request.Query["state"];
            if (!oauth.HasClient(clientId) || request.Query["response_type"] != "code"
                || string.IsNullOrEmpty(redirectUri))
            {
                request.ReplyText(400, "invalid_request");
                return;
            }

            // Every login is approved at once, each into a new account; Live puts the code before the state.
            string code = oauth.IssueCode(NewAccount(), clientId, redirectUri);
            string location = redirectUri + (redirectUri.Contains("?") ? "&" : "?") + "code=" + Uri.EscapeDataString(code);
            if (state != null)
            {
                location += "&state=" + Uri.EscapeDataString(state);
            }

            request.Redirect(location);
        }

        private void Token(StandInRequest request, NameValueCollection form)
        {
            string clientId = form["client_id"];
            if (!oauth.CheckClient(clientId, form["client_secret"]))
            {
                TokenError(request, "invalid_client");
                return;
            }

            OAuthRegistry<Account>.Grant grant;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    grant = oauth.TakeCode(form["code"]);
                    if (grant == null || grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"])
                    {
                        TokenError(request, "invalid_grant");
                        return;
                    }

                    break;
                case "refresh_token":
                    grant = oauth.FindRefreshToken(form["refresh_token"]);
                    if (grant == null || grant.ClientId != clientId)
                    {
                        TokenError(request, "invalid_grant");
                        return;
                    }

                    break;
                default:
                    TokenError(request, "unsupported_grant_type");
                    return;
            }

            // Whatever expires_in says, an access token here never lapses, because the registry
            // keeps it until it is revoked. The scope is always this fixed list, whatever the
            // sign-in asked for. Live's tokens stop working after the given seconds and carry only
            // the scopes that were granted.
            request.ReplyJson(200, new JObject
            {
                ["token_type"] = "bearer",
                ["expires_in"] = 3600,
                ["scope"] = "wl.offline_access wl.skydrive wl.skydrive_update",
                ["access_token"] = oauth.IssueAccessToken(grant.Account, clientId),
                ["refresh_token"] = oauth.IssueRefreshToken(grant.Account, clientId),
            });
        }

        private static void TokenError(StandInRequest request, string error)
        {
            request.ReplyJson(400, new JObject { ["error"] = error, ["error_description"] = error });
        }

        // ---- Live Connect REST v5.0 ----

        private void HandleApi(StandInRequest request, Account account, string[] s)
        {
            string method = request.Method;
            if (s.Length == 1 && s[0] == "me" && method == "GET")
            {
                request.ReplyJson(200, new JObject
                {
                    ["id"] = account.Uid,
                    ["name"] = account.Name,
                    ["first_name"] = "Stand-in",
                    ["last_name"] = "User " + account.Number,
                    ["locale"] = "en_US",
                });
                return;
            }

            // me/skydrive is the root folder; any other path starts with an item id.
            int rest = s.Length >= 2 && s[0] == "me" && s[1] == "skydrive" ? 2 : 1;
            // Only me and the drive's items are handled here. For v5.0/me/contacts, which Live
            // answers, s is [me, contacts], so rest is 1; no item has the id "me", so the reply is
            // the 404 below. Likewise me/skydrive/quota gets rest 2 and action "quota", and falls
            // to the 400 at the end.
            StoredItem item = Find(account, string.Join("/", s.Take(rest)));
            if (item == null)
            {
                Error(request, 404, "resource_not_found", "The resource could not be found.");
                return;
            }

            string action = string.Join("/", s.Skip(rest));
            // Only the multipart POST upload is handled here. A PUT of the bytes to
            // me/skydrive/files/name, which Live also takes, gets rest 2, action "files/name" and
            // method PUT, so it matches no branch and ends in the 400 at the end.
            if (action == "files" && item.IsFolder && method == "GET")
            {
                request.ReplyJson(200, new JObject { ["data"] = new JArray(item.Children.Select(c => ToJson(account, c))) });
            }
            else if (action == "files" && item.IsFolder && method == "POST")
            {
                Upload(request, account, item);
            }
            else if (action == "content" && !item.IsFolder && method == "GET")
            {
                request.Reply(200, "application/octet-stream", item.Content);
            }
            else if (action == "" && method == "GET")
            {
                request.ReplyJson(200, ToJson(account, item));
            }
            else if (action == "" && method == "POST" && item.IsFolder)
            {
                CreateFolder(request, account, item);
            }
            else if (action == "" && method == "PUT")
            {
                Update(request, account, item);
            }
            else if (action == "" && method == "DELETE" && item != account.Root)
            {
                foreach (StoredItem gone in item.Subtree())
                {
                    account.Items.Remove(gone.Id);
                }

                item.Detach();
                request.ReplyEmpty(204);
            }
            else if (action == "" && (method == "MOVE" || method == "COPY") && item != account.Root)
            {
                MoveOrCopy(request, account, item, method == "COPY");
            }
            else
            {
                Error(request, 400, "request_method_invalid", "The request isn't supported for this resource.");
            }
        }

        private void CreateFolder(StandInRequest request, Account account, StoredItem parent)
        {
            string name = (string)request.Json?["name"];
            if (string.IsNullOrEmpty(name))
            {
                Error(request, 400, "request_body_invalid", "The folder needs a name.");
            }
            else if (!NameClash(request, parent, name, null))
            {
                request.ReplyJson(201, ToJson(account, AddItem(account, parent, name, true)));
            }
        }

        /// <summary>A multipart/form-data upload; a file of the same name is overwritten unless overwrite=false.</summary>
        private void Upload(StandInRequest request, Account account, StoredItem folder)
        {
            MultipartPart part = request.MultipartParts().FirstOrDefault(p => FileName(p) != null);
            if (part == null)
            {
                Error(request, 400, "request_body_invalid", "Expected a multipart/form-data body with a file.");
                return;
            }

            string name = FileName(part);
            StoredItem file = folder.FindChild(name, StringComparison.OrdinalIgnoreCase);
            if (file != null && (file.IsFolder || request.Query["overwrite"] == "false"))
            {
                NameClash(request, folder, name, null);
                return;
            }

            file = file ?? AddItem(account, folder, name, false);
            file.Content = part.Content;
            file.Modified = DateTime.UtcNow;
            request.ReplyJson(201, new JObject
            {
                ["id"] = file.Id,
                ["name"] = file.Name,
                ["source"] = ApiUrl + file.Id + "/content",
            });
        }

        private void Update(StandInRequest request, Account account, StoredItem item)
        {
            JObject json = request.Json;
            string name = (string)json?["name"];
            if (json == null || (json["name"] != null && string.IsNullOrEmpty(name)))
            {
                Error(request, 400, "request_body_invalid", "The request body isn't valid.");
                return;
            }

            if (name != null && item.Parent != null && NameClash(request, item.Parent, name, item))
            {
                return;
            }

            item.Name = name ?? item.Name;
            if (json["description"] != null)
            {
                item.Description = (string)json["description"];
            }

            item.Modified = DateTime.UtcNow;
            request.ReplyJson(200, ToJson(account, item));
        }

        /// <summary>MOVE keeps the item and its id; COPY (files only, as Live) makes a new file.</summary>
        private void MoveOrCopy(StandInRequest request, Account account, StoredItem item, bool copy)
        {
            StoredItem target = Find(account, (string)request.Json?["destination"]);
            if (target == null || !target.IsFolder || item.Contains(target) || (copy && item.IsFolder))
            {
                Error(request, 400, "request_parameter_invalid", "The destination isn't valid for this item.");
                return;
            }

            if (NameClash(request, target, item.Name, item))
            {
                return;
            }

            if (copy)
            {
                StoredItem added = item.CopyTo(target, item.Name, () => NewItemId(account, false));
                account.Items[added.Id] = added;
                request.ReplyJson(201, ToJson(account, added));
            }
            else
            {
                target.Add(item);
                request.ReplyJson(200, ToJson(account, item));
            }
        }

        /// <summary>Names are unique in a folder, whatever their case; answers 400 on a clash.</summary>
        private static bool NameClash(StandInRequest request, StoredItem folder, string name, StoredItem self)
        {
            StoredItem other = folder.FindChild(name, StringComparison.OrdinalIgnoreCase);
            if (other == null || other == self)
            {
                return false;
            }

            Error(request, 400, "resource_already_exists", "The resource '" + name + "' already exists.");
            return true;
        }

        // ---- State ----

        private Account NewAccount()
        {
            int number = ++accountCount;
            string uid = number.ToString("x16", CultureInfo.InvariantCulture);
            return new Account
            {
                Number = number,
                Uid = uid,
                Name = "Stand-in User " + number,
                Root = new StoredItem("folder." + uid, "SkyDrive", true),
            };
        }

        private string NewItemId(Account account, bool isFolder)
        {
            return (isFolder ? "folder." : "file.") + account.Uid + "." + (++itemCount).ToString(CultureInfo.InvariantCulture);
        }

        private StoredItem AddItem(Account account, StoredItem parent, string name, bool isFolder)
        {
            var item = new StoredItem(NewItemId(account, isFolder), name, isFolder);
            parent.Add(item);
            account.Items[item.Id] = item;
            return item;
        }

        /// <summary>The item with this id in the account; "me/skydrive" is the root folder.</summary>
        private static StoredItem Find(Account account, string id)
        {
            if (id == "me/skydrive" || id == account.Root.Id)
            {
                return account.Root;
            }

            return id != null && account.Items.TryGetValue(id, out StoredItem item) ? item : null;
        }

        private static string FileName(MultipartPart part)
        {
            string disposition = part.Headers["Content-Disposition"] ?? "";
            int at = disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
            return at < 0 ? null : disposition.Substring(at + 9).Split(';')[0].Trim().Trim('"');
        }

        private static JObject ToJson(Account account, StoredItem item)
        {
            var json = new JObject
            {
                ["id"] = item.Id,
                ["from"] = new JObject { ["name"] = account.Name, ["id"] = account.Uid },
                ["name"] = item.Name,
                ["description"] = item.Description,
                ["parent_id"] = item.Parent?.Id,
                ["size"] = item.Size,
                ["upload_location"] = ApiUrl + item.Id + (item.IsFolder ? "/files/" : "/content/"),
                ["type"] = item.IsFolder ? "folder" : "file",
                ["created_time"] = LiveTime(item.Created),
                ["updated_time"] = LiveTime(item.Modified),
            };
            if (!item.IsFolder)
            {
                json["source"] = ApiUrl + item.Id + "/content";
            }

            return json;
        }

        private static string LiveTime(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture);
        }

        private static void Error(StandInRequest request, int status, string code, string message)
        {
            request.ReplyJson(status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        private sealed class Account
        {
            public int Number;
            public string Uid;
            public string Name;
            public StoredItem Root;

            /// <summary>Every item below the root, by id.</summary>
            public readonly Dictionary<string, StoredItem> Items = new Dictionary<string, StoredItem>();
        }
    }
}
