namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Result of the second half of a web sign-in
    /// </summary>
    public class AuthSessionResult
    {
        public AuthResultCode ResultCode { get; set; }
        public CloudStorage Storage { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }

    public enum AuthResultCode
    {
        SUCCESS,
        FAILED
    }
}
