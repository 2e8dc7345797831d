using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// First half of a web sign-in through AuthenticationBroker: where to send the user, and what
    /// CompleteWebLogin needs to finish it
    /// </summary>
    public class AuthSession
    {
        public AuthResultCode ResultCode { get; set; }
        public string AppKey { get; set; }
        public string AppSecrect { get; set; }
        public nSupportedCloudConfigurations CloudApp { get; set; }
        public EvernoteRequestToken EvenoteRequestToken { get; set; }
        public string RediectUrl { get; set; }
    }
}
