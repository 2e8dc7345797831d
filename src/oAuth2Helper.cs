using System;
using System.Net;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;
using AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive;
using AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Static helpers that return a provider token by refreshing a given one or running an
    /// interactive authorization. Each call blocks until that authorization ends.
    /// </summary>
    public class oAuth2Helper
    {
        #region Box

        /// <summary>
        /// Get BoxV2 token by Key and secret. It will invoke embeded Browser to authorize
        /// This method is synchronized. It will return only when the authorization is end( be success or failed).
        /// </summary>
        /// <param name="BoxKey">Box2 key</param>
        /// <param name="BoxSecret">Box2 secret</param>
        /// <param name="token">existing token will try to refreshed with this token, if it's null, it will get a new Box2Token</param>
        /// <param name="callbackMode"> use browser or embed Browser or customised callback</param>
        /// <param name="customoAuthCallback"> customised callback for authorization,ensure autoCallbackMode is Callback_Custom</param>
        /// <returns> return the available token, null if get it failed</returns>
        public static Box2Token RequestBoxToken(string BoxKey, string BoxSecret,
            Box2Token token = null,
            oAuthCallbackMode callbackMode = oAuthCallbackMode.Callback_Browser, oAuth2Callback customoAuthCallback = null)
        {
            LogManager.Log("***Enter***");
            LogManager.Log(String.Format("Parameters:BoxKey={0},BoxSecret={1},token={2},callbackMode={3},customoAuthCallback={4}", 
                BoxKey,"***",token,callbackMode,customoAuthCallback));
            
            // validate the parameter
            if (String.IsNullOrEmpty(BoxKey) || String.IsNullOrEmpty(BoxSecret))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret);
            }

            // Get default configuration
            var configuration = Box2Configuration.GetStandardConfiguration();

            // The callback handler assigns this captured local, so a token obtained inside the
            // lambda is the value returned at the end.
            Box2Token Box2Token = token;

            //If token and callback authorization url is not null,get the required data 
            if (Box2Token != null)
            {
                try
                {
                    // A wrong key or secret is rethrown because a new authorization would fail
                    // too. Any other refresh failure falls through to the interactive flow.
                    Box2Token = Box2StorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, token, BoxKey, BoxSecret);
                }
                catch (SharpBoxException se)
                {
                    // consumer key is wrong, don't clear token and get another url
                    if (se.ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                    {
                        throw;
                    }
                    Box2Token = null;
                }
                catch (Exception )
                {
                    Box2Token = null;
                }
            }

            if (Box2Token == null)
            {
                //Get port at runtime,to run multi providers synchronously
                var port = GenericHelper.GetUnusedPort();
                // A fresh free port per call lets several providers authorize at once. It is set
                // before both the URL and the listener are built from this configuration.
                configuration.AuthorizationCallBack = new Uri("http://localhost:" + port.ToString());
                // get authorization url
                string authorizationUrl = Box2StorageProviderTools.GetBox2AuthorizationUrl(configuration,
                    BoxKey,
                    "");

                // default use browser for authorization
                oAuth2Callback authorizationCallback = null;

                //Check if it's customized portal or not
                if (callbackMode == oAuthCallbackMode.Callback_Browser)
                {
                    authorizationCallback = new BrowserAuthCallback();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    authorizationCallback = new AuthCallbackForm { CallbackUrl = configuration.AuthorizationCallBack.ToString() };
                }
                else
                {
                    authorizationCallback = customoAuthCallback;
                }

                // Custom mode without a customoAuthCallback ends here.
                if (authorizationCallback == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation);
                }

                // Returns false only for ignored requests such as the favicon, and true for every
                // handled callback, whether or not the exchange succeeded.
                AuthCallbackServer.ContextHandler contextHandler = (context) =>
                {
                    // ignore requests which are not the authorization callback
                    if (IgnoreContext(context))
                    {
                        return false;
                    }
                    try
                    {
                        
                        // 1. parse the query string from authorization callback
                        string queryString=context.Request.RawUrl;
                        string query;
                        // RawUrl is normally a path such as "/?code=..", used as is; an absolute
                        // form is parsed and only its query is kept.
                        if (queryString.StartsWith("/"))
                        {
                            query =  queryString;
                        }
                        else
                        {
                            Uri uri = new Uri(queryString);
                            query = uri.Query;
                        }
                        // 2.retrieve the authorization code
                        Box2AuthCode authCode = Box2StorageProviderTools.RetriveBox2AuthCode(configuration, query);

                        // 3.exchange the authorization code into access token
                        Box2Token = Box2StorageProviderTools.ExchangeAuthCodeForAccessToken(configuration, authCode, BoxKey, BoxSecret);

                        authorizationCallback.OnAuthSuccess();
                    }
                    catch
                    {
                        // for custom browser, these code are meaningless
                        authorizationCallback.OnAuthFailed();
                    }
                    return true;
                };


                // The listener is created before the browser opens, so it is already listening
                // when the redirect arrives.
                AuthCallbackServer CallbackServer = AuthCallbackServer.Create(configuration.AuthorizationCallBack.ToString(), contextHandler);

                // invoke the authorization callback
                authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));

                // wait until user terminated the authorization process
                authorizationCallback.EndAuthCallabck();
                // Disposed only after EndAuthCallabck returns, so the listener lives for the whole
                // user interaction.
                CallbackServer.Dispose();

            }
            // Null when no callback arrived or the code exchange failed.
            return Box2Token;
        }
        #endregion

        #region DropBox

        /// <summary>
        /// Try to get DropBox token without customised scope and state
        /// </summary>
        /// <param name="DropBoxKey"></param>
        /// <param name="DropBoxSecrect"></param>
        /// <param name="token"></param>
        /// <param name="callbackMode"></param>
        /// <param name="customoAuthCallback"></param>
        /// <returns></returns>
        public static DropBoxToken RequestDropBoxToken2(string DropBoxKey, string DropBoxSecrect, string Port,
            DropBoxToken token = null,
            oAuthCallbackMode callbackMode = oAuthCallbackMode.Callback_Browser, oAuth2Callback customoAuthCallback = null)
        {
            LogManager.Log("***Enter***");
            LogManager.Log(String.Format("Parameters:DropBoxKey={0},DropBoxSecrect={1},token={2},callbackMode={3},customoAuthCallback={4}",
                DropBoxKey, "***", token, callbackMode, customoAuthCallback));

            // validate the parameter
            if (String.IsNullOrEmpty(DropBoxKey) || String.IsNullOrEmpty(DropBoxSecrect))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret);
            }

            var DropboxConfiguration = DropBoxConfiguration.GetStandardConfiguration();
            // Unlike the other providers the port comes from the caller, so it must be free and
            // match the redirect registered for the key.
            DropboxConfiguration.AuthorizationCallBack = new Uri("http://localhost:" + Port);

            DropBoxToken DropboxToken = token;

            // A given token is returned unchanged; it is neither refreshed nor checked.
            if (DropboxToken == null)
            {
                string authorizationUrl = DropBoxStorageProviderTools.GetDropBoxAuthorizationUrl(DropboxConfiguration, DropBoxKey, "");


                oAuth2Callback authorizationCallback = null;

                //Check if it's customized portal or not
                if (callbackMode == oAuthCallbackMode.Callback_Browser)
                {
                    authorizationCallback = new BrowserAuthCallback();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    authorizationCallback = new AuthCallbackForm { CallbackUrl = DropboxConfiguration.AuthorizationCallBack.ToString() };
                }
                else
                {
                    authorizationCallback = customoAuthCallback;
                }

                if (authorizationCallback == null)
                {
                    throw new Exception("please specify a auth callback");
                }

                AuthCallbackServer CallbackServer = AuthCallbackServer.Create(DropboxConfiguration.AuthorizationCallBack.ToString(), (context) =>
                {
                    // ignore requests which are not the authorization callback
                    if (IgnoreContext(context))
                    {
                        return false;
                    }
                    try
                    {

                        string authCode = "";

                        // ParseQueryString strips only a leading '?', so "/?state=abc&code=xyz"
                        // yields the keys "/?state" and "code". The state must therefore be the
                        // first parameter.
                        if (DropboxConfiguration.State == HttpUtility
                            .ParseQueryString(context.Request.RawUrl).Get("/?state"))
                        {
                            // 2.retrieve the verifier and token
                            authCode = HttpUtility.ParseQueryString(context.Request.RawUrl).Get("code");

                            // 3.exchang the access token
                            DropboxToken = (DropBoxToken)DropBoxStorageProviderTools
                                .ExchangeAuthCodeForAccessToken(DropboxConfiguration, DropBoxKey, DropBoxSecrect, authCode);
                        }
                        else
                        {
                            // A state other than ours is a bad callback: the catch below reports it.
                            throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken);
                        }

                        authorizationCallback.OnAuthSuccess();
                    }
                    catch
                    {
                        // for custom browser, these code are meaningless
                        authorizationCallback.OnAuthFailed();
                    }
                    return true;
                });

                // invoke the authorization form
                authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));

                // wait until user terminate the authorization process
                authorizationCallback.EndAuthCallabck();
                CallbackServer.Dispose();
            }
            return DropboxToken;
        }
        #endregion

        #region Evernote

        public static EvernoteToken RequestEvernoteToken(string EvernoteKey, string EvernoteSecrect,
            EvernoteToken token = null,
            oAuthCallbackMode callbackMode = oAuthCallbackMode.Callback_EmbedBrowser, oAuth2Callback customoAuthCallback = null)
        {
            LogManager.Log("***Enter***");
            LogManager.Log(String.Format("Parameters:EvernoteKey={0},EvernoteSecrect={1},token={2},callbackMode={3},customoAuthCallback={4}",
                EvernoteKey, "***", token, callbackMode, customoAuthCallback));

            // validate the parameter
            if (String.IsNullOrEmpty(EvernoteKey) || String.IsNullOrEmpty(EvernoteSecrect))
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret);
            }

            var evernoteConfiguration = EvernoteConfiguration.GetStandardConfiguration();
            //Get port at runtime,to run multi providers synchronously
            var port = GenericHelper.GetUnusedPort();
            evernoteConfiguration.AuthorizationCallBack = new System.Uri("http://localhost:" + port.ToString());
            

            EvernoteRequestToken requestToken;
            try
            {
                // Fetched before the given token is tried, so this request is made even when that
                // token turns out to be valid.
                requestToken = EvernoteStorageProviderTools.GetEvernoteRequestToken(evernoteConfiguration, EvernoteKey, EvernoteSecrect);
            }
            catch (SharpBoxException)
            {
                throw;
            }

            EvernoteToken evernoteToken = token;
            if (evernoteToken != null)
            {
                //use token to try to login
                var storage = new CloudStorage();

                try
                {
                    // Opening storage is the validity check; any failure discards the token and
                    // starts a new authorization, and Close runs either way.
                    storage.Open(evernoteConfiguration, evernoteToken);
                }
                //if failed not exit 
                catch (Exception)
                {
                    evernoteToken = null;
                }
                finally
                {
                    storage.Close();
                }
               
            }

            if (evernoteToken == null)
            {
                //Get Evernote authorization url
                string authorizationUrl = EvernoteStorageProviderTools.GetEvernoteAuthorizationUrl(evernoteConfiguration, requestToken);
                string oauthVerifier = "";
                //default use browser authorization
                oAuth2Callback authorizationCallback = null;
                if (callbackMode == oAuthCallbackMode.Callback_Browser)
                {
                    authorizationCallback = new BrowserAuthCallback();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    authorizationCallback = new AuthCallbackForm { CallbackUrl = evernoteConfiguration.AuthorizationCallBack.ToString() };
                }
                else
                {
                    authorizationCallback = customoAuthCallback;
                }

                if (authorizationCallback == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation);
                }
                if (callbackMode != oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    AuthCallbackServer CallbackServer = AuthCallbackServer.Create(evernoteConfiguration.AuthorizationCallBack.ToString(), (context) =>
                    {
                        // evernoteToken is passed by ref from the captured local, so the token set
                        // in processEvernoteUrl is what this method returns.
                        return processEvernoteUrl(context.Request.RawUrl,
                            ref evernoteToken, evernoteConfiguration, authorizationCallback,
                            EvernoteKey, EvernoteSecrect, oauthVerifier, requestToken);
                    });

                    // invoke the authorization form
                    authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));

                    // wait until user terminate the authorization process
                    authorizationCallback.EndAuthCallabck();
                    CallbackServer.Dispose();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    // Always an AuthCallbackForm here, since this mode created one above.
                    AuthCallbackForm dlg = authorizationCallback as AuthCallbackForm;
                    AuthCallbackServer CallbackServer = AuthCallbackServer.Create(evernoteConfiguration.AuthorizationCallBack.ToString(), (context) =>
                    {
                        return processEvernoteUrl(context.Request.RawUrl,
                            ref evernoteToken, evernoteConfiguration, authorizationCallback,
                            EvernoteKey, EvernoteSecrect, oauthVerifier, requestToken);
                    });

                    // invoke the authorization form
                    dlg.BeginAuthCallback(new Uri(authorizationUrl));

                    // wait until user terminate the authorization process
                    dlg.EndAuthCallabck();
                    CallbackServer.Dispose();
                }
            }
            return evernoteToken;

        }

        /// <summary>
        /// Returns false only for an ignored URL, and true once a callback was handled, successful
        /// or not. On success it stores the access token through the ref parameter.
        /// </summary>
        private static bool processEvernoteUrl(string url,
            ref EvernoteToken evernoteToken,
            EvernoteConfiguration evernoteConfiguration,
            oAuth2Callback authorizationCallback,
            string EvernoteKey, string EvernoteSecrect,
            string oauthVerifier, EvernoteRequestToken requestToken)
        {
            if (IgnoreUrl(url))
            {
                return false;
            }
            try
            {

                // 2.retrieve the verifier and token
                oauthVerifier = EvernoteStorageProviderTools.RetriveEvernoteOauthVerifier(url);

                // 3.exchang the access token
                evernoteToken = EvernoteStorageProviderTools.ExchangeEvernoteRequestTokenIntoAccessToken(
                    evernoteConfiguration, EvernoteKey, EvernoteSecrect, oauthVerifier, requestToken);

                authorizationCallback.OnAuthSuccess();
            }
            catch
            {
                // for custom browser, these code are meaningless
                authorizationCallback.OnAuthFailed();
            }
            return true;
        }
        #endregion

        #region GoogleDrive
        /// <summary>
        /// Get Google Drive token by Key and secret. It will invoke embeded Browser to authorize
        /// This method is synchronized. It will return only when the authorization is end( be success or failed).
        /// </summary>
        /// <param name="GoogleDriveKey">Google Drive key</param>
        /// <param name="GoogleDriveSecrect">Google Drive secret</param>
        /// <param name="token">existing token will try to refreshed with this token, if it's null, it will get a new GoogleDriveToken</param>
        /// <param name="callbackMode"> use browser or embed Browser or customised callback</param>
        /// <param name="customoAuthCallback"> customised callback for authorization,ensure autoCallbackMode is Callback_Custom</param>
        /// <returns> return the available token, null if get it failed</returns>
        public static GoogleDriveToken RequestGoogleDriveToken(string GoogleDriveKey, string GoogleDriveSecrect,
            GoogleDriveToken token = null,
            oAuthCallbackMode callbackMode = oAuthCallbackMode.Callback_Browser, oAuth2Callback customoAuthCallback = null)
        {
            LogManager.Log("***Enter***");
            LogManager.Log(String.Format("Parameters:GoogleDriveKey={0},GoogleDriveSecrect={1},token={2},callbackMode={3},customoAuthCallback={4}",
                GoogleDriveKey, "***", token, callbackMode, customoAuthCallback));

            // validate the parameter
            if (String.IsNullOrEmpty(GoogleDriveKey) || String.IsNullOrEmpty(GoogleDriveSecrect))
            {
                throw new Exception("Invalid Key or  Secret");
            }

            // Get default configuration
            var configuration = GoogleDriveConfiguration.GetStandardConfiguration();

            GoogleDriveToken GoogleDriveToken = token;

            //If token and callback authorization url is not null,get the required data 
            if (GoogleDriveToken != null)
            {
                try
                {
                    GoogleDriveToken = GoogleDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, GoogleDriveKey, GoogleDriveSecrect, token);
                }
                catch (SharpBoxException se)
                {
                    // consumer key is wrong, don't clear token and get another url
                    if (se.ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                    {
                        throw;
                    }
                    GoogleDriveToken = null;
                }
                catch (Exception)
                {
                    GoogleDriveToken = null;
                }
            }

            if (GoogleDriveToken == null)
            {
                //Get port at runtime,to run multi providers synchronously
                var port = GenericHelper.GetUnusedPort();
                configuration.AuthorizationCallBack = new Uri("http://localhost:" + port.ToString());
                // get authorization url
                string authorizationUrl = GoogleDriveStorageProviderTools.GetGoogleDriveAuthorizationUrl(configuration,
                    GoogleDriveKey,
                    "");

                //Check if it's customized portal or not
                oAuth2Callback authorizationCallback = null;
                if (callbackMode == oAuthCallbackMode.Callback_Browser)
                {
                    authorizationCallback = new BrowserAuthCallback();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    authorizationCallback = new AuthCallbackForm { CallbackUrl = configuration.AuthorizationCallBack.ToString() };
                }
                else
                {
                    authorizationCallback = customoAuthCallback;
                }

                if (authorizationCallback == null)
                {
                    throw new Exception("please specify a auth callback");
                }

                AuthCallbackServer.ContextHandler contextHandler = (context) =>
                {
                    // ignore requests which are not the authorization callback
                    if (IgnoreContext(context))
                    {
                        return false;
                    }
                    try
                    {

                        string code = "";

                        // Same "/?state" key as for DropBox: the state is matched only when it is
                        // the first query parameter.
                        if (configuration.State ==
                            HttpUtility.ParseQueryString(context.Request.RawUrl).Get("/?state"))
                        {
                            // 2.retrieve the verifier and token
                            code = HttpUtility.ParseQueryString(context.Request.RawUrl).Get("code");

                            // 3.exchang the access token
                            GoogleDriveToken =
                                (GoogleDriveToken)
                                    GoogleDriveStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration,
                                        GoogleDriveKey, GoogleDriveSecrect, code);
                        }
                        else
                        {
                            // A state other than ours is a bad callback: the catch below reports it.
                            throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken);
                        }

                        authorizationCallback.OnAuthSuccess();
                    }
                    catch
                    {
                        // for custom browser, these code are meaningless
                        authorizationCallback.OnAuthFailed();
                    }
                    return true;
                };


                AuthCallbackServer CallbackServer = AuthCallbackServer.Create(configuration.AuthorizationCallBack.ToString(), contextHandler);

                // invoke the authorization callback
                authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));

                // wait until user terminated the authorization process
                authorizationCallback.EndAuthCallabck();
                CallbackServer.Dispose();

            }
            return GoogleDriveToken;
        }

        #endregion
        #region OneDrive

        /// <summary>
        /// Get OneDrive token by client id and secret. It will invoke embeded Browser to authorize
        /// This method is synchronized. It will return only when the authorization is end( be success or failed).
        /// </summary>
        /// <param name="ClientID">OneDrive client id</param>
        /// <param name="ClientSecret">OneDrive client secret</param>
        /// <param name="token">existing token will try to refreshed with this token, if it's null, it will get a new OneDriveToken</param>
        /// <param name="callbackMode"> use browser or embed Browser or customised callback</param>
        /// <param name="customoAuthCallback"> customised callback for authorization,ensure autoCallbackMode is Callback_Custom</param>
        /// <returns> return the available token, null if get it failed</returns>
        public static OneDriveToken RequestOneDriveToken(string ClientID, string ClientSecret,
            OneDriveToken token = null,
            oAuthCallbackMode callbackMode = oAuthCallbackMode.Callback_EmbedBrowser, oAuth2Callback customoAuthCallback = null)
        {
            LogManager.Log("***Enter***");
            // The client secret is left out of the log entirely.
            LogManager.Log(String.Format("Parameters:OneDrive Client ID={0},token={1},callbackMode={2},customoAuthCallback={3}",
                ClientID, token, callbackMode, customoAuthCallback));

            // validate the parameter
            if (String.IsNullOrEmpty(ClientID))
            {
                throw new Exception("Invalid Client ID");
            }

            // Get default configuration
            var configuration = OneDriveConfiguration.GetStandardConfiguration();

            OneDriveToken OneDriveToken = token;

            //If token and callback authorization url is not null,get the required data 
            if (OneDriveToken != null)
            {
                try
                {
                    OneDriveToken = OneDriveStorageProviderTools.ExchangeRefreshTokenForAccessToken(configuration, ClientID, ClientSecret, token);
                }
                catch (SharpBoxException se)
                {
                    // consumer key is wrong, don't clear token and get another url
                    if (se.ErrorCode == SharpBoxErrorCodes.ErrorInvalidConsumerKeyOrSecret)
                    {
                        throw;
                    }
                    OneDriveToken = null;
                }
                catch (Exception)
                {
                    OneDriveToken = null;
                }
            }

            if (OneDriveToken == null)
            {
                // get authorization url
                string redirectUri = OneDriveStorageProviderTools.GetDesktopRedirectUrl();
                // Remove the cache force login page show
                RemoveCookie();

                // Here the callback is the provider's desktop redirect URL, not a localhost port.
                configuration.AuthorizationCallBack = new Uri(redirectUri);

                string authorizationUrl = OneDriveStorageProviderTools.GetOneDriveAuthorizationUrl(configuration,
                    ClientID,
                    "","");


                //Check if it's customized portal or not
                oAuth2Callback authorizationCallback = null;
                if (callbackMode == oAuthCallbackMode.Callback_Browser)
                {
                    authorizationCallback = new BrowserAuthCallback();
                }
                else if (callbackMode == oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    authorizationCallback = new AuthCallbackForm();
                }
                else
                {
                    authorizationCallback = customoAuthCallback;
                }

                if (authorizationCallback == null)
                {
                    throw new Exception("please specify a auth callback");
                }

                // In embedded mode no listener is started; the form reports each navigated URI
                // through ProcessCallbackParameters instead.
                if(callbackMode==oAuthCallbackMode.Callback_EmbedBrowser)
                {
                    AuthCallbackForm dlg = authorizationCallback as AuthCallbackForm;
                    // Set before BeginAuthCallback so the form knows which navigation is the
                    // callback.
                    dlg.CallbackUrl = redirectUri;
                    dlg.ProcessCallbackParameters += (uri) =>
                    {
                        return processOneDriveUrl(uri.ToString(), redirectUri, ref OneDriveToken, configuration, authorizationCallback, ClientID, ClientSecret, redirectUri);
                    };
                    authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));
                    authorizationCallback.EndAuthCallabck();
                }
                else //Callback_Browser
                {
                    AuthCallbackServer CallbackServer = AuthCallbackServer.Create(redirectUri, (context) =>
                    {
                        return processOneDriveUrl(context.Request.RawUrl, redirectUri, ref OneDriveToken, configuration, authorizationCallback,ClientID,ClientSecret,redirectUri);
                    });

                    // invoke the authorization callback
                    authorizationCallback.BeginAuthCallback(new Uri(authorizationUrl));

                    // wait until user terminated the authorization process
                    authorizationCallback.EndAuthCallabck();
                    CallbackServer.Dispose();
                }
            }
            return OneDriveToken;
        }

        private static bool processOneDriveUrl(string url, string baseurl,
            ref OneDriveToken OneDriveToken,
            OneDriveConfiguration configuration,
            oAuth2Callback authorizationCallback,
            string ClientID, string ClientSecret,string redirectUri)
        {
            if (IgnoreUrl(url))
            {
                return false;
            }
            try
            {
                string code = "";

                // For a full URI the first key includes the path, so "state" is found only when it
                // is not the first parameter.
                if (configuration.State ==
                    HttpUtility.ParseQueryString(url).Get("state"))
                {
                    // Keeps only the text after '?', so "code" parses cleanly even when it comes
                    // first. Without a '?', IndexOf gives -1 and the whole string is kept.
                    url = url.Substring(url.IndexOf('?') + 1);
                    // 2.retrieve the verifier and token
                    code = HttpUtility.ParseQueryString(url).Get("code");

                    // 3.exchang the access token
                    OneDriveToken =
                        (OneDriveToken)
                            OneDriveStorageProviderTools.ExchangeAuthCodeForAccessToken(configuration,
                                ClientID, ClientSecret, code, redirectUri);
                }
                else
                {
                    // A state other than ours is a bad callback: the catch below reports it.
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotObtainToken);
                }

                authorizationCallback.OnAuthSuccess();
            }
            catch
            {
                // for custom browser, these code are meaningless
                authorizationCallback.OnAuthFailed();
            }
            return true;
        }

        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetOption(int hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        static unsafe void RemoveCookie()
        {
            // Option 81 with value 3 asks WinINet, as the local names say, not to persist cookies
            // for this process.
            int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;
            int optionValue = INTERNET_SUPPRESS_COOKIE_PERSIST;
            int* pOptionValue = &optionValue;
            bool returnValue = InternetSetOption(0,
                81, // INTERNET_OPTION_SUPPRESS_BEHAVIOR
                new IntPtr(pOptionValue),
                sizeof(int));
            //If the function fails, the return value is FALSE. To retrieve extended error information, 
            //call GetLastError------------------
            if (returnValue == false)
            {
                // A failure only shows a message; the authorization continues.
                MessageBox.Show("Something went wrong! Removing cookie fails.");
            }
        }
        #endregion
        #region Common

        /// <summary>
        /// An exception while reading the request counts as "not ignored", so the handler still
        /// processes it.
        /// </summary>
        private static bool IgnoreContext(System.Net.HttpListenerContext context)
        {
            try
            {
                if (IgnoreUrl(context.Request.RawUrl))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static bool IgnoreUrl(string url)
        {
            try
            {
                // Only a favicon request is ignored, in any letter case. A null URL throws, and
                // the catch returns false.
                if (url.ToLower() == "/favicon.ico")
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
