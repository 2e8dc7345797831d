/*
 * Exception that keeps an integer HTTP status code beside its message.
 */
using System;

namespace AppLimit.CloudComputing.SharpBox.Common.Net
{
    public class HttpExceptionEx : Exception
    {
        private int _code;
        /// <summary>
        /// Any int is stored unchecked; GetHttpCode returns it unchanged.
        /// </summary>
        public HttpExceptionEx(int code, string message) : base(message)
        {
            _code = code;
        }

        public int GetHttpCode()
        {
            return _code;
        }       
    }
}
