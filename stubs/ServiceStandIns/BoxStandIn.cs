// Stand-in for Box (the OAuth 2 sign-in at account.box.com and api.box.com, the Content API 2.0 at api.box.com/2.0
// and its uploads at upload.box.com/api/2.0), used by the tests and the example. Sign-in approves every login at once;
// each account keeps a real in-memory tree whose root folder has the id "0".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ServiceStandIns
{
    /// <summary>
    /// Plays account.box.com (/api/oauth2/authorize), api.box.com (/oauth2/token and /2.0/...) and upload.box.com
    /// (/api/2.0/files/content).
    /// </summary>
    public sealed class BoxStandIn : StandInService
    {
        private const string AccountHost = "account.box.com";
        private const string ApiHost = "api.box.com";
        private const string UploadHost = "upload.box.com";
        private const string RootId = "0";

        private readonly OAuthRegistry<Account> oauth = new OAuthRegistry<Account>("box");
        private int accountCount;
        private int itemCount = 100000;

        public override string[] Hosts => new[] { AccountHost, ApiHost, UploadHost };

        /// <summary>The most entries one page of a folder listing holds, whatever limit is asked (Box: 1000).</summary>
        public int MaxPageSize { get; set; } = 1000;

        /// <summary>Registers an OAuth client; sign-in and token calls from other clients are refused.</summary>
        public void AddClient(string clientId, string clientSecret)
        {
            lock (Sync)
            {
                oauth.AddClient(clientId, clientSecret);
            }
        }

        /// <summary>Like a finished sign-in: a new account with an empty tree, and tokens for it.</summary>
        public void IssueTokens(string clientId, out string accessToken, out string refreshToken)
        {
            lock (Sync)
            {
                oauth.IssueTokens(clientId, NewAccount, out accessToken, out refreshToken);
            }
        }

        public override void Handle(StandInRequest request)
        {
            string[] s = request.Segments;
            if (request.Host.Equals(AccountHost, StringComparison.OrdinalIgnoreCase))
            {
                if (request.Path == "api/oauth2/authorize" && request.Method == "GET")
                {
                    oauth.Authorize(request, NewAccount);
                }

                return;
            }

            if (request.Host.Equals(ApiHost, StringComparison.OrdinalIgnoreCase) && request.Path == "oauth2/token")
            {
                if (request.Method == "POST")
                {
                    Token(request);
                }

                return;
            }

            bool upload = request.Host.Equals(UploadHost, StringComparison.OrdinalIgnoreCase);
            if (upload)
            {
                if (s.Length == 0 || s[0] != "api")
                {
                    return;
                }

                s = s.Skip(1).ToArray();
            }

            if (s.Length < 2 || s[0] != "2.0")
            {
                return;
            }

            Account account = oauth.FindAccount(request.BearerToken);
            if (account == null)
            {
                request.ReplyEmpty(401);
                return;
            }

            s = s.Skip(1).ToArray();
            if (upload)
            {
                if (s.Length == 2 && s[0] == "files" && s[1] == "content" && request.Method == "POST")
                {
                    Upload(request, account);
                }
            }
            else
            {
                HandleContent(request, account, s);
            }
        }

        // ---- Sign-in ----

        private void Token(StandInRequest request)
        {
            var form = request.Form;
            string clientId = form["client_id"];
            if (!oauth.CheckClient(clientId, form["client_secret"]))
            {
                TokenError(request, "invalid_client", "The client credentials are invalid");
                return;
            }

            OAuthRegistry<Account>.Grant grant;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    grant = oauth.TakeCode(form["code"]);
                    if (grant == null || grant.ClientId != clientId)
                    {
                        TokenError(request, "invalid_grant", "Auth code doesn't exist or is invalid for the client");
                        return;
                    }

                    break;

                case "refresh_token":
                    grant = oauth.FindRefreshToken(form["refresh_token"]);
                    if (grant == null || grant.ClientId != clientId)
                    {
                        TokenError(request, "invalid_grant", "Invalid refresh token");
                        return;
                    }

                    // Box hands out a new refresh token with every refresh; the old one is used up.
                    oauth.RevokeRefreshToken(form["refresh_token"]);
                    break;

                default:
                    TokenError(request, "unsupported_grant_type", "Invalid grant_type parameter or parameter missing");
                    return;
            }

            request.ReplyJson(200, new JObject
            {
                ["access_token"] = oauth.IssueAccessToken(grant.Account, clientId),
                ["expires_in"] = 3600,
                ["restricted_to"] = new JArray(),
                ["refresh_token"] = oauth.IssueRefreshToken(grant.Account, clientId),
                ["token_type"] = "bearer",
            });
        }

        private static void TokenError(StandInRequest request, string error, string description)
        {
            request.ReplyJson(400, new JObject { ["error"] = error, ["error_description"] = description });
        }

        // ---- Content API 2.0 ----

        private void HandleContent(StandInRequest request, Account account, string[] s)
        {
            string method = request.Method;
            if (s.Length == 1 && s[0] == "users" && method == "GET")
            {
                Users(request, account);
                return;
            }

            if (s.Length == 1 && s[0] == "folders" && method == "POST")
            {
                CreateFolder(request, account);
                return;
            }

            if (s.Length < 2 || s.Length > 3 || (s[0] != "folders" && s[0] != "files"))
            {
                return;
            }

            bool folder = s[0] == "folders";
            StoredItem item = Find(account, s[1]);
            if (item == null || item.IsFolder != folder)
            {
                Error(request, 404, "not_found", "Not Found");
                return;
            }

            string action = s.Length == 3 ? s[2] : null;
            if (action == null)
            {
                if (method == "GET")
                {
                    request.ReplyJson(200, Full(item));
                }
                else if (method == "PUT")
                {
                    Update(request, account, item);
                }
                else if (method == "DELETE")
                {
                    Delete(request, account, item);
                }
            }
            else if (action == "copy" && method == "POST")
            {
                Copy(request, account, item);
            }
            else if (action == "items" && folder && method == "GET")
            {
                Items(request, item);
            }
            else if (action == "content" && !folder && method == "GET")
            {
                request.Reply(200, "application/octet-stream", item.Content);
            }
        }

        private static void Users(StandInRequest request, Account account)
        {
            var user = new JObject
            {
                ["type"] = "user",
                ["id"] = account.UserId,
                ["name"] = account.Name,
                ["login"] = account.Login,
                ["created_at"] = BoxTime(account.Root.Created),
                ["modified_at"] = BoxTime(account.Root.Created),
                ["language"] = "en",
                ["space_amount"] = 10737418240L,
                ["space_used"] = account.Root.Size,
                ["max_upload_size"] = 262144000L,
                ["status"] = "active",
                ["job_title"] = "",
                ["phone"] = "",
                ["address"] = "",
                ["avatar_url"] = "https://app.box.com/api/avatar/large/" + account.UserId,
            };
            request.ReplyJson(200, new JObject
            {
                ["total_count"] = 1,
                ["entries"] = new JArray(user),
                ["limit"] = 100,
                ["offset"] = 0,
            });
        }

        private void Items(StandInRequest request, StoredItem folder)
        {
            int limit = 100;
            int offset = 0;
            string limitText = request.Query["limit"];
            string offsetText = request.Query["offset"];
            if ((limitText != null && (!int.TryParse(limitText, out limit) || limit < 1))
                || (offsetText != null && (!int.TryParse(offsetText, out offset) || offset < 0)))
            {
                Error(request, 400, "bad_request", "Invalid value for limit or offset");
                return;
            }

            limit = Math.Min(limit, MaxPageSize);
            request.ReplyJson(200, new JObject
            {
                ["total_count"] = folder.Children.Count,
                ["entries"] = new JArray(folder.Children.Skip(offset).Take(limit).Select(Mini)),
                ["offset"] = offset,
                ["limit"] = limit,
            });
        }

        private void CreateFolder(StandInRequest request, Account account)
        {
            JObject json = request.Json;
            string name = (string)json?["name"];
            if (string.IsNullOrEmpty(name))
            {
                Error(request, 400, "bad_request", "A name is required");
                return;
            }

            if (!TryParent(request, account, json, out StoredItem parent) || !NameFree(request, parent, name, null))
            {
                return;
            }

            request.ReplyJson(201, Full(AddItem(account, parent, name, true)));
        }

        /// <summary>
        /// The parent and name are read from a parent_id form field and from the filename of the
        /// file part's Content-Disposition. A separate attributes JSON part, which Box's upload API
        /// takes for the name and parent.id, is ignored here, so a request that sends only that
        /// part is refused with 400.
        /// </summary>
        private void Upload(StandInRequest request, Account account)
        {
            string parentId = null;
            MultipartPart file = null;
            string fileName = null;
            foreach (MultipartPart part in request.MultipartParts())
            {
                string disposition = part.Headers["Content-Disposition"] ?? "";
                string partFileName = DispositionValue(disposition, "filename");
                if (partFileName != null)
                {
                    file = part;
                    fileName = partFileName;
                }
                else if (DispositionValue(disposition, "name") == "parent_id")
                {
                    parentId = part.ContentText;
                }
            }

            if (file == null || string.IsNullOrEmpty(fileName) || parentId == null)
            {
                Error(request, 400, "bad_request", "Expected a parent_id field and one file");
                return;
            }

            StoredItem parent = Find(account, parentId);
            if (parent == null || !parent.IsFolder)
            {
                Error(request, 404, "not_found", "Not Found");
                return;
            }

            if (!NameFree(request, parent, fileName, null))
            {
                return;
            }

            StoredItem item = AddItem(account, parent, fileName, false);
            item.Content = file.Content;
            request.ReplyJson(201, new JObject { ["total_count"] = 1, ["entries"] = new JArray(Full(item)) });
        }

        private static void Update(StandInRequest request, Account account, StoredItem item)
        {
            JObject json = request.Json;
            if (json == null)
            {
                Error(request, 400, "bad_request", "Invalid JSON");
                return;
            }

            string name = (string)json["name"];
            if (name != null)
            {
                if (item == account.Root || name.Length == 0)
                {
                    Error(request, 400, "bad_request", "The name cannot be changed to this value");
                    return;
                }

                if (!NameFree(request, item.Parent, name, item))
                {
                    return;
                }

                item.Name = name;
            }

            if (json["description"] != null)
            {
                item.Description = (string)json["description"];
            }

            item.Modified = DateTime.UtcNow;
            request.ReplyJson(200, Full(item));
        }

        private static void Delete(StandInRequest request, Account account, StoredItem item)
        {
            if (item == account.Root)
            {
                Error(request, 403, "access_denied_insufficient_permissions", "The root folder cannot be deleted");
                return;
            }

            if (item.IsFolder && item.Children.Count > 0 && request.Query["recursive"] != "true")
            {
                Error(request, 400, "folder_not_empty", "Cannot delete - folder not empty");
                return;
            }

            // Deleted items leave the account's id map and the tree at once, so a later lookup of
            // any id in the subtree answers 404. Box instead moves deleted items to the trash,
            // from which they can be restored.
            foreach (StoredItem gone in item.Subtree())
            {
                account.Items.Remove(gone.Id);
            }

            item.Detach();
            request.ReplyEmpty(204);
        }

        private void Copy(StandInRequest request, Account account, StoredItem item)
        {
            JObject json = request.Json;
            if (json == null || json["parent"] == null)
            {
                Error(request, 400, "bad_request", "A parent is required");
                return;
            }

            if (!TryParent(request, account, json, out StoredItem parent))
            {
                return;
            }

            if (item.Contains(parent))
            {
                Error(request, 400, "bad_request", "A folder cannot be copied into itself");
                return;
            }

            string name = (string)json["name"] ?? item.Name;
            if (!NameFree(request, parent, name, null))
            {
                return;
            }

            StoredItem copy = item.CopyTo(parent, name, NewItemId);
            foreach (StoredItem added in copy.Subtree())
            {
                account.Items[added.Id] = added;
            }

            request.ReplyJson(201, Full(copy));
        }

        // ---- State ----

        private Account NewAccount()
        {
            int number = ++accountCount;
            return new Account
            {
                UserId = (10000 + number).ToString(CultureInfo.InvariantCulture),
                Name = "Stand-in User " + number,
                Login = "user" + number + "@example.com",
                Root = new StoredItem(RootId, "All Files", true),
            };
        }

        private string NewItemId()
        {
            return (++itemCount).ToString(CultureInfo.InvariantCulture);
        }

        private StoredItem AddItem(Account account, StoredItem parent, string name, bool isFolder)
        {
            var item = new StoredItem(NewItemId(), name, isFolder) { Description = "" };
            parent.Add(item);
            account.Items[item.Id] = item;
            return item;
        }

        private static StoredItem Find(Account account, string id)
        {
            if (id == RootId)
            {
                return account.Root;
            }

            return id != null && account.Items.TryGetValue(id, out StoredItem item) ? item : null;
        }

        /// <summary>The folder named by parent.id; answers 404 when there is none.</summary>
        private static bool TryParent(StandInRequest request, Account account, JObject json, out StoredItem parent)
        {
            parent = Find(account, (string)json.SelectToken("parent.id"));
            if (parent != null && parent.IsFolder)
            {
                return true;
            }

            Error(request, 404, "not_found", "Not Found");
            return false;
        }

        /// <summary>Box keeps names unique in a folder, whatever their case; a clash answers 409.</summary>
        private static bool NameFree(StandInRequest request, StoredItem folder, string name, StoredItem self)
        {
            StoredItem other = folder.FindChild(name, StringComparison.OrdinalIgnoreCase);
            if (other == null || other == self)
            {
                return true;
            }

            Error(request, 409, "item_name_in_use", "Item with the same name already exists");
            return false;
        }

        private static string DispositionValue(string disposition, string key)
        {
            foreach (string piece in disposition.Split(';').Skip(1))
            {
                string[] pair = piece.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return pair[1].Trim().Trim('"');
                }
            }

            return null;
        }

        private static JObject Mini(StoredItem item)
        {
            return new JObject
            {
                ["type"] = item.IsFolder ? "folder" : "file",
                ["id"] = item.Id,
                ["name"] = item.Name,
            };
        }

        private static JObject Full(StoredItem item)
        {
            JObject json = Mini(item);
            json["description"] = item.Description ?? "";
            json["size"] = item.Size;
            json["created_at"] = BoxTime(item.Created);
            json["modified_at"] = BoxTime(item.Modified);
            json["parent"] = item.Parent == null ? null : Mini(item.Parent);
            json["item_status"] = "active";
            return json;
        }

        private static string BoxTime(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'", CultureInfo.InvariantCulture);
        }

        private static void Error(StandInRequest request, int status, string code, string message)
        {
            request.ReplyJson(status, new JObject
            {
                ["type"] = "error",
                ["status"] = status,
                ["code"] = code,
                ["message"] = message,
            });
        }

        private sealed class Account
        {
            public string UserId;
            public string Name;
            public string Login;
            public StoredItem Root;

            /// <summary>Every item below the root, by id.</summary>
            public readonly Dictionary<string, StoredItem> Items = new Dictionary<string, StoredItem>();
        }
    }
}
