using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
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

        /// <summary>
        /// One path segment with its UTF-8 bytes percent-encoded ("a b.txt" gives "a%20b.txt")
        /// </summary>
        public static string UrlEncodeUTF8(string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// The internal name SharePoint gives a column: every character other than a letter, a
        /// digit or "_" becomes _xhhhh_ ("My Col" gives "My_x0020_Col"), which
        /// XmlConvert.DecodeName turns back.
        /// </summary>
        public static string SPXmlEncode(string value)
        {
            var encoded = new StringBuilder();
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
                {
                    encoded.Append(c);
                }
                else
                {
                    encoded.Append("_x").Append(((int)c).ToString("x4")).Append('_');
                }
            }
            return encoded.ToString();
        }
    }
}
