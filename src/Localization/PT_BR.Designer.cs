namespace AppLimit.CloudComputing.SharpBox.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PT_BR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PT_BR() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AppLimit.CloudComputing.SharpBox.Localization.PT-BR", typeof(PT_BR).Assembly);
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
        ///   Looks up a localized string similar to Chave Autorização expirou.
        /// </summary>
        internal static string ErrorAuthTokenExpired {
            get {
                return ResourceManager.GetString("ErrorAuthTokenExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chave Autorização Missing.
        /// </summary>
        internal static string ErrorAuthTokenMissing {
            get {
                return ResourceManager.GetString("ErrorAuthTokenMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não foi possível conectar o servidor de armazenamento.
        /// </summary>
        internal static string ErrorCouldNotContactStorageService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactStorageService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não é possível contactar o servidor WebDav.
        /// </summary>
        internal static string ErrorCouldNotContactWebDavService {
            get {
                return ResourceManager.GetString("ErrorCouldNotContactWebDavService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não foi possível obter a chave..
        /// </summary>
        internal static string ErrorCouldNotObtainToken {
            get {
                return ResourceManager.GetString("ErrorCouldNotObtainToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não foi possível abrir o Provedor.
        /// </summary>
        internal static string ErrorCouldNotOpenProvider {
            get {
                return ResourceManager.GetString("ErrorCouldNotOpenProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não tem suporte ao tipo de Arquivo.
        /// </summary>
        internal static string ErrorFileTypeNotSupport {
            get {
                return ResourceManager.GetString("ErrorFileTypeNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to O pedido do navegador falhou.
        /// </summary>
        internal static string ErrorHttpRequest {
            get {
                return ResourceManager.GetString("ErrorHttpRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tempo Esgotado aguardando resposta do Servidor Http.
        /// </summary>
        internal static string ErrorHttpTimeout {
            get {
                return ResourceManager.GetString("ErrorHttpTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ConsumerKey ou ConsumerSecret incorreto.
        /// </summary>
        internal static string ErrorInvalidConsumerKeyOrSecret {
            get {
                return ResourceManager.GetString("ErrorInvalidConsumerKeyOrSecret", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credencial Inválida.
        /// </summary>
        internal static string ErrorInvalidCredential {
            get {
                return ResourceManager.GetString("ErrorInvalidCredential", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operação Inválida.
        /// </summary>
        internal static string ErrorInvalidOperation {
            get {
                return ResourceManager.GetString("ErrorInvalidOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to URL de redirecionamento Inválida.
        /// </summary>
        internal static string ErrorInvalidRedirectUrl {
            get {
                return ResourceManager.GetString("ErrorInvalidRedirectUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recurso Inválido.
        /// </summary>
        internal static string ErrorInvalidResource {
            get {
                return ResourceManager.GetString("ErrorInvalidResource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nome de recurso inválido.
        /// </summary>
        internal static string ErrorInvalidResourceName {
            get {
                return ResourceManager.GetString("ErrorInvalidResourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to item já existe.
        /// </summary>
        internal static string ErrorItemExist {
            get {
                return ResourceManager.GetString("ErrorItemExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Limite no tamanho de arquivo excedido.
        /// </summary>
        internal static string ErrorLimitFileSizeExceeded {
            get {
                return ResourceManager.GetString("ErrorLimitFileSizeExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Permissão local insuficiente.
        /// </summary>
        internal static string ErrorLocalPermission {
            get {
                return ResourceManager.GetString("ErrorLocalPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chave de metadata é usada pelo servidor..
        /// </summary>
        internal static string ErrorMetadataKeyNotSupport {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chave de metadata é somente leitura.
        /// </summary>
        internal static string ErrorMetadataKeyReadonly {
            get {
                return ResourceManager.GetString("ErrorMetadataKeyReadonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usuário ou Senha faltando.
        /// </summary>
        internal static string ErrorNamePasswdMissing {
            get {
                return ResourceManager.GetString("ErrorNamePasswdMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nâo há Provedor válido.
        /// </summary>
        internal static string ErrorNoValidProvider {
            get {
                return ResourceManager.GetString("ErrorNoValidProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Você preciso abrir o provedor antes da operação.
        /// </summary>
        internal static string ErrorOpenProviderNeed {
            get {
                return ResourceManager.GetString("ErrorOpenProviderNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operação negada.
        /// </summary>
        internal static string ErrorOperationDeny {
            get {
                return ResourceManager.GetString("ErrorOperationDeny", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operação não suportada.
        /// </summary>
        internal static string ErrorOperationNotSupported {
            get {
                return ResourceManager.GetString("ErrorOperationNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Não é possível ler a resposta.
        /// </summary>
        internal static string ErrorParseResponse {
            get {
                return ResourceManager.GetString("ErrorParseResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Erro no límite de Largura de Banda.
        /// </summary>
        internal static string ErrorRateLimitsReached {
            get {
                return ResourceManager.GetString("ErrorRateLimitsReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sistema Webdav precisa de URL de redirecionamento.
        /// </summary>
        internal static string ErrorRedirectUrlNeed {
            get {
                return ResourceManager.GetString("ErrorRedirectUrlNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Erro ao atualizar a chave.
        /// </summary>
        internal static string ErrorRefreshTokenNeed {
            get {
                return ResourceManager.GetString("ErrorRefreshTokenNeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Muitas solicitações.
        /// </summary>
        internal static string ErrorTooManyRequest {
            get {
                return ResourceManager.GetString("ErrorTooManyRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Transferência Cancelada.
        /// </summary>
        internal static string ErrorTransferAborted {
            get {
                return ResourceManager.GetString("ErrorTransferAborted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Erro desconhecido.
        /// </summary>
        internal static string ErrorUnKnown {
            get {
                return ResourceManager.GetString("ErrorUnKnown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Limite de espaço excedido.
        /// </summary>
        internal static string ErrorUserQuotaExceeded {
            get {
                return ResourceManager.GetString("ErrorUserQuotaExceeded", resourceCulture);
            }
        }
    }
}
