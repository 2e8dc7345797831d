namespace AppLimit.CloudComputing.SharpBox.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class IT_IT {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal IT_IT() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AppLimit.CloudComputing.SharpBox.Localization.IT-IT", typeof(IT_IT).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Il token e&apos; scaduto / Authorization Grant Expired.
        /// </summary>
        internal static string ErrorAuthTokenExpired {
            get {
                return ResourceManager.GetString("ErrorAuthTokenExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Il token non è valorizzato come previsto / Authorization Token Missing.
        /// </summary>
        internal static string ErrorAuthTokenMissing {
            get {
                return ResourceManager.GetString("ErrorAuthTokenMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Impossibile comunicare con il servizio di storage / Cannot contact storage server.
        /// </summary>
        internal static string ErrorCouldNotContactStorageService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactStorageService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Impossibile comunicare con il servizio WebDav / Cannot contact WebDav server.
        /// </summary>
        internal static string ErrorCouldNotContactWebDavService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactWebDavService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Impossibile ottenere la parola chiave / Could not get token information.
        /// </summary>
        internal static string ErrorCouldNotObtainToken {
            get {
                return ResourceManager.GetString("ErrorCouldNotObtainToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Impossibile aprire il connettore / Could not open provider.
        /// </summary>
        internal static string ErrorCouldNotOpenProvider {
            get {
                return ResourceManager.GetString("ErrorCouldNotOpenProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Il tipo di file non è supportato / Filetype NOT supported.
        /// </summary>
        internal static string ErrorFileTypeNotSupport {
            get {
                return ResourceManager.GetString("ErrorFileTypeNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La richiesta HTTP non è andata a buon fine / Http request send failed.
        /// </summary>
        internal static string ErrorHttpRequest {
            get {
                return ResourceManager.GetString("ErrorHttpRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L&apos;attesa di una risposta HTTP è scaduta / Http waiting response TimeOut.
        /// </summary>
        internal static string ErrorHttpTimeout {
            get {
                return ResourceManager.GetString("ErrorHttpTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ConsumerKey o ConsumerSecret non sono validi / ConsumerKey Or ConsumerSecret Incorrect.
        /// </summary>
        internal static string ErrorInvalidConsumerKeyOrSecret {
            get {
                return ResourceManager.GetString("ErrorInvalidConsumerKeyOrSecret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credenziale non valida / Invalid Credential.
        /// </summary>
        internal static string ErrorInvalidCredential {
            get {
                return ResourceManager.GetString("ErrorInvalidCredential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operazione non valida / Invalid Operation.
        /// </summary>
        internal static string ErrorInvalidOperation {
            get {
                return ResourceManager.GetString("ErrorInvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to URL di redirect non valida / Invalid Redirect Url.
        /// </summary>
        internal static string ErrorInvalidRedirectUrl {
            get {
                return ResourceManager.GetString("ErrorInvalidRedirectUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Risorsa non valida / Invalid Resource.
        /// </summary>
        internal static string ErrorInvalidResource {
            get {
                return ResourceManager.GetString("ErrorInvalidResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nome non valido.
        /// </summary>
        internal static string ErrorInvalidResourceName {
            get {
                return ResourceManager.GetString("ErrorInvalidResourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elemento già esistente / Item already exist.
        /// </summary>
        internal static string ErrorItemExist {
            get {
                return ResourceManager.GetString("ErrorItemExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La dimensione del file supera il limite consentito / File size limit exceeded.
        /// </summary>
        internal static string ErrorLimitFileSizeExceeded {
            get {
                return ResourceManager.GetString("ErrorLimitFileSizeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I permessi locali non sono sufficienti / Local permission NOT enough.
        /// </summary>
        internal static string ErrorLocalPermission {
            get {
                return ResourceManager.GetString("ErrorLocalPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to La chiave dei metadati è utilizzata da sistema / Metadata Key are used by system server.&apos;.
        /// </summary>
        internal static string ErrorMetadataKeyNotSupport {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to I metadati non sono modificabili / Metadata Key are read only.
        /// </summary>
        internal static string ErrorMetadataKeyReadonly {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Il nome utente e la password non sono presenti / Username AND Password Missing.
        /// </summary>
        internal static string ErrorNamePasswdMissing {
            get {
                return ResourceManager.GetString("ErrorNamePasswdMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Non è presente nessun connettore / No valid provider.
        /// </summary>
        internal static string ErrorNoValidProvider {
            get {
                return ResourceManager.GetString("ErrorNoValidProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E&apos; necessario aprire il connettore / You need open provider before operation.
        /// </summary>
        internal static string ErrorOpenProviderNeed {
            get {
                return ResourceManager.GetString("ErrorOpenProviderNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operazione non autorizzata / Operation denied.
        /// </summary>
        internal static string ErrorOperationDeny {
            get {
                return ResourceManager.GetString("ErrorOperationDeny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operazione non supportata / Operation not supported.
        /// </summary>
        internal static string ErrorOperationNotSupported {
            get {
                return ResourceManager.GetString("ErrorOperationNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Impossibile analizzare la risposta di sistema / Could not parse response.
        /// </summary>
        internal static string ErrorParseResponse {
            get {
                return ResourceManager.GetString("ErrorParseResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to E&apos; stato raggiunto il limite di utilizzo consentito / Rate limit error.
        /// </summary>
        internal static string ErrorRateLimitsReached {
            get {
                return ResourceManager.GetString("ErrorRateLimitsReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Webdav System need redirect Url.
        /// </summary>
        internal static string ErrorRedirectUrlNeed {
            get {
                return ResourceManager.GetString("ErrorRedirectUrlNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Refresh Token Error.
        /// </summary>
        internal static string ErrorRefreshTokenNeed {
            get {
                return ResourceManager.GetString("ErrorRefreshTokenNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Troppi tentativi di richiesta / Too many request.
        /// </summary>
        internal static string ErrorTooManyRequest {
            get {
                return ResourceManager.GetString("ErrorTooManyRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trasferimento interrotto / Transfer Aborted.
        /// </summary>
        internal static string ErrorTransferAborted {
            get {
                return ResourceManager.GetString("ErrorTransferAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Errore sconsociuto / Unknown error.
        /// </summary>
        internal static string ErrorUnKnown {
            get {
                return ResourceManager.GetString("ErrorUnKnown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kilobyte di traffico esauriti / User quota exceeded.
        /// </summary>
        internal static string ErrorUserQuotaExceeded {
            get {
                return ResourceManager.GetString("ErrorUserQuotaExceeded", resourceCulture);
            }
        }
    }
}
