using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace AppLimit.CloudComputing.SharpBox.Common.Net
{
    /// <summary>
    /// URL and HTTP helpers the providers share
    /// </summary>
    public static class HttpUtilityEx
    {
        /// <summary>
        /// "k1=v1&amp;k2=v2" with the values URL-encoded, without a leading "?"
        /// </summary>
        public static string ConstructQueryString(NameValueCollection parameters)
        {
            return string.Join("&", parameters.AllKeys.Select(key => key + "=" + HttpUtility.UrlEncode(parameters[key])));
        }

        public static bool IsSuccessCode(int httpStatusCode)
        {
            return httpStatusCode >= 200 && httpStatusCode < 300;
        }
    }
}
