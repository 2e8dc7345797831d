/*
 * Runs OAuth sign-in for Box, Dropbox, Evernote, Google Drive and OneDrive. Each entry point first
 * tries the caller's saved token, either by refreshing it or by opening a storage with it, and
 * returns that token if it works; otherwise it returns an authorization URL for the user to visit.
 * The Begin* methods also start a provider-specific process that waits for the callback on a local
 * port, and they register it in oAuthProcessDict under the caller's session id. BoxWebAuth and
 * EvernoteWebLogin register nothing and leave the callback to the caller. A background thread
 * started by the constructor sweeps that dictionary every five seconds, disposing and removing
 * sessions that failed or timed out, while callers poll CompleteProcess or GetStorageBySession
 * with the same session id.
 */
using System;
using System.Collections.Generic;using System.Collections.Specialized;using System.Text;using System.Threading;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;using AppLimit.CloudComputing.SharpBox.StorageProvider.API;using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
namespace AppLimit.CloudComputing.SharpBox
{
    public class OAuth2ProcessManager
    {
        private const int c_UserConfirmTimeOut = 30; //如果在这个时间后没有收到callback消息，则认为session start消息失败
        /// <summary>
        /// Also in seconds: 86400 seconds is 24 hours, counted from the process's StartedTime, the
        /// same clock the 30-second limit uses.
        /// </summary>
        private const int c_SessionTimeOut = 86400;//如果在这个时间后，session没有成功建立，则认为session 失败
        /// <summary>
        /// _processMonitor is started once in the constructor and is never joined; _cancelMonitor
        /// is read only at the top of each pass, so setting it ends the loop after the current pass
        /// and its five-second sleep.
        /// </summary>
        private Thread _processMonitor;
        private bool _cancelMonitor;
        /// <summary>
        /// Maps the caller's session id to its running process; the dictionary object itself is the
        /// lock used by the sweep, the Begin* methods and the lookups, so outside code that changes
        /// it should lock it as well.
        /// </summary>
        public Dictionary<String, IOAuth2Process> oAuthProcessDict = new Dictionary<string, IOAuth2Process>();

