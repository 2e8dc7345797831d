namespace AppLimit.CloudComputing.SharpBox.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class KO_KR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal KO_KR() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AppLimit.CloudComputing.SharpBox.Localization.KO-KR", typeof(KO_KR).Assembly);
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
        ///   Looks up a localized string similar to Authorization Grant Expired.
        /// </summary>
        internal static string ErrorAuthTokenExpired {
            get {
                return ResourceManager.GetString("ErrorAuthTokenExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Authorization Token Missing.
        /// </summary>
        internal static string ErrorAuthTokenMissing {
            get {
                return ResourceManager.GetString("ErrorAuthTokenMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot contact storage server.
        /// </summary>
        internal static string ErrorCouldNotContactStorageService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactStorageService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot contact WebDav server.
        /// </summary>
        internal static string ErrorCouldNotContactWebDavService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactWebDavService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not get token information.
        /// </summary>
        internal static string ErrorCouldNotObtainToken {
            get {
                return ResourceManager.GetString("ErrorCouldNotObtainToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not open provider.
        /// </summary>
        internal static string ErrorCouldNotOpenProvider {
            get {
                return ResourceManager.GetString("ErrorCouldNotOpenProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Filetype NOT supported.
        /// </summary>
        internal static string ErrorFileTypeNotSupport {
            get {
                return ResourceManager.GetString("ErrorFileTypeNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Http request send failed.
        /// </summary>
        internal static string ErrorHttpRequest {
            get {
                return ResourceManager.GetString("ErrorHttpRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Http waiting response TimeOut.
        /// </summary>
        internal static string ErrorHttpTimeout {
            get {
                return ResourceManager.GetString("ErrorHttpTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ConsumerKey Or ConsumerSecret Incorrect.
        /// </summary>
        internal static string ErrorInvalidConsumerKeyOrSecret {
            get {
                return ResourceManager.GetString("ErrorInvalidConsumerKeyOrSecret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Credential.
        /// </summary>
        internal static string ErrorInvalidCredential {
            get {
                return ResourceManager.GetString("ErrorInvalidCredential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Operation.
        /// </summary>
        internal static string ErrorInvalidOperation {
            get {
                return ResourceManager.GetString("ErrorInvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Redirect Url.
        /// </summary>
        internal static string ErrorInvalidRedirectUrl {
            get {
                return ResourceManager.GetString("ErrorInvalidRedirectUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Resource.
        /// </summary>
        internal static string ErrorInvalidResource {
            get {
                return ResourceManager.GetString("ErrorInvalidResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid Resource Name.
        /// </summary>
        internal static string ErrorInvalidResourceName {
            get {
                return ResourceManager.GetString("ErrorInvalidResourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Item already exist.
        /// </summary>
        internal static string ErrorItemExist {
            get {
                return ResourceManager.GetString("ErrorItemExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File size limit exceeded.
        /// </summary>
        internal static string ErrorLimitFileSizeExceeded {
            get {
                return ResourceManager.GetString("ErrorLimitFileSizeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local permission NOT enough.
        /// </summary>
        internal static string ErrorLocalPermission {
            get {
                return ResourceManager.GetString("ErrorLocalPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metadata Key are used by system server..
        /// </summary>
        internal static string ErrorMetadataKeyNotSupport {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metadata Key are read only.
        /// </summary>
        internal static string ErrorMetadataKeyReadonly {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Username AND Password Missing.
        /// </summary>
        internal static string ErrorNamePasswdMissing {
            get {
                return ResourceManager.GetString("ErrorNamePasswdMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No valid provider.
        /// </summary>
        internal static string ErrorNoValidProvider {
            get {
                return ResourceManager.GetString("ErrorNoValidProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You need open provider before operation.
        /// </summary>
        internal static string ErrorOpenProviderNeed {
            get {
                return ResourceManager.GetString("ErrorOpenProviderNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation denied.
        /// </summary>
        internal static string ErrorOperationDeny {
            get {
                return ResourceManager.GetString("ErrorOperationDeny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation not supported.
        /// </summary>
        internal static string ErrorOperationNotSupported {
            get {
                return ResourceManager.GetString("ErrorOperationNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not parse response.
        /// </summary>
        internal static string ErrorParseResponse {
            get {
                return ResourceManager.GetString("ErrorParseResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rate limit error.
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
        ///   Looks up a localized string similar to Too many request.
        /// </summary>
        internal static string ErrorTooManyRequest {
            get {
                return ResourceManager.GetString("ErrorTooManyRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transfer Aborted.
        /// </summary>
        internal static string ErrorTransferAborted {
            get {
                return ResourceManager.GetString("ErrorTransferAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown error.
        /// </summary>
        internal static string ErrorUnKnown {
            get {
                return ResourceManager.GetString("ErrorUnKnown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 용량이 초과되었습니다.
        /// </summary>
        internal static string ErrorUserQuotaExceeded {
            get {
                return ResourceManager.GetString("ErrorUserQuotaExceeded", resourceCulture);
            }
        }
    }
}
