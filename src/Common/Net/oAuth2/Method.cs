namespace AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2
{
    /// <summary>
    /// HTTP methods of an oAuth2Request
    /// </summary>
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE,
        // Live Connect's own verbs
        MOVE,
        COPY
    }
}