        public OAuth2ProcessManager()
        {
            // The monitor is a background thread, so it does not keep the application alive, and
            // it is named AuthCallbackServer.
            _processMonitor = new Thread(
                  () =>
                  {
                      while (!_cancelMonitor)
                      {
                          // One failed pass is dropped, not the monitor: the next pass runs as usual.
                          try
                          {
                              // The lock is held for the whole pass, so Begin* registrations and
                              // CompleteProcess lookups wait until the sweep has removed every
                              // entry it picked.
                              lock (oAuthProcessDict)
                              {
                                  // Keys are gathered here and removed only after the foreach,
                                  // because removing entries from a Dictionary while enumerating
                                  // it throws InvalidOperationException.
                                  List<string> keylist = new List<string>();
                                  foreach (var item in oAuthProcessDict)
                                  {
                                      var p = item.Value;
                                      // Only four statuses are acted on; an entry in any other
                                      // status stays untouched until a later pass finds it in one
                                      // of these.
                                      if (p.Status == OAuth2ProcessStatus.waitforUserConfirmed)
                                      {
                                          // The limit is in milliseconds: 30 * 1000 = 30000, so a
                                          // session still waiting for the user 30 seconds after it
                                          // started is disposed and dropped.
                                          if ((DateTime.Now - item.Value.StartedTime).TotalMilliseconds > c_UserConfirmTimeOut * 1000)
                                          {
                                              LogManager.Log(String.Format("Session Confirmed Timeout:session id:{0}", p.SessionID));
                                              p.Dispose();
                                              keylist.Add(item.Key);
                                          }
                                      }
                                      // Listener and parsing errors are removed on the very next
                                      // pass, with no grace period, so CompleteProcess has about
                                      // one sweep interval (up to 5 seconds) to report them before
                                      // the id becomes unknown and it returns null.
                                      if (p.Status == OAuth2ProcessStatus.errorParseCallbackData)
                                      {
                                          LogManager.Log(String.Format("Session error when parsing callback data:session id:{0}", p.SessionID));
                                          p.Dispose();
                                          keylist.Add(item.Key);
                                      }
                                      if (p.Status == OAuth2ProcessStatus.errorStartCallbackMonitor)
                                      {
                                          LogManager.Log(String.Format("Session error when start callback monitor:session id:{0}", p.SessionID));
                                          p.Dispose();
                                          keylist.Add(item.Key);
                                      }
                                      if (p.Status == OAuth2ProcessStatus.userConfirmed)
                                      {
                                          // 86400 * 1000 = 86,400,000 ms, so a confirmed session
                                          // is disposed 24 hours after it started. Reading its
                                          // token through CompleteProcess does not remove it, so
                                          // until then it stays in the dictionary.
                                          if ((DateTime.Now - item.Value.StartedTime).TotalMilliseconds > c_SessionTimeOut * 1000)
                                          {
                                              LogManager.Log(String.Format("Timeout:session id:{0}", p.SessionID));
                                              p.Dispose();
                                              keylist.Add(item.Key);
                                          }
                                      }
                                  }
                                  foreach (var item in keylist)
                                  {
                                      oAuthProcessDict.Remove(item);
                                  }
                              }
                          }
                          catch { }
                          // The sleep runs after the lock is released, so other threads can use
                          // the dictionary between passes.
                          Thread.Sleep(5000); // monitor process defunct every 5s                            
                      }
                  })
            { Name = "AuthCallbackServer", IsBackground = true };
            _processMonitor.Start();
        }
        /// <summary>
        /// The finalizer sets the stop flag and disposes every process still registered. The sweep
        /// thread only notices the flag at its next check.
        /// </summary>
        ~OAuth2ProcessManager()
        {
            _cancelMonitor = true;
            foreach (var item in oAuthProcessDict)
            {
                item.Value.Dispose();
            }

        }

        /// <summary>
        /// Box sign-in with no local listener. A token built from the saved pair is refreshed
        /// first; on success the refreshed token is returned. Otherwise only an authorization URL
        /// is returned, whose redirect is callbackUrl, and the caller has to receive the code
        /// itself. An invalid key or secret is thrown to the caller, whether it is caught by the
        /// first check or reported by the refresh; any other refresh failure falls through to a new
        /// login.
        /// </summary>
        public oAuthProcessResult BoxWebAuth(String token, String refreshToken, String key, String secrect, string callbackUrl)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");

