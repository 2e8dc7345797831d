/*
 * Runs the local HTTPS callback listener for a Dropbox OAuth 2 sign-in. Start records the
 * configuration and app credentials and opens a listener on the given port on all network
 * interfaces. The first callback request then has its state checked and its code traded for an
 * access token, and the broker's success callback is raised. Whatever the outcome, the handler
 * stops the listener and opens a new CloudStorage with the configuration and the token it holds,
 * which may be null.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox;
using HttpServer;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox
{
  
 
    public class DropBoxAuth2Process : IOAuth2Process, IDisposable
    {
       

      /// <summary>
      /// Set only by a successful code exchange, and cleared again if any later step of the handler
      /// fails.
      /// </summary>
      private ICloudStorageAccessToken _token;
      private CloudStorage _storage;
      /// <summary>
      /// Stays null when Start was never called or failed before the listener was created, which
      /// Stop checks for.
      /// </summary>
      private SecureHttpListener _secureHttpListener;
      private DropBoxConfiguration _configuration;
      private String _AppKey;
      private String _AppSecret;
      public string SessionID { get; set; }
      public OAuth2ProcessStatus Status { get; set; }
      public DateTime StartedTime { get; set; }

      public ICloudStorageAccessToken Token
      {
          get {
                return _token; 
          }
      }

      public CloudStorage Storage
      {
            get { 
                
                return _storage; 
            }
            
      }
 
       

      #region Callback Monitor

      public void Start(ICloudStorageConfiguration configuration,int port, String AppKey, String AppSecret) 
      {
          StartedTime = DateTime.Now;
          Status = OAuth2ProcessStatus.waitforUserConfirmed;
          
          // The cast is outside the try, so a configuration of another type throws from Start
          // rather than setting an error status.
          _configuration = (DropBoxConfiguration)configuration;
          _AppKey = AppKey;
          _AppSecret = AppSecret;
          // Certificate or port failures are swallowed here, and callers learn of them only
          // through Status errorStartCallbackMonitor.
          try
          {
              X509Certificate2 certificate =new X509Certificate2(GenericHelper.GetHttpsCerificationPath(), GenericHelper.GetHttpsCerificationPassword());
              _secureHttpListener = (SecureHttpListener)HttpServer.HttpListener.Create(IPAddress.Any,port, certificate);
              _secureHttpListener.UseClientCertificate = true;
              _secureHttpListener.RequestReceived += _secureHttpListener_RequestReceived;
              _secureHttpListener.Start(5);
          }
          catch
          {
              Status = OAuth2ProcessStatus.errorStartCallbackMonitor;
          }
      }

      void _secureHttpListener_RequestReceived(object sender, RequestEventArgs e)
        {
           
            try
            {
                Status = OAuth2ProcessStatus.userConfirmed;
                String authcode=String.Empty;
                // Only a callback whose state equals the configured State has its code exchanged,
                // so an answer to a different request is rejected.
                if (_configuration.State ==HttpUtility.ParseQueryString(e.Context.Request.Uri.ToString()).Get("/?state"))
                {
                    authcode = HttpUtility.ParseQueryString(e.Context.Request.Uri.ToString()).Get("code");
                    _token = (DropBoxToken)DropBoxStorageProviderTools.ExchangeAuthCodeForAccessToken(_configuration, _AppKey, _AppSecret, authcode);
                }
                else
                {
                    // A state other than ours is a bad callback: the catch below reports it.
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorRemoteLoginParsingCallbackData);
                }

                // If this callback throws, the catch still sets errorParseCallbackData and clears
                // the token.
                if (AuthenticationBroker.OnRemoteAuthSucess != null)
                    AuthenticationBroker.OnRemoteAuthSucess();



            }
            catch
            {
                Status = OAuth2ProcessStatus.errorParseCallbackData;
                _token = null;
                
            }

            finally
            {
                // Stopping first limits the listener to one callback. Storage is then opened even
                // after a failure, with a null token.
                Stop();
               
                _storage = new CloudStorage();

                _storage.Open
                (
                    _configuration, 
                    _token
                );

           }

        }

        public void Stop()
        {
            if(_secureHttpListener != null)
                _secureHttpListener.Stop();
            
        }

        #endregion



      public void Dispose()
      {
          Stop();
      }
    }
}
