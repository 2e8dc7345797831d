// Part of the stand-ins for cloud services (Google and the others the host plays), used by the tests and the
// example: the OAuth bookkeeping a played service keeps (clients, codes, access and refresh tokens).
using System;
using System.Collections.Generic;

namespace ServiceStandIns
{
    /// <summary>Registered clients and the codes and tokens handed out for accounts of type TAccount.</summary>
    public sealed class OAuthRegistry<TAccount> where TAccount : class
    {
        private readonly string prefix;
        private readonly Dictionary<string, string> clients = new Dictionary<string, string>();
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();

        /// <param name="prefix">Starts every code and token, e.g. "google", to tell services apart in logs.</param>
        public OAuthRegistry(string prefix)
        {
            this.prefix = prefix;
        }

        /// <summary>
        /// The authorize page: approves every login at once, each into a new account, and redirects to redirect_uri
        /// with the state first, then the code (the order the callers' parsers need).
        /// </summary>
        public void Authorize(StandInRequest request, Func<TAccount> newAccount)
        {
            string clientId = request.Query["client_id"];
            string redirectUri = request.Query["redirect_uri"];
            string state = request.Query["state"];
            if (!HasClient(clientId))
            {
                request.ReplyText(400, "Error: invalid_client");
                return;
            }

            if (request.Query["response_type"] != "code" || string.IsNullOrEmpty(redirectUri))
            {
                request.ReplyText(400, "Error: invalid_request");
                return;
            }

            string code = IssueCode(newAccount(), clientId, redirectUri);
            string location = redirectUri + (redirectUri.Contains("?") ? "&" : "?");
            if (state != null)
            {
                location += "state=" + Uri.EscapeDataString(state) + "&";
            }

            request.Redirect(location + "code=" + Uri.EscapeDataString(code));
        }

        /// <summary>Like a finished sign-in of a new account: an access and a refresh token; an unknown client is refused.</summary>
        public void IssueTokens(string clientId, Func<TAccount> newAccount, out string accessToken, out string refreshToken)
        {
            if (!HasClient(clientId))
            {
                throw new ArgumentException("Unknown client: " + clientId, nameof(clientId));
            }

            TAccount account = newAccount();
            accessToken = IssueAccessToken(account, clientId);
            refreshToken = IssueRefreshToken(account, clientId);
        }

        /// <summary>What a code or token stands for.</summary>
        public sealed class Grant
        {
            public TAccount Account;
            public string ClientId;
            public string RedirectUri;
        }

        public void AddClient(string clientId, string clientSecret)
        {
            clients[clientId] = clientSecret;
        }

        public bool HasClient(string clientId)
        {
            return clientId != null && clients.ContainsKey(clientId);
        }

        /// <summary>True when the client is registered with exactly this secret.</summary>
        public bool CheckClient(string clientId, string clientSecret)
        {
            return HasClient(clientId) && clients[clientId] == clientSecret;
        }

        public string IssueCode(TAccount account, string clientId, string redirectUri)
        {
            return Issue(codes, "code", account, clientId, redirectUri);
        }

        /// <summary>The grant of a code, which is used up by this call; null for an unknown or used code.</summary>
        public Grant TakeCode(string code)
        {
            Grant grant = Find(codes, code);
            if (grant != null)
            {
                codes.Remove(code);
            }

            return grant;
        }

        public string IssueAccessToken(TAccount account, string clientId)
        {
            return Issue(accessTokens, "at", account, clientId, null);
        }

        public string IssueRefreshToken(TAccount account, string clientId)
        {
            return Issue(refreshTokens, "rt", account, clientId, null);
        }

        /// <summary>The account an access token belongs to, or null.</summary>
        public TAccount FindAccount(string accessToken)
        {
            return Find(accessTokens, accessToken)?.Account;
        }

        public Grant FindRefreshToken(string refreshToken)
        {
            return Find(refreshTokens, refreshToken);
        }

        public void RevokeAccessToken(string accessToken)
        {
            accessTokens.Remove(accessToken ?? "");
        }

        public void RevokeRefreshToken(string refreshToken)
        {
            refreshTokens.Remove(refreshToken ?? "");
        }

        private string Issue(Dictionary<string, Grant> table, string kind, TAccount account, string clientId,
                             string redirectUri)
        {
            string value = prefix + "-" + kind + "-" + Guid.NewGuid().ToString("N");
            table[value] = new Grant { Account = account, ClientId = clientId, RedirectUri = redirectUri };
            return value;
        }

        private static Grant Find(Dictionary<string, Grant> table, string key)
        {
            return key != null && table.TryGetValue(key, out Grant grant) ? grant : null;
        }
    }
}
