/*
 * Holds the outcome of one sign-in: the session ID, the strings Cred1 and Cred2, whether it
 * succeeded, and a redirect address.
 */
namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Result of a sign-in through AuthenticationBroker
    /// </summary>
    public class LoginSession
    {
        public string SessionID { get; set; }
        public string Cred1 { get; set; }
        public string Cred2 { get; set; }
        public LoginResultCode Result { get; set; }
        public string RediectUrl { get; set; }
    }

    public enum LoginResultCode
    {
        FAILED,
        SUCCESS
    }
}