            Box2Configuration tConfig = Box2Configuration.GetStandardConfiguration();            
            Box2Token ctoken = null;
            // If the Box2Token constructor rejects the saved values, the exception is dropped and
            // ctoken stays null, which goes straight to the login URL.
            try
            {
                ctoken = new Box2Token(token, refreshToken);
            }
            catch
            {
            }
            if (ctoken!=null)
            {
                //use refreshToken to get token
                try
                {
                    // The result of the exchange replaces the saved token, so the caller should
                    // store the returned token rather than the values it passed in.
                    ctoken = Box2StorageProviderTools.ExchangeRefreshTokenForAccessToken(tConfig, ctoken, key, secrect);
                }
                catch (Exception ex)
                {
                    if (ex is SharpBoxException && ((SharpBoxException)ex).ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                        throw;
                    ctoken = null;
                }
            }
            if (ctoken != null)
            {
                return new oAuthProcessResult()
                {
                    token = ctoken
                };
            }
            // A null or malformed callbackUrl throws here, but only on the path that needs a new
            // login.
            tConfig.AuthorizationCallBack = new Uri(callbackUrl);
            string authorizationUrl = Box2StorageProviderTools.GetBox2AuthorizationUrl(tConfig, key, "");
            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl
            };
        }
        /// <summary>
        /// Dropbox sign-in. refreshToken is never used: the saved access token is tested as it is.
        /// If that test fails, a DropBoxAuth2Process is started to wait for the callback and is
        /// registered under sessionId.
        /// </summary>
        public oAuthProcessResult BeginDropBoxAuthProcess(string sessionId, String token, String refreshToken, String key, String secrect)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");           
            var tConfig = DropBoxConfiguration.GetStandardConfiguration();
            // The port in this callback address must match the 50733 passed to Start below, so
            // that the redirect reaches the listener the process opens.
            tConfig.AuthorizationCallBack = new Uri("https://" + GenericHelper.GetLocalIP() + ":50733");
            // The key and secret travel with the token because the Dropbox session needs them.
            var tcommonToken = new DropBoxToken(token, null, new DropBoxBaseTokenInformation { ConsumerKey = key, ConsumerSecret = secrect });
            CloudStorage tStorage = new CloudStorage();
            try
            {
                // Open and a look at the root are used only to test whether the token still works
                // (Open alone sends nothing to Dropbox). The result is thrown away and the storage
                // is closed in finally either way.
                var tResp = (DropBoxToken)tStorage.Open(tConfig, tcommonToken);                
                tStorage.GetRoot();
            }
            catch (Exception)
            {
                tcommonToken = null;// accesstoken failed,clear tcommonToken
            }
            finally
            {
                tStorage.Close();
            }
            if (tcommonToken != null)
            {
                return new oAuthProcessResult()
                {
                    token = tcommonToken
                };
            }
            // The authorization URL is built from tConfig, so it carries the local callback
            // address set above.
            string authorizationUrl = DropBoxStorageProviderTools.GetDropBoxAuthorizationUrl(tConfig, key, "");

