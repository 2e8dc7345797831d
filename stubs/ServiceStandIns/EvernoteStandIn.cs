// Stand-in for Evernote (www.evernote.com: the OAuth 1.0a sign-in at /oauth and /OAuth.action, the user store at
// /edam/user and the note store at /shard/s1/notestore), used by the tests and the example. Sign-in approves every
// login at once, each into a new account. The stores take the calls of the Evernote SDK stand-in (stubs/EvernoteSdk)
// as JSON {"method", "args"} and answer {"result": ...} or {"exception": {...}}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ServiceStandIns
{
    /// <summary>
    /// Plays www.evernote.com. Each account keeps its notebooks as folders under a root, each note as a folder in its
    /// notebook (its ENML content in Description) and each resource of a note as a file in it.
    /// </summary>
    public sealed class EvernoteStandIn : StandInService
    {
        private const string EvernoteHost = "www.evernote.com";
        private const string NoteStoreUrl = "https://www.evernote.com/shard/s1/notestore";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly OAuthRegistry<Account> oauth = new OAuthRegistry<Account>("evernote");
        private readonly Dictionary<string, string> consumers = new Dictionary<string, string>();
        private readonly Dictionary<string, RequestToken> requestTokens = new Dictionary<string, RequestToken>();
        private readonly List<Account> accounts = new List<Account>();
        private int itemCount;
        /// <summary>
        /// One counter serves all accounts, so the numbers that updateNotebook and deleteNote
        /// return rise on any account's change; Evernote keeps its update sequence number per
        /// account.
        /// </summary>
        private int updateCount;

        public override string[] Hosts => new[] { EvernoteHost };

        /// <summary>Registers a consumer key and secret; calls signed otherwise are refused.</summary>
        public void AddClient(string consumerKey, string consumerSecret)
        {
            lock (Sync)
            {
                consumers[consumerKey] = consumerSecret;
            }
        }

        /// <summary>Like a finished sign-in: a new, empty account and an authentication token for it.</summary>
        public string IssueToken(string consumerKey)
        {
            lock (Sync)
            {
                return AccessToken(NewAccount(), consumerKey);
            }
        }

        public override void Handle(StandInRequest request)
        {
            switch (request.Path)
            {
                case "oauth":
                    OAuth(request);
                    break;
                case "OAuth.action":
                    Approve(request);
                    break;
                case "edam/user":
                    Call(request, UserStore);
                    break;
                case "shard/s1/notestore":
                    Call(request, NoteStore);
                    break;
            }
        }

        // ---- Sign-in (OAuth 1.0a) ----

        /// <summary>A request token without oauth_token, else the exchange of an approved one for an access token.</summary>
        private void OAuth(StandInRequest request)
        {
            NameValueCollection query = request.Query;
            string consumerKey = query["oauth_consumer_key"] ?? "";
            string tokenKey = query["oauth_token"];
            RequestToken pending = null;
            if (!consumers.TryGetValue(consumerKey, out string consumerSecret)
                || (tokenKey != null && !requestTokens.TryGetValue(tokenKey, out pending))
                || !SignatureIsValid(request, consumerSecret, pending?.Secret))
            {
                request.ReplyText(401, "invalid");
                return;
            }

            if (pending == null)
            {
                string callback = query["oauth_callback"];
                if (string.IsNullOrEmpty(callback))
                {
                    request.ReplyText(400, "oauth_callback is required");
                    return;
                }

                var issued = new RequestToken
                {
                    Key = "evernote-rt-" + Guid.NewGuid().ToString("N"),
                    Secret = Guid.NewGuid().ToString("N"),
                    ConsumerKey = consumerKey,
                    Callback = callback,
                };
                requestTokens[issued.Key] = issued;
                ReplyForm(request, "oauth_token", issued.Key, "oauth_token_secret", issued.Secret,
                    "oauth_callback_confirmed", "true");
                return;
            }

            OAuthRegistry<Account>.Grant grant = pending.Verifier == null || pending.Verifier != query["oauth_verifier"]
                ? null
                : oauth.TakeCode(pending.Verifier);
            if (pending.ConsumerKey != consumerKey || grant == null)
            {
                request.ReplyText(401, "invalid oauth_token or oauth_verifier");
                return;
            }

            requestTokens.Remove(pending.Key);
            Account account = grant.Account;
            ReplyForm(request, "oauth_token", AccessToken(account, consumerKey), "oauth_token_secret", "",
                "edam_shard", "s1", "edam_userId", account.Id.ToString(CultureInfo.InvariantCulture),
                "edam_expires", Milliseconds(DateTime.UtcNow.AddYears(1)).ToString(CultureInfo.InvariantCulture),
                "edam_noteStoreUrl", NoteStoreUrl, "edam_webApiUrlPrefix", "https://www.evernote.com/shard/s1/");
        }

        /// <summary>The user's approval page: approves at once and returns to the callback with the verifier.</summary>
        private void Approve(StandInRequest request)
        {
            string tokenKey = request.Query["oauth_token"];
            if (request.Method != "GET" || tokenKey == null || !requestTokens.TryGetValue(tokenKey, out RequestToken pending))
            {
                request.ReplyText(400, "Invalid oauth_token");
                return;
            }

            pending.Verifier = oauth.IssueCode(NewAccount(), pending.ConsumerKey, pending.Callback);
            request.Redirect(pending.Callback + (pending.Callback.Contains("?") ? "&" : "?")
                + "oauth_token=" + Uri.EscapeDataString(tokenKey)
                + "&oauth_verifier=" + Uri.EscapeDataString(pending.Verifier) + "&sandbox_lnb=false");
        }

        /// <summary>HMAC-SHA1 over the method, the address and the sorted query parameters (RFC 5849).</summary>
        private static bool SignatureIsValid(StandInRequest request, string consumerSecret, string tokenSecret)
        {
            NameValueCollection query = request.Query;
            IEnumerable<string> pairs = query.AllKeys.Where(k => k != "oauth_signature")
                .OrderBy(Encode, StringComparer.Ordinal)
                .Select(k => Encode(k) + "=" + Encode(query[k]));
            string signatureBase = request.Method + "&" + Encode("https://" + EvernoteHost + "/" + request.Path) + "&"
                + Encode(string.Join("&", pairs));
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret ?? "");
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
                return query["oauth_signature_method"] == "HMAC-SHA1" && query["oauth_signature"] == expected;
            }
        }

        private static string Encode(string value)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                char c = (char)b;
                bool unreserved = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-._~".IndexOf(c) >= 0;
                result.Append(unreserved ? c.ToString() : "%" + b.ToString("X2"));
            }

            return result.ToString();
        }

        private static void ReplyForm(StandInRequest request, params string[] namesAndValues)
        {
            var pairs = new List<string>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                pairs.Add(namesAndValues[i] + "=" + Uri.EscapeDataString(namesAndValues[i + 1]));
            }

            request.Reply(200, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", pairs)));
        }

        /// <summary>A token in Evernote's shape, "S=shard:U=user id:...:H=..."; the H part is the registry's token.</summary>
        private string AccessToken(Account account, string consumerKey)
        {
            return "S=s1:U=" + account.Id.ToString("x") + ":E=" + Milliseconds(DateTime.UtcNow.AddYears(1)).ToString("x")
                + ":H=" + oauth.IssueAccessToken(account, consumerKey);
        }

        private Account FindAccount(string token)
        {
            int at = token == null ? -1 : token.LastIndexOf(":H=", StringComparison.Ordinal);
            Account account = at < 0 ? null : oauth.FindAccount(token.Substring(at + 3));
            return account != null && token.StartsWith("S=s1:U=" + account.Id.ToString("x") + ":", StringComparison.Ordinal)
                ? account
                : null;
        }

        // ---- The stores ----

        private void Call(StandInRequest request, Func<string, JArray, JToken> store)
        {
            JObject call = request.Method == "POST" ? request.Json : null;
            var args = call?["args"] as JArray;
            if (call == null || args == null || call["method"] == null)
            {
                request.ReplyText(400, "Expected {\"method\", \"args\"}");
                return;
            }

            JObject reply;
            try
            {
                reply = new JObject { ["result"] = store((string)call["method"], args) };
            }
            catch (EdamFault fault)
            {
                reply = new JObject { ["exception"] = fault.Json };
            }
            catch (NotSupportedException)
            {
                request.ReplyText(400, "Unknown method: " + call["method"]);
                return;
            }

            request.ReplyJson(200, reply);
        }

        private JToken UserStore(string method, JArray args)
        {
            switch (method)
            {
                case "getNoteStoreUrl":
                    Authenticate(args);
                    return NoteStoreUrl;
                case "getUser":
                    Account account = Authenticate(args);
                    return new JObject
                    {
                        ["id"] = account.Id,
                        ["username"] = account.Username,
                        ["name"] = account.Name,
                        ["accounting"] = new JObject { ["uploadLimit"] = 62914560L },
                    };
                case "getPublicUserInfo":
                    string username = (string)args[0];
                    Account found = accounts.FirstOrDefault(a => a.Username == username)
                        ?? throw EdamFault.NotFound("username", username);
                    return new JObject { ["userId"] = found.Id, ["username"] = found.Username, ["noteStoreUrl"] = NoteStoreUrl };
                default:
                    throw new NotSupportedException();
            }
        }

        private JToken NoteStore(string method, JArray args)
        {
            Account account = Authenticate(args);
            switch (method)
            {
                case "listNotebooks":
                    return new JArray(account.Root.Children.Select(NotebookJson));
                case "getNotebook":
                    return NotebookJson(Notebook(account, (string)args[1], "Notebook.guid"));
                case "createNotebook":
                    var notebook = new StoredItem(NewId(), CheckNotebookName(account, null, (string)args[1]["name"]), true);
                    Register(account, account.Root, notebook);
                    return NotebookJson(notebook);
                case "updateNotebook":
                    StoredItem changed = Notebook(account, (string)args[1]["guid"], "Notebook.guid");
                    changed.Name = CheckNotebookName(account, changed, (string)args[1]["name"]);
                    changed.Modified = DateTime.UtcNow;
                    return ++updateCount;
                case "findNotes":
                    return FindNotes(account, (JObject)args[1], (int)args[2], (int)args[3]);
                case "createNote":
                    return NoteJson(CreateNote(account, (JObject)args[1]));
                case "updateNote":
                    return NoteJson(UpdateNote(account, (JObject)args[1]));
                case "deleteNote":
                    // The note, its resources and their guids are removed at once; Evernote moves
                    // a deleted note to the trash, where its guid still finds it.
                    StoredItem gone = Note(account, (string)args[1]);
                    foreach (StoredItem item in gone.Subtree())
                    {
                        account.Items.Remove(item.Id);
                    }

                    gone.Detach();
                    return ++updateCount;
                case "copyNote":
                    StoredItem original = Note(account, (string)args[1]);
                    StoredItem target = Notebook(account, (string)args[2], "Notebook.guid");
                    StoredItem copy = original.CopyTo(target, original.Name, NewId);
                    foreach (StoredItem item in copy.Subtree())
                    {
                        account.Items[item.Id] = item;
                    }

                    return NoteJson(copy);
                case "getNote":
                    // The withContent and withResourcesData arguments are ignored, and NoteJson
                    // never holds the content or resource bodies; Evernote's getNote returns them
                    // when asked.
                    return NoteJson(Note(account, (string)args[1]));
                case "getResourceData":
                    string guid = (string)args[1];
                    return account.Items.TryGetValue(guid ?? "", out StoredItem resource) && !resource.IsFolder
                        ? new JValue(resource.Content)
                        : throw EdamFault.NotFound("Resource.guid", guid);
                default:
                    throw new NotSupportedException();
            }
        }

        private Account Authenticate(JArray args)
        {
            return FindAccount(args.Count > 0 ? (string)args[0] : null)
                ?? throw EdamFault.User(8 /* INVALID_AUTH */, "authenticationToken");
        }

        private JObject FindNotes(Account account, JObject filter, int offset, int maxNotes)
        {
            // Only notebookGuid is read from the filter; the words, tags and ordering that
            // Evernote's findNotes applies are ignored, so notes come in stored order.
            string notebookGuid = (string)filter?["notebookGuid"];
            List<StoredItem> notes = notebookGuid != null
                ? Notebook(account, notebookGuid, "NoteFilter.notebookGuid").Children.ToList()
                : account.Root.Children.SelectMany(n => n.Children).ToList();
            if (offset < 0 || maxNotes < 1)
            {
                throw EdamFault.User(2 /* BAD_DATA_FORMAT */, offset < 0 ? "offset" : "maxNotes");
            }

            return new JObject
            {
                ["startIndex"] = offset,
                ["totalNotes"] = notes.Count,
                ["notes"] = new JArray(notes.Skip(offset).Take(maxNotes).Select(NoteJson)),
            };
        }

        private StoredItem CreateNote(Account account, JObject json)
        {
            StoredItem notebook = Notebook(account, (string)json["notebookGuid"] ?? throw EdamFault.User(5, "Note.notebookGuid"),
                "Note.notebookGuid");
            var note = new StoredItem(NewId(), CheckTitle((string)json["title"]), true)
            {
                // Content is stored as given, without the ENML validation Evernote performs, so
                // malformed content is accepted here.
                Description = (string)json["content"] ?? "",
            };
            Register(account, notebook, note);
            AddResources(account, note, json["resources"] as JArray);
            return note;
        }

        /// <summary>Fields the call leaves out stay as they are; resources it does not name again are dropped.</summary>
        private StoredItem UpdateNote(Account account, JObject json)
        {
            StoredItem note = Note(account, (string)json["guid"]);
            if (json["title"] != null)
            {
                note.Name = CheckTitle((string)json["title"]);
            }

            if (json["notebookGuid"] != null && (string)json["notebookGuid"] != note.Parent.Id)
            {
                Notebook(account, (string)json["notebookGuid"], "Note.notebookGuid").Add(note);
            }

            if (json["content"] != null)
            {
                note.Description = (string)json["content"];
            }

            if (json["resources"] is JArray resources)
            {
                var kept = new HashSet<string>(resources.Select(r => (string)r["guid"]).Where(g => g != null));
                foreach (StoredItem old in note.Children.Where(r => !kept.Contains(r.Id)).ToList())
                {
                    old.Detach();
                    account.Items.Remove(old.Id);
                }

                AddResources(account, note, new JArray(resources.Where(r => r["guid"] == null)));
            }

            note.Modified = DateTime.UtcNow;
            return note;
        }

        private void AddResources(Account account, StoredItem note, JArray resources)
        {
            foreach (JToken resource in resources ?? new JArray())
            {
                byte[] body = (byte[])resource.SelectToken("data.body") ?? throw EdamFault.User(5 /* DATA_REQUIRED */, "Resource.data");
                Register(account, note, new StoredItem(NewId(), "resource", false) { Content = body, ContentType = (string)resource["mime"] });
            }
        }

        private string CheckNotebookName(Account account, StoredItem notebook, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw EdamFault.User(5 /* DATA_REQUIRED */, "Notebook.name");
            }

            if (account.Root.Children.Any(n => n != notebook && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw EdamFault.User(10 /* DATA_CONFLICT */, "Notebook.name");
            }

            return name;
        }

        private static string CheckTitle(string title)
        {
            return string.IsNullOrEmpty(title) ? throw EdamFault.User(5 /* DATA_REQUIRED */, "Note.title") : title;
        }

        private static StoredItem Notebook(Account account, string guid, string identifier)
        {
            return account.Items.TryGetValue(guid ?? "", out StoredItem item) && item.Parent == account.Root
                ? item
                : throw EdamFault.NotFound(identifier, guid);
        }

        private static StoredItem Note(Account account, string guid)
        {
            return account.Items.TryGetValue(guid ?? "", out StoredItem item) && item.Parent?.Parent == account.Root
                ? item
                : throw EdamFault.NotFound("Note.guid", guid);
        }

        private static JObject NotebookJson(StoredItem notebook)
        {
            return new JObject { ["guid"] = notebook.Id, ["name"] = notebook.Name, ["serviceUpdated"] = Milliseconds(notebook.Modified) };
        }

        /// <summary>A note as findNotes and the note calls return it: without its content and resource bodies.</summary>
        private static JObject NoteJson(StoredItem note)
        {
            return new JObject
            {
                ["guid"] = note.Id,
                ["title"] = note.Name,
                ["contentLength"] = Encoding.UTF8.GetByteCount(note.Description ?? ""),
                ["updated"] = Milliseconds(note.Modified),
                ["notebookGuid"] = note.Parent.Id,
                ["resources"] = new JArray(note.Children.Select(r => new JObject
                {
                    ["guid"] = r.Id,
                    ["mime"] = r.ContentType,
                    ["data"] = new JObject { ["bodyHash"] = MD5.Create().ComputeHash(r.Content), ["size"] = r.Content.Length },
                })),
            };
        }

        // ---- State ----

        private Account NewAccount()
        {
            int id = accounts.Count + 1;
            var account = new Account
            {
                Id = id,
                Username = "user" + id,
                Name = "Stand-in User " + id,
                Root = new StoredItem("root-" + id, "", true),
            };
            accounts.Add(account);
            return account;
        }

        private string NewId()
        {
            return Guid.NewGuid().ToString() + "-" + (++itemCount).ToString(CultureInfo.InvariantCulture);
        }

        private static void Register(Account account, StoredItem parent, StoredItem item)
        {
            parent.Add(item);
            account.Items[item.Id] = item;
        }

        private static long Milliseconds(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        private sealed class Account
        {
            public int Id;
            public string Username;
            public string Name;
            public StoredItem Root;

            /// <summary>Every notebook, note and resource, by guid.</summary>
            public readonly Dictionary<string, StoredItem> Items = new Dictionary<string, StoredItem>();
        }

        private sealed class RequestToken
        {
            public string Key;
            public string Secret;
            public string ConsumerKey;
            public string Callback;

            /// <summary>Set once the user approved.</summary>
            public string Verifier;
        }

        /// <summary>An EDAM exception, sent back as the reply's "exception".</summary>
        private sealed class EdamFault : Exception
        {
            private EdamFault(JObject json)
            {
                Json = json;
            }

            public JObject Json { get; }

            public static EdamFault User(int errorCode, string parameter)
            {
                return new EdamFault(new JObject { ["type"] = "EDAMUserException", ["errorCode"] = errorCode, ["parameter"] = parameter });
            }

            public static EdamFault NotFound(string identifier, string key)
            {
                return new EdamFault(new JObject { ["type"] = "EDAMNotFoundException", ["identifier"] = identifier, ["key"] = key });
            }
        }
    }
}
