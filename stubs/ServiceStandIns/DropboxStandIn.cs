// Stand-in for Dropbox (the OAuth 2 and OAuth 1 sign-in at www.dropbox.com and api.dropbox.com, and the API v1 file
// calls at api.dropbox.com and api-content.dropbox.com), used by the tests and the example. Sign-in approves every
// login at once; each account keeps a real in-memory tree, and share links point back at www.dropbox.com/s/.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServiceStandIns
{
    /// <summary>Plays www.dropbox.com (authorize pages, share links), api.dropbox.com and api-content.dropbox.com.</summary>
    public sealed class DropboxStandIn : StandInService
    {
        private const string WebHost = "www.dropbox.com";
        private const string ContentHost = "api-content.dropbox.com";
        private static readonly Regex OAuthParameter = new Regex("(\\w+)=\"([^\"]*)\"");

        private readonly OAuthRegistry<Account> oauth = new OAuthRegistry<Account>("dropbox");
        private readonly Dictionary<string, TokenPair> requestTokens = new Dictionary<string, TokenPair>();
        private readonly Dictionary<string, TokenPair> accessTokens = new Dictionary<string, TokenPair>();
        private readonly Dictionary<string, KeyValuePair<Account, StoredItem>> shares =
            new Dictionary<string, KeyValuePair<Account, StoredItem>>();
        private int accountCount;
        private int itemCount;

        public override string[] Hosts => new[] { WebHost, "api.dropbox.com", ContentHost };

        /// <summary>Registers an app; sign-in and token calls from other apps are refused.</summary>
        public void AddClient(string clientId, string clientSecret)
        {
            lock (Sync)
            {
                oauth.AddClient(clientId, clientSecret);
            }
        }

        public override void Handle(StandInRequest request)
        {
            string path = request.Path;
            if (string.Equals(request.Host, WebHost, StringComparison.OrdinalIgnoreCase))
            {
                if (path == "1/oauth2/authorize")
                {
                    oauth.Authorize(request, NewAccount);
                }
                else if (path == "1/oauth/authorize")
                {
                    AuthorizeRequestToken(request);
                }
                else if (request.Segments.Length == 3 && request.Segments[0] == "s")
                {
                    SharedItem(request, request.Segments[1]);
                }

                return;
            }

            if (path == "1/oauth2/token" && request.Method == "POST")
            {
                Token(request);
                return;
            }

            if (path == "1/oauth/request_token" || path == "1/oauth/access_token")
            {
                OAuth1Token(request, path == "1/oauth/request_token");
                return;
            }

            Account account = Authenticate(request);
            if (account == null)
            {
                Error(request, 401, "Invalid or missing access token");
                return;
            }

            string[] s = request.Segments;
            if (s.Length < 2 || s[0] != "1")
            {
                // Calls under another version, or under no known path, get no reply written here;
                // Dropbox itself answers them with a 404 error.
                return;
            }

            bool content = string.Equals(request.Host, ContentHost, StringComparison.OrdinalIgnoreCase);
            string itemPath = s.Length > 2 && s[2] == "dropbox" ? "/" + string.Join("/", s.Skip(3)) : null;
            if (content && s[1] == "files" && itemPath != null && request.Method == "GET")
            {
                Download(request, account, itemPath);
            }
            else if (content && s[1] == "files_put" && itemPath != null && request.Method == "PUT")
            {
                Upload(request, account, itemPath);
            }
            else if (!content && s[1] == "metadata" && itemPath != null && request.Method == "GET")
            {
                Metadata(request, account, itemPath);
            }
            else if (!content && s[1] == "shares" && itemPath != null && request.Method == "POST")
            {
                Share(request, account, itemPath);
            }
            else if (!content && s[1] == "fileops" && s.Length == 3 && request.Method == "POST")
            {
                FileOperation(request, account, s[2], request.Form);
            }
        }

        // ---- Sign-in ----

        private void Token(StandInRequest request)
        {
            NameValueCollection form = request.Form;
            string clientId = form["client_id"];
            if (!oauth.CheckClient(clientId, form["client_secret"]))
            {
                TokenError(request, "invalid_client", "Invalid client_id or client_secret");
                return;
            }

            if (form["grant_type"] != "authorization_code")
            {
                TokenError(request, "unsupported_grant_type", "Unsupported grant_type");
                return;
            }

            OAuthRegistry<Account>.Grant grant = oauth.TakeCode(form["code"]);
            if (grant == null || grant.ClientId != clientId || grant.RedirectUri != form["redirect_uri"])
            {
                TokenError(request, "invalid_grant", "Code doesn't exist, has expired or redirect_uri mismatch");
                return;
            }

            request.ReplyJson(200, new JObject
            {
                ["access_token"] = oauth.IssueAccessToken(grant.Account, clientId),
                ["token_type"] = "bearer",
                ["uid"] = grant.Account.Uid,
            });
        }

        /// <summary>OAuth 1: a request token for the app, or the access token for an approved request token.</summary>
        private void OAuth1Token(StandInRequest request, bool requestToken)
        {
            NameValueCollection p = OAuthParameters(request);
            string clientId = p["oauth_consumer_key"];
            string[] secrets = Signature(p);
            if (!oauth.CheckClient(clientId, secrets[0]))
            {
                Error(request, 401, "Unauthorized consumer");
                return;
            }

            TokenPair pair;
            Account account = null;
            if (!requestToken)
            {
                string token = p["oauth_token"] ?? "";
                if (!requestTokens.TryGetValue(token, out pair) || pair.ClientId != clientId || pair.Secret != secrets[1]
                    || pair.Account == null)
                {
                    Error(request, 401, "Unauthorized request token");
                    return;
                }

                requestTokens.Remove(token);
                account = pair.Account;
            }

            string key = "dropbox-" + (requestToken ? "rt1-" : "at1-") + Guid.NewGuid().ToString("N");
            pair = new TokenPair { Secret = Guid.NewGuid().ToString("N"), ClientId = clientId, Account = account };
            (requestToken ? requestTokens : accessTokens)[key] = pair;
            string reply = "oauth_token_secret=" + pair.Secret + "&oauth_token=" + key;
            request.ReplyText(200, account == null ? reply : reply + "&uid=" + account.Uid);
        }

        private void AuthorizeRequestToken(StandInRequest request)
        {
            if (!requestTokens.TryGetValue(request.Query["oauth_token"] ?? "", out TokenPair pair))
            {
                request.ReplyText(400, "Invalid oauth_token");
                return;
            }

            // Each approval makes a new, empty account, so approving twice gives two uids; on
            // Dropbox the user signs in to an existing account and keeps the same uid.
            pair.Account = NewAccount();
            string callback = request.Query["oauth_callback"];
            if (Uri.TryCreate(callback, UriKind.Absolute, out Uri target) && target.Scheme.StartsWith("http"))
            {
                request.Redirect(callback + (callback.Contains("?") ? "&" : "?") + "uid=" + pair.Account.Uid
                                 + "&oauth_token=" + Uri.EscapeDataString(request.Query["oauth_token"]));
            }
            else
            {
                request.ReplyText(200, "Approved. Return to the application.");
            }
        }

        private Account Authenticate(StandInRequest request)
        {
            Account account = oauth.FindAccount(request.BearerToken);
            if (account != null)
            {
                return account;
            }

            NameValueCollection p = OAuthParameters(request);
            string[] secrets = Signature(p);
            return accessTokens.TryGetValue(p["oauth_token"] ?? "", out TokenPair pair)
                   && pair.ClientId == p["oauth_consumer_key"] && oauth.CheckClient(pair.ClientId, secrets[0])
                   && pair.Secret == secrets[1]
                ? pair.Account
                : null;
        }

        /// <summary>The parameters of "Authorization: OAuth k="v", ...".</summary>
        private static NameValueCollection OAuthParameters(StandInRequest request)
        {
            var result = new NameValueCollection();
            string header = request.Header("Authorization") ?? "";
            if (header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            {
                foreach (Match m in OAuthParameter.Matches(header))
                {
                    result[m.Groups[1].Value] = Uri.UnescapeDataString(m.Groups[2].Value);
                }
            }

            return result;
        }

        /// <summary>The consumer secret and token secret of a PLAINTEXT signature.</summary>
        private static string[] Signature(NameValueCollection p)
        {
            string[] parts = (p["oauth_signature"] ?? "").Split(new[] { '&' }, 2);
            return new[] { Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "" };
        }

        private static void TokenError(StandInRequest request, string error, string description)
        {
            request.ReplyJson(400, new JObject { ["error"] = error, ["error_description"] = description });
        }

        // ---- Files ----

        private void Metadata(StandInRequest request, Account account, string path)
        {
            StoredItem item = Find(request, account, path);
            if (item != null)
            {
                request.ReplyJson(200, ToJson(item, request.Query["list"] != "false"));
            }
        }

        private void Download(StandInRequest request, Account account, string path)
        {
            StoredItem item = Find(request, account, path);
            if (item != null && item.IsFolder)
            {
                Error(request, 404, "Path '" + path + "' is a folder");
            }
            else if (item != null)
            {
                request.Reply(200, "application/octet-stream", item.Content);
            }
        }

        private void Upload(StandInRequest request, Account account, string path)
        {
            // A missing parent folder gives 404 here, while Dropbox creates missing parent folders
            // on upload; the parent_rev query argument is ignored.
            StoredItem parent = FindParent(request, account, path, out string name);
            if (parent == null)
            {
                return;
            }

            StoredItem item = parent.FindChild(name, StringComparison.OrdinalIgnoreCase);
            // With overwrite=false an existing file is refused with 409 here, whereas Dropbox's v1
            // files_put keeps both by renaming the new file.
            if (item != null && (item.IsFolder || request.Query["overwrite"] == "false"))
            {
                Error(request, 409, "A file or folder already exists at path '" + path + "'");
                return;
            }

            item = item ?? AddItem(parent, name, false);
            item.Content = request.Body;
            item.Modified = DateTime.UtcNow;
            request.ReplyJson(200, ToJson(item, false));
        }

        private void FileOperation(StandInRequest request, Account account, string operation, NameValueCollection form)
        {
            if (form["root"] != "dropbox")
            {
                Error(request, 400, "Invalid root: " + form["root"]);
                return;
            }

            StoredItem item;
            switch (operation)
            {
                case "create_folder":
                    StoredItem parent = FindParent(request, account, form["path"] ?? "", out string name);
                    if (parent != null && Conflict(request, parent, name))
                    {
                        request.ReplyJson(200, ToJson(AddItem(parent, name, true), false));
                    }

                    break;

                case "move":
                    item = Find(request, account, form["from_path"] ?? "");
                    if (item == null)
                    {
                        break;
                    }

                    StoredItem target = FindParent(request, account, form["to_path"] ?? "", out name);
                    if (target == null || !Conflict(request, target, name))
                    {
                        break;
                    }

                    if (item == account.Root || item.Contains(target))
                    {
                        Error(request, 403, "Cannot move a folder into itself");
                        break;
                    }

                    target.Add(item);
                    item.Name = name;
                    item.Modified = DateTime.UtcNow;
                    request.ReplyJson(200, ToJson(item, false));
                    break;

                case "delete":
                    item = Find(request, account, form["path"] ?? "");
                    if (item == account.Root)
                    {
                        Error(request, 403, "The root folder cannot be deleted");
                    }
                    else if (item != null)
                    {
                        item.Detach();
                        JObject reply = ToJson(item, false);
                        reply["is_deleted"] = true;
                        request.ReplyJson(200, reply);
                    }

                    break;
            }
        }

        private void Share(StandInRequest request, Account account, string path)
        {
            StoredItem item = Find(request, account, path);
            if (item == null)
            {
                return;
            }

            string id = "share" + (shares.Count + 1).ToString(CultureInfo.InvariantCulture);
            shares[id] = new KeyValuePair<Account, StoredItem>(account, item);
            // The link id comes from a counter, and expires is one fixed value for every link; the
            // short_url argument is ignored, while Dropbox gives a short link by default.
            request.ReplyJson(200, new JObject
            {
                ["url"] = "https://" + WebHost + "/s/" + id + "/" + Uri.EscapeDataString(item.Name),
                ["expires"] = "Tue, 01 Jan 2030 00:00:00 +0000",
            });
        }

        private void SharedItem(StandInRequest request, string id)
        {
            // A share ends with its item.
            if (!shares.TryGetValue(id, out KeyValuePair<Account, StoredItem> share) || !share.Key.Root.Contains(share.Value))
            {
                request.ReplyText(404, "This link is gone");
            }
            else if (share.Value.IsFolder)
            {
                // A shared folder answers a plain-text list of child names here; Dropbox answers
                // its web page for the folder.
                request.ReplyText(200, string.Join("\n", share.Value.Children.Select(c => c.Name)));
            }
            else
            {
                request.Reply(200, "application/octet-stream", share.Value.Content);
            }
        }

        // ---- State ----

        private Account NewAccount()
        {
            int number = ++accountCount;
            return new Account
            {
                Uid = (1000 + number).ToString(CultureInfo.InvariantCulture),
                Root = new StoredItem("root-" + number, "", true),
            };
        }

        private StoredItem AddItem(StoredItem parent, string name, bool isFolder)
        {
            var item = new StoredItem("rev" + (++itemCount).ToString("x", CultureInfo.InvariantCulture), name, isFolder);
            parent.Add(item);
            return item;
        }

        /// <summary>The item at the path (names compared without case, as Dropbox does); answers 404 when none.</summary>
        private static StoredItem Find(StandInRequest request, Account account, string path)
        {
            StoredItem item = account.Root;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                item = item.IsFolder ? item.FindChild(name, StringComparison.OrdinalIgnoreCase) : null;
                if (item == null)
                {
                    Error(request, 404, "Path '" + path + "' not found");
                    return null;
                }
            }

            return item;
        }

        /// <summary>The folder that holds the path, and the path's last name; answers 404 when there is none.</summary>
        private static StoredItem FindParent(StandInRequest request, Account account, string path, out string name)
        {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            name = names.LastOrDefault();
            StoredItem parent = name == null ? null : Find(request, account, string.Join("/", names.Take(names.Length - 1)));
            if (name == null || (parent != null && !parent.IsFolder))
            {
                Error(request, 404, "Path '" + path + "' not found");
                return null;
            }

            return parent;
        }

        /// <summary>False, with a 403 answer, when the folder already has a child of that name.</summary>
        private static bool Conflict(StandInRequest request, StoredItem folder, string name)
        {
            if (folder.FindChild(name, StringComparison.OrdinalIgnoreCase) == null)
            {
                return true;
            }

            Error(request, 403, "A file or folder named '" + name + "' already exists");
            return false;
        }

        private static string PathOf(StoredItem item)
        {
            string path = "";
            for (StoredItem at = item; at.Parent != null; at = at.Parent)
            {
                path = "/" + at.Name + path;
            }

            return path.Length == 0 ? "/" : path;
        }

        private static JObject ToJson(StoredItem item, bool withContents)
        {
            // Fields that Dropbox sends, such as icon, thumb_exists, mime_type and a folder's
            // hash, are left out.
            var json = new JObject
            {
                ["size"] = item.IsFolder ? "0 bytes" : item.Content.Length + " bytes",
                ["bytes"] = item.IsFolder ? 0 : item.Content.Length,
                ["path"] = PathOf(item),
                ["is_dir"] = item.IsFolder,
                ["rev"] = item.Id,
                ["modified"] = item.Modified.ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", CultureInfo.InvariantCulture),
                ["root"] = "dropbox",
            };
            if (item.IsFolder && withContents)
            {
                json["contents"] = new JArray(item.Children.Select(c => ToJson(c, false)));
            }

            return json;
        }

        private static void Error(StandInRequest request, int status, string message)
        {
            request.ReplyJson(status, new JObject { ["error"] = message });
        }

        private sealed class Account
        {
            public string Uid;
            public StoredItem Root;
        }

        /// <summary>An OAuth 1 token's secret, its app and, once approved, its account.</summary>
        private sealed class TokenPair
        {
            public string Secret;
            public string ClientId;
            public Account Account;
        }
    }
}