            DropBoxAuth2Process dropBoxAuth2Process = new DropBoxAuth2Process() { SessionID = sessionId };
            dropBoxAuth2Process.Start(tConfig, 50733, key, secrect);
            // sessionId must not already be registered. Dictionary.Add throws ArgumentException on
            // a duplicate key, and by that point Start has already run.
            lock (oAuthProcessDict)
                oAuthProcessDict.Add(sessionId, dropBoxAuth2Process);
            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl
            };
        }
        /// <summary>
        /// Evernote sign-in with a local listener. Unlike the other flows, the request token is
        /// fetched before the saved token is tested, so even a call with a working saved token
        /// contacts Evernote first, and any exception from that call reaches the caller.
        /// </summary>
        public oAuthProcessResult BeginEvernoteAuthProcess(string sessionId, String token, String refreshToken, String key, String secrect)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");
            // The same free port goes into the callback URI and into Start, so the address the
            // user is sent back to reaches this process's listener.
            int unusedPort = GenericHelper.GetUnusedPort();
            var tConfig = EvernoteConfiguration.GetStandardConfiguration();
            tConfig.AuthorizationCallBack = new Uri("https://" + GenericHelper.GetLocalIP() + ":" + unusedPort);
            EvernoteRequestToken evernoteRequestToken = null;
            try
            {
                evernoteRequestToken = EvernoteStorageProviderTools.GetEvernoteRequestToken(tConfig, key, secrect);
            }
            catch (SharpBoxException)
            {
                throw;
            }
            // The saved token carries the consumer key and secret, which the Evernote session is
            // given together with it.
            var tcommonToken = new EvernoteToken(token, refreshToken, new EvernoteBaseTokenInformation { ConsumerKey = key, ConsumerSecret = secrect });

            CloudStorage tStorage1 = new CloudStorage();
            try
            {
                // Only Open is used as the test here, with no further request as in the Dropbox
                // check; any exception from it discards the saved token.
                var tResp = (EvernoteToken)tStorage1.Open(tConfig, tcommonToken);
            }
            catch (Exception)
            {
                tcommonToken = null;// accesstoken failed,clear tcommonToken
            }
            finally
            {
                tStorage1.Close();
            }
            if (tcommonToken != null)
            {
                return new oAuthProcessResult()
                {
                    token = tcommonToken
                };
            }

            // The request token from the first step is used both in the authorization URL and,
            // below, in the process's Start.
            string authorizationUrl = EvernoteStorageProviderTools.GetEvernoteAuthorizationUrl(tConfig, evernoteRequestToken);

            EvernoteAuth2Process process = new EvernoteAuth2Process() { SessionID = sessionId };
            process.Start(tConfig, unusedPort, key, secrect, evernoteRequestToken);
            lock (oAuthProcessDict)
                oAuthProcessDict.Add(sessionId, process);

            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl
            };
        }
        /// <summary>
        /// Follows the same steps as BeginEvernoteAuthProcess, but the redirect is the caller's
        /// callbackUrl and no process is started or registered. The request token is returned in
        /// the result, so the caller, which handles the redirect itself, still has it.
        /// </summary>
        public oAuthProcessResult EvernoteWebLogin(String token, String refreshToken, String key, String secrect, string callbackUrl)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");
            var tConfig = EvernoteConfiguration.GetStandardConfiguration();            
            tConfig.AuthorizationCallBack = new Uri(callbackUrl);
            EvernoteRequestToken evernoteRequestToken = null;
            try
            {
                evernoteRequestToken = EvernoteStorageProviderTools.GetEvernoteRequestToken(tConfig, key, secrect);
            }
            catch (SharpBoxException)
            {
                throw;
            }
            var tcommonToken = new EvernoteToken(token, refreshToken, new EvernoteBaseTokenInformation { ConsumerKey = key, ConsumerSecret = secrect });
            CloudStorage tStorage1 = new CloudStorage();
            try
            {
                var tResp = (EvernoteToken)tStorage1.Open(tConfig, tcommonToken);
            }
            catch (Exception)
            {
                tcommonToken = null;// accesstoken failed,clear tcommonToken
            }
            finally
            {
                tStorage1.Close();
            }
            if (tcommonToken != null)
            {
                return new oAuthProcessResult()
                {
                    token = tcommonToken
                };
            }
            string authorizationUrl = EvernoteStorageProviderTools.GetEvernoteAuthorizationUrl(tConfig, evernoteRequestToken);
            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl,
                evernoteRequestToken = evernoteRequestToken
            };
        }
        /// <summary>
        /// Google Drive sign-in. A refresh that works returns at once, without choosing a port or
        /// starting a listener. Otherwise a free port is chosen, used as the redirect, and a
        /// GoogleDriveAuth2Process listening on it is registered under sessionId.
        /// </summary>
        public oAuthProcessResult BeginGoogleDriveAuthProcess(string sessionId, String token, String refreshToken, String key, String secrect)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");

            var tConfig = GoogleDriveConfiguration.GetStandardConfiguration();            
            // Without a saved access token there is nothing to refresh; otherwise the refresh is
            // always attempted and only a failed refresh leads to a new login.
            var tcommonToken = string.IsNullOrEmpty(token) ? null : new GoogleDriveToken(token,refreshToken);
            if (tcommonToken != null)
            {
                //use refreshToken to get token
                try
                {
                    // The refreshed token replaces the saved one in the result, and on that path
                    // no session is registered.
                    tcommonToken = GoogleDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(tConfig, key, secrect, tcommonToken);
                }
                catch (Exception ex)
                {
                    if (ex is SharpBoxException && ((SharpBoxException)ex).ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                        throw;
                    tcommonToken = null;
                }
            }
            if (tcommonToken != null)
            {
                return new oAuthProcessResult()
                {
                    token = tcommonToken
                };
            }

            // The port is chosen only on the new-login path, and the same number is used for the
            // redirect and for the listener's Start.
            int unusedPort = GenericHelper.GetUnusedPort();
            tConfig.AuthorizationCallBack = new Uri("https://" + GenericHelper.GetLocalIP() + ":" + unusedPort); 
            string authorizationUrl = GoogleDriveStorageProviderTools.GetGoogleDriveAuthorizationUrl(tConfig, key, "");
            GoogleDriveAuth2Process process = new GoogleDriveAuth2Process() { SessionID = sessionId };
            process.Start(tConfig, unusedPort, key, secrect);
            lock (oAuthProcessDict)
                oAuthProcessDict.Add(sessionId, process);
            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl
            };
        }
        /// <summary>
        /// OneDrive sign-in, with the same steps as the Google Drive flow. An empty token skips the
        /// refresh, an invalid key or secret reported by the refresh is rethrown, and any other
        /// refresh failure leads to a new login on a freshly chosen free port.
        /// </summary>
        public oAuthProcessResult BeginOneDriveAuthProcess(string sessionId, String token, String refreshToken, String key, String secrect)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(secrect))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret, "");
            var tConfig = OneDriveConfiguration.GetStandardConfiguration();            
            var tcommonToken = string.IsNullOrEmpty(token) ? null : new OneDriveToken(token, refreshToken);
            if (tcommonToken != null)
            {
                //use refreshToken to get token
                try
                {
                    tcommonToken = OneDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(tConfig, key, secrect, tcommonToken);
                }
                catch (Exception ex)
                {
                    if (ex is SharpBoxException && ((SharpBoxException)ex).ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                        throw;
                    tcommonToken = null;
                }
            }
            if (tcommonToken != null)
            {
                return new oAuthProcessResult()
                {
                    token = tcommonToken
                };
            }
            int unusedPort = GenericHelper.GetUnusedPort();
            tConfig.AuthorizationCallBack = new Uri("https://" + GenericHelper.GetLocalIP() + ":" + unusedPort);
            string authorizationUrl = OneDriveStorageProviderTools.GetOneDriveAuthorizationUrl(tConfig, key, "", "");
            OneDriveAuth2Process process = new OneDriveAuth2Process() { SessionID = sessionId };
            // As with the other Begin* methods, Start runs before the Add, so a sessionId that is
            // already registered throws after the listener is up.
            process.Start(tConfig, unusedPort, key, secrect);
            lock (oAuthProcessDict)
                oAuthProcessDict.Add(sessionId, process);
            return new oAuthProcessResult()
            {
                token = null,
                AuthCallbackUrl = authorizationUrl
            };
        }
        /// <summary>
        /// Returns null for an id that is not registered, including one the monitor has already
        /// swept out. Otherwise it returns the process's Storage without checking the process's
        /// status.
        /// </summary>
        public CloudStorage GetStorageBySession(String sessionId)
        {
            lock (oAuthProcessDict)
            {
                if (!oAuthProcessDict.ContainsKey(sessionId))
                    return null;
                IOAuth2Process process;
                process = oAuthProcessDict[sessionId];
                return process.Storage;
            }
        }
        /// <summary>
        /// Meant to be polled with the id given to a Begin* call. It returns null when the id is
        /// unknown, either never registered or already removed by the monitor. Each error status
        /// listed becomes a SharpBoxException with its own code, and any other status returns
        /// process.Token. The entry is left in place, so the token can be read again until the
        /// monitor drops it.
        /// </summary>
        public ICloudStorageAccessToken CompleteProcess(String sessionId)
        {
            lock (oAuthProcessDict)
            {
                if (!oAuthProcessDict.ContainsKey(sessionId))
                    return null;
                IOAuth2Process process = oAuthProcessDict[sessionId];
                if (process.Status == OAuth2ProcessStatus.waitingUserConfirm)
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginWaitUserConfirmed, "");
                if (process.Status == OAuth2ProcessStatus.errorStartCallbackMonitor)
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginStartCallback, "");
                if (process.Status == OAuth2ProcessStatus.errorParseCallbackData)
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginParsingCallbackData, "");
                if (process.Status == OAuth2ProcessStatus.errorSessionTimeout)
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginSessionTimeOut, "");
                return process.Token;
            }
        }
    }
}
