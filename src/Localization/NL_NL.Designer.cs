namespace AppLimit.CloudComputing.SharpBox.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class NL_NL {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal NL_NL() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AppLimit.CloudComputing.SharpBox.Localization.NL-NL", typeof(NL_NL).Assembly);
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
        ///   Looks up a localized string similar to Autorisatie token is verlopen.
        /// </summary>
        internal static string ErrorAuthTokenExpired {
            get {
                return ResourceManager.GetString("ErrorAuthTokenExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Autorisatie token ontbreekt.
        /// </summary>
        internal static string ErrorAuthTokenMissing {
            get {
                return ResourceManager.GetString("ErrorAuthTokenMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Je kunt geen verbinding maken met de opslag server.
        /// </summary>
        internal static string ErrorCouldNotContactStorageService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactStorageService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Je kunt geen verbinding maken met de WebDav server.
        /// </summary>
        internal static string ErrorCouldNotContactWebDavService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactWebDavService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Het is niet mogelijk om een token te verkrijgen.
        /// </summary>
        internal static string ErrorCouldNotObtainToken {
            get {
                return ResourceManager.GetString("ErrorCouldNotObtainToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Het is niet mogelijk om de provider te openen.
        /// </summary>
        internal static string ErrorCouldNotOpenProvider {
            get {
                return ResourceManager.GetString("ErrorCouldNotOpenProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bestand type wordt niet ondersteund.
        /// </summary>
        internal static string ErrorFileTypeNotSupport {
            get {
                return ResourceManager.GetString("ErrorFileTypeNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Het verzoek via HTTP is mislukt.
        /// </summary>
        internal static string ErrorHttpRequest {
            get {
                return ResourceManager.GetString("ErrorHttpRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tijdslimiet bij het wachten op het antwoord van HTTP.
        /// </summary>
        internal static string ErrorHttpTimeout {
            get {
                return ResourceManager.GetString("ErrorHttpTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ConsumerKey Of ConsumerSecret Incorrect.
        /// </summary>
        internal static string ErrorInvalidConsumerKeyOrSecret {
            get {
                return ResourceManager.GetString("ErrorInvalidConsumerKeyOrSecret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ongeldige referentie.
        /// </summary>
        internal static string ErrorInvalidCredential {
            get {
                return ResourceManager.GetString("ErrorInvalidCredential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ongeldige actie.
        /// </summary>
        internal static string ErrorInvalidOperation {
            get {
                return ResourceManager.GetString("ErrorInvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ongeldige omleiding URL.
        /// </summary>
        internal static string ErrorInvalidRedirectUrl {
            get {
                return ResourceManager.GetString("ErrorInvalidRedirectUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ongeldige hulpbron.
        /// </summary>
        internal static string ErrorInvalidResource {
            get {
                return ResourceManager.GetString("ErrorInvalidResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ongeldige hulpbron naam.
        /// </summary>
        internal static string ErrorInvalidResourceName {
            get {
                return ResourceManager.GetString("ErrorInvalidResourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item bestaat al.
        /// </summary>
        internal static string ErrorItemExist {
            get {
                return ResourceManager.GetString("ErrorItemExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bestandsgrootte overschreden.
        /// </summary>
        internal static string ErrorLimitFileSizeExceeded {
            get {
                return ResourceManager.GetString("ErrorLimitFileSizeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lokale rechten niet voldoende.
        /// </summary>
        internal static string ErrorLocalPermission {
            get {
                return ResourceManager.GetString("ErrorLocalPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metadatasleutel wordt gebruikt door de systeemserver..
        /// </summary>
        internal static string ErrorMetadataKeyNotSupport {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metadatasleutel is alleen-lezen.
        /// </summary>
        internal static string ErrorMetadataKeyReadonly {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Gebruikersnaam En Wachtwoord ontbreken.
        /// </summary>
        internal static string ErrorNamePasswdMissing {
            get {
                return ResourceManager.GetString("ErrorNamePasswdMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geen geldige provider.
        /// </summary>
        internal static string ErrorNoValidProvider {
            get {
                return ResourceManager.GetString("ErrorNoValidProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to U moet de provider openen voor u mag bewerken.
        /// </summary>
        internal static string ErrorOpenProviderNeed {
            get {
                return ResourceManager.GetString("ErrorOpenProviderNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operatie afwijzen.
        /// </summary>
        internal static string ErrorOperationDeny {
            get {
                return ResourceManager.GetString("ErrorOperationDeny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Actie niet ondersteund.
        /// </summary>
        internal static string ErrorOperationNotSupported {
            get {
                return ResourceManager.GetString("ErrorOperationNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Het is niet mogelijk om de reactie te verwerken.
        /// </summary>
        internal static string ErrorParseResponse {
            get {
                return ResourceManager.GetString("ErrorParseResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Snelheidsbeperkingen bereikt.
        /// </summary>
        internal static string ErrorRateLimitsReached {
            get {
                return ResourceManager.GetString("ErrorRateLimitsReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Webdav systeem heeft doorgestuurt Url nodig.
        /// </summary>
        internal static string ErrorRedirectUrlNeed {
            get {
                return ResourceManager.GetString("ErrorRedirectUrlNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vernieuw Token Fout.
        /// </summary>
        internal static string ErrorRefreshTokenNeed {
            get {
                return ResourceManager.GetString("ErrorRefreshTokenNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Te veel aanvragen.
        /// </summary>
        internal static string ErrorTooManyRequest {
            get {
                return ResourceManager.GetString("ErrorTooManyRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overdracht Afgebroken.
        /// </summary>
        internal static string ErrorTransferAborted {
            get {
                return ResourceManager.GetString("ErrorTransferAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Onbekende fout.
        /// </summary>
        internal static string ErrorUnKnown {
            get {
                return ResourceManager.GetString("ErrorUnKnown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opslagquotum overschreden.
        /// </summary>
        internal static string ErrorUserQuotaExceeded {
            get {
                return ResourceManager.GetString("ErrorUserQuotaExceeded", resourceCulture);
            }
        }
    }
}
