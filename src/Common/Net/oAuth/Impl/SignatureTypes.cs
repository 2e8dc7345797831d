namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Impl
{
    /// <summary>
    /// How an OAuth 1 request is signed
    /// </summary>
    public enum SignatureTypes
    {
        HMACSHA1
    }
}
