/*
 * Signs in to many kinds of cloud storage and keeps each opened CloudStorage in a dictionary keyed
 * by session ID. Sign-in works with a user name and password, with saved OAuth tokens, or through
 * browser-based OAuth. DirectLogin and RemoteLogin return a LoginSession whose ID later fetches
 * the storage through GetCloudStorage. Remote OAuth sign-ins are held by an OAuth2ProcessManager,
 * which GetCloudStorage falls back to. WebLogin and CompleteWebLogin split a web sign-in into two
 * calls: the first returns where to send the user, and the second trades the returned code for an
 * opened storage.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using AppLimit.CloudComputing.SharpBox.StorageProvider.FTP;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
using System;
using System.Collections.Generic;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Broker used for authenticate
    /// Call public method EnsureStorageProviderIsRegistered ahead since CloudStorage is static class 
    /// that will not register again if one storage provider has been registered.
    /// </summary>
    public class AuthenticationBroker
    {
        /// <summary>
        /// Static, so a single handler is shared by every broker instance.
        /// </summary>
        public static Action OnRemoteAuthSucess { get; set; }
        /// <summary>
        /// Holds the OAuth sign-ins started by RemoteLogin; GetCloudStorage asks it for IDs that
        /// are not in _dictStorage.
        /// </summary>
        private OAuth2ProcessManager _oAuthProcessManager = new OAuth2ProcessManager();


        /// <summary>
        /// Dictionary to save clound storage instance
        /// </summary>
        Dictionary<string, SessionData> _dictStorage = new Dictionary<string, SessionData>();

        /// <summary>
        /// Builds the configuration according to the kind. BoxNet and SmartDrive need only the
        /// kind, StoreGate and CloudMe also take the credentials, WebDav and SharepointOnline take
        /// the url, and FTP builds an FtpConfiguration from it. Any kind without a case throws
        /// before any connection is tried.
        /// </summary>
        private LoginSession DirectLoginWithUserNamePassword(nSupportedCloudConfigurations cloud, string url, string userName, string password)
        {
            CloudStorage objStorage = new CloudStorage();
            var credentials = new GenericNetworkCredentials() { UserName = userName, Password = password };

            ICloudStorageConfiguration configuration = null;
            switch (cloud)
            {
                case nSupportedCloudConfigurations.BoxNet:
                case nSupportedCloudConfigurations.SmartDrive:
                    configuration = objStorage.GetCloudConfiguration(cloud);
                    break;

                case nSupportedCloudConfigurations.StoreGate:
                case nSupportedCloudConfigurations.CloudMe:
                    configuration = objStorage.GetCloudConfiguration(cloud, credentials);
                    break;
                case nSupportedCloudConfigurations.WebDav:                
                case nSupportedCloudConfigurations.SharepointOnline:
                    // UriBuilder turns the text into a Uri, filling in http when no scheme is
                    // given rather than rejecting it.
                    var uri = new UriBuilder(url).Uri;
                    configuration = objStorage.GetCloudConfiguration(cloud, uri);
                    break;
                case nSupportedCloudConfigurations.FTP:
                    var ftpUri = new UriBuilder(url).Uri;
                    configuration = new FtpConfiguration(ftpUri);
                    break;

                default:
                    throw new Exception("Auth with User Password not support");
            }
            // Open runs before any session ID exists, so if it throws, nothing is stored and the
            // exception reaches the caller.
            objStorage.Open(configuration, credentials);
            //生成会话ID


            var sessionID = Guid.NewGuid().ToString();
            var sessionData = new SessionData()
                              {
                                  Storage = objStorage,
                                  SessionStartedTime = DateTime.Now
                              };
            _dictStorage.Add(sessionID, sessionData);
            // The user name and password go back to the caller as Cred1 and Cred2.
            return new LoginSession()
            {
                SessionID = sessionID,
                Cred1 = userName,
                Cred2 = password,
                Result = LoginResultCode.SUCCESS
            };

        }

        /// <summary>
        /// Turns a saved token, and for most kinds a refresh token, into an access token through
        /// the matching oAuth2Helper call. It then opens a storage with the kind's standard
        /// configuration and records it under a new GUID. Key and secret are checked first, so
        /// blank ones throw before any request is made.
        /// </summary>
        private LoginSession DirectLoginWithOAuth(nSupportedCloudConfigurations cloud, string token, string refreshToken, string key, string secret)
        {
            if (string.IsNullOrWhiteSpace(key) || String.IsNullOrWhiteSpace(secret))
            {
                throw new Exception("Invalid Key or secrect");
            }
            ICloudStorageAccessToken accessToken = null;


            // Each case wraps token and refreshToken in the kind's own token type, except DropBox,
            // which gets no refresh token. Evernote is given Callback_EmbedBrowser and the others
            // Callback_Browser. StoreGate and unlisted kinds leave accessToken null.
            switch (cloud)
            {
                case nSupportedCloudConfigurations.BoxNet:
                case nSupportedCloudConfigurations.BoxV2:
                    Box2Token objBoxToken = new Box2Token() { AccessToken = token, RefreshToken = refreshToken };
                    accessToken = oAuth2Helper.RequestBoxToken(key, secret, objBoxToken, oAuthCallbackMode.Callback_Browser, null);
                    break;

                case nSupportedCloudConfigurations.DropBox:
                    DropBoxToken objDropBoxToken = new DropBoxToken(token, null, new DropBoxBaseTokenInformation { ConsumerKey = key, ConsumerSecret = secret });
                    accessToken = oAuth2Helper.RequestDropBoxToken2(key, secret, "50733", objDropBoxToken, oAuthCallbackMode.Callback_Browser, null);
                    break;

                case nSupportedCloudConfigurations.Evernote:
                    var evernoteToken = new EvernoteToken(token, refreshToken, new EvernoteBaseTokenInformation() { ConsumerKey = key, ConsumerSecret = secret });
                    accessToken = oAuth2Helper.RequestEvernoteToken(key, secret, evernoteToken, oAuthCallbackMode.Callback_EmbedBrowser, null);
                    break;

                case nSupportedCloudConfigurations.GoogleDrive:
                    var googleToken = new GoogleDriveToken(token, refreshToken);
                    accessToken = oAuth2Helper.RequestGoogleDriveToken(key, secret, googleToken, oAuthCallbackMode.Callback_Browser, null);
                    break;
                case nSupportedCloudConfigurations.StoreGate:
                default:
                    break;
            }

            var objStorage = new CloudStorage();
            var config = objStorage.GetCloudConfiguration(cloud);
            var objToken = objStorage.Open(config, accessToken);

            //生成会话ID
            var sessionID = Guid.NewGuid().ToString();

            var sessionData = new SessionData()
            {
                Storage = objStorage,
                SessionStartedTime = DateTime.Now
            };
            _dictStorage.Add(sessionID, sessionData);

            // Cred1 and Cred2 carry the text of the helper's token and of the token Open returned,
            // for the caller to keep.
            return new LoginSession()
            {
                SessionID = sessionID,
                Cred1 = accessToken.ToString(),
                Cred2 = objToken.ToString(),
                Result = LoginResultCode.SUCCESS
            };

        }

        /// <summary>
        /// Sends OAuth kinds to DirectLoginWithOAuth, using cred1 and cred2 as token and refresh
        /// token. Password kinds go to DirectLoginWithUserNamePassword, using cred1 and cred2 as
        /// user name and password. Other kinds throw, and exceptions from either path reach the
        /// caller unchanged.
        /// </summary>
        public LoginSession DirectLogin(nSupportedCloudConfigurations cloud, string url, string cred1, string cred2, string key = "", string Secrect = "")
        {
            var loginSession = new LoginSession();
            try
            {
                switch (cloud)
                {
                    case nSupportedCloudConfigurations.Evernote:
                    case nSupportedCloudConfigurations.DropBox:
                    case nSupportedCloudConfigurations.BoxV2:
                    case nSupportedCloudConfigurations.GoogleDrive:
                        loginSession = this.DirectLoginWithOAuth(cloud, cred1, cred2, key, Secrect);
                        break;
                    case nSupportedCloudConfigurations.StoreGate:
                    case nSupportedCloudConfigurations.BoxNet:
                    case nSupportedCloudConfigurations.SmartDrive:
                    case nSupportedCloudConfigurations.WebDav:
                    case nSupportedCloudConfigurations.CloudMe:
                    case nSupportedCloudConfigurations.HiDrive:
                    case nSupportedCloudConfigurations.FTP:
                    case nSupportedCloudConfigurations.SharepointOnline:
                        loginSession = this.DirectLoginWithUserNamePassword(cloud, url, cred1, cred2);
                        break;
                    default:
                        throw new Exception("No support");
                }
            }
            catch (Exception)
            {
                throw;
            }

            return loginSession;
        }

        /// <summary>
        /// Starts a sign-in the user may finish elsewhere. For OAuth kinds the process manager is
        /// given the new session ID and returns either an address to approve at or a token.
        /// Password kinds log in at once, the same way DirectLogin does.
        /// </summary>
        public LoginSession RemoteLogin(nSupportedCloudConfigurations cloud, string url, string cred1, string cred2, string key = "", string Secrect = "")
        {
            var loginSession = new LoginSession();
            try
            {

                // Made before the switch so the process manager files the pending sign-in under
                // the same ID the caller later passes to GetCloudStorage.
                loginSession.SessionID = Guid.NewGuid().ToString();
                var result = new oAuthProcessResult();
                switch (cloud)
                {
                    case nSupportedCloudConfigurations.DropBox:
                        result = _oAuthProcessManager.BeginDropBoxAuthProcess(loginSession.SessionID, cred1, cred2, key, Secrect);
                        break;
                    case nSupportedCloudConfigurations.Evernote:
                        result = _oAuthProcessManager.BeginEvernoteAuthProcess(loginSession.SessionID, cred1, cred2, key, Secrect);
                        break;
                    case nSupportedCloudConfigurations.GoogleDrive:
                        result = _oAuthProcessManager.BeginGoogleDriveAuthProcess(loginSession.SessionID, cred1, cred2, key, Secrect);
                        break;

                    case nSupportedCloudConfigurations.OneDrive:
                        result = _oAuthProcessManager.BeginOneDriveAuthProcess(loginSession.SessionID, cred1, cred2, key, Secrect);
                        break;


                    case nSupportedCloudConfigurations.StoreGate:
                    case nSupportedCloudConfigurations.BoxNet:
                    case nSupportedCloudConfigurations.SmartDrive:
                    case nSupportedCloudConfigurations.WebDav:
                    case nSupportedCloudConfigurations.CloudMe:
                    case nSupportedCloudConfigurations.HiDrive:
                    case nSupportedCloudConfigurations.FTP:
                    case nSupportedCloudConfigurations.SharepointOnline:
                        // This replaces loginSession, so the caller receives the GUID created by
                        // the direct login, not the one made above.
                        loginSession = this.DirectLoginWithUserNamePassword(cloud, url, cred1, cred2);
                        break;
                    default:
                        throw new Exception("No support");
                }
                // Only the OAuth cases fill result: the address to approve at, or a working token
                // whose storage is kept under the session ID at once.
                loginSession.RediectUrl = result.AuthCallbackUrl;
                // Set to SUCCESS whether or not a token came back; failures surface as exceptions
                // instead.
                loginSession.Result = LoginResultCode.SUCCESS;
                if (result.token != null)
                {
                    var objStorage = new CloudStorage();
                    objStorage.Open(objStorage.GetCloudConfiguration(cloud), result.token);
                    _dictStorage.Add(loginSession.SessionID, new SessionData() { Storage = objStorage, SessionStartedTime = DateTime.Now });
                }
            }
            catch (Exception)
            {
                throw;
            }

            return loginSession;
        }

        /// <summary>
        /// Rebuilds a session from a stored token without a browser step and keeps it under
        /// clientId. Any failure while opening returns false and stores nothing.
        /// </summary>
        public bool WebLoginWithToken(nSupportedCloudConfigurations cloud, string cred1, string cred2, string key, string Secrect, string clientId)
        {
            var sessionData = new SessionData();
            try
            {
                ICloudStorageAccessToken token = null;
                switch (cloud)
                {
                    case nSupportedCloudConfigurations.Evernote:
                        // 创建打开文件系统所需要的 token

                        // Evernote does not support refresh token, just reuse refresh token param to indicate ShardId
                        var configEvernote = EvernoteConfiguration.GetStandardConfiguration();
                        var tokenEvernote = new EvernoteToken(cred1, cred2, new EvernoteBaseTokenInformation() { ConsumerKey = key, ConsumerSecret = Secrect });

                        sessionData.Storage = new CloudStorage();
                        sessionData.Storage.Open(configEvernote, tokenEvernote);

                        break;
                    case nSupportedCloudConfigurations.BoxV2:
                        var config = Box2Configuration.GetStandardConfiguration();

                        // cred2 is passed in as the refresh token and cred1 is not read for this
                        // kind. ExchangeRefreshTokenForAccessToken returns the token that Open
                        // then uses.
                        var expiredToken = new Box2Token("test", cred2);
                        token = Box2StorageProviderTools.ExchangeRefreshTokenForAccessToken(config, expiredToken, key, Secrect);

                        sessionData.Storage = new CloudStorage();
                        sessionData.Storage.Open(config, token);

                        break;
                    default:
                        throw new Exception("No support");
                }
            }
            catch (Exception)
            {
                return false;
            }


            // A clientId already in use gets the session opened now in place of the earlier one.
            sessionData.AppKey = key;
            sessionData.AppSecrect = Secrect;

            // SessionID matches the dictionary key, so the stored entry can report its own ID.
            sessionData.SessionID = clientId;
            _dictStorage[clientId] = sessionData;

            return true;
        }

        /// <summary>
        /// First half of a two-call web sign-in. The returned AuthSession carries the kind, key and
        /// secret that CompleteWebLogin needs. Errors are not thrown: ResultCode becomes FAILED and
        /// the session is still returned.
        /// </summary>
        public AuthSession WebLogin(nSupportedCloudConfigurations cloud, string url, string cred1, string cred2, string key, string Secrect, string callbackUrl)
        {
            var authSession = new AuthSession();

            // Preset to SUCCESS; only the catch below changes it.
            authSession.ResultCode = AuthResultCode.SUCCESS;
            authSession.AppKey = key;
            authSession.AppSecrect = Secrect;
            authSession.CloudApp = cloud;
            try
            {
                var oAuthProcessResult = new oAuthProcessResult();
                switch (cloud)
                {
                    case nSupportedCloudConfigurations.Evernote:
                        oAuthProcessResult = this._oAuthProcessManager.EvernoteWebLogin(cred1, cred2, key, Secrect, callbackUrl);
                        // The request token travels with the session because CompleteWebLogin
                        // passes it to the Evernote token exchange.
                        authSession.EvenoteRequestToken = oAuthProcessResult.evernoteRequestToken;
                        authSession.RediectUrl = oAuthProcessResult.AuthCallbackUrl;
                        break;
                    case nSupportedCloudConfigurations.BoxV2:
                        oAuthProcessResult = this._oAuthProcessManager.BoxWebAuth(cred1, cred2, key, Secrect, callbackUrl);
                        authSession.RediectUrl = oAuthProcessResult.AuthCallbackUrl;
                        break;
                    default:
                        throw new Exception("No support");
                }
            }
            catch (Exception)
            {
                authSession.ResultCode = AuthResultCode.FAILED;
            }

            return authSession;
        }

        /// <summary>
        /// Second half of the web sign-in: trades code for an access token using the key and secret
        /// saved in session, plus the request token for Evernote, then opens the storage. The
        /// storage comes back in the result and is not added to this broker's sessions. For BoxV2
        /// the access and refresh tokens are returned too, and the refresh token can later reopen
        /// the session through WebLoginWithToken.
        /// </summary>
        public AuthSessionResult CompleteWebLogin(AuthSession session, String code)
        {
            var authResult = new AuthSessionResult();
            authResult.ResultCode = AuthResultCode.SUCCESS;
            try
            {
                switch (session.CloudApp)
                {
                    case nSupportedCloudConfigurations.Evernote:

                        var configEvernote = EvernoteConfiguration.GetStandardConfiguration();
                        var tokenEvernote = EvernoteStorageProviderTools.ExchangeEvernoteRequestTokenIntoAccessToken(configEvernote, session.AppKey, session.AppSecrect, code, session.EvenoteRequestToken);

                        authResult.Storage = new CloudStorage();
                        authResult.Storage.Open(configEvernote, tokenEvernote);

                        return authResult;

                    case nSupportedCloudConfigurations.BoxV2:
                        var config = Box2Configuration.GetStandardConfiguration();

                        var authCodeToken = new Box2AuthCode() { Code = code };
                        var token = Box2StorageProviderTools.ExchangeAuthCodeForAccessToken(config, authCodeToken, session.AppKey, session.AppSecrect);

                        authResult.Storage = new CloudStorage();
                        authResult.Storage.Open(config, token);
                        authResult.Token = token.AccessToken;
                        authResult.RefreshToken = token.RefreshToken;
                        return authResult;
                    default:
                        throw new Exception("No support");
                }
            }
            catch (Exception)
            {
                // Any failure, an unsupported kind included, is reported through ResultCode rather
                // than as an exception.
                authResult.ResultCode = AuthResultCode.FAILED;
            }

            return authResult;
        }

        /// <summary>
        /// Looks in this broker's sessions, then in the remote sign-ins (whose storage is null until
        /// the user has approved). Returns null when clientId is unknown; a null clientId makes
        /// TryGetValue throw.
        /// </summary>
        public CloudStorage GetCloudStorage(string clientId)
        {
            SessionData sessionData;
            // An entry stored as null is passed over as if it were missing.
            if (_dictStorage.TryGetValue(clientId, out sessionData) && sessionData != null)
            {
                return sessionData.Storage;
            }

            return _oAuthProcessManager.GetStorageBySession(clientId);
        }
    }
}
