// Stand-in for the Evernote SDK: the EDAM exceptions the service raises and their error codes.
using System;

namespace Evernote.EDAM.Error
{
    public enum EDAMErrorCode
    {
        UNKNOWN = 1,
        BAD_DATA_FORMAT = 2,
        PERMISSION_DENIED = 3,
        INTERNAL_ERROR = 4,
        DATA_REQUIRED = 5,
        LIMIT_REACHED = 6,
        QUOTA_REACHED = 7,
        INVALID_AUTH = 8,
        AUTH_EXPIRED = 9,
        DATA_CONFLICT = 10,
        ENML_VALIDATION = 11,
        SHARD_UNAVAILABLE = 12,
        LEN_TOO_SHORT = 13,
        LEN_TOO_LONG = 14,
        TOO_FEW = 15,
        TOO_MANY = 16,
        UNSUPPORTED_OPERATION = 17,
        TAKEN_DOWN = 18,
        RATE_LIMIT_REACHED = 19
    }

    /// <summary>The call was refused because of what the caller sent.</summary>
    public class EDAMUserException : Exception
    {
        public EDAMUserException(EDAMErrorCode errorCode, string parameter)
            : base("EDAMUserException: " + errorCode + " " + parameter)
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; }
    }

    /// <summary>The call failed on the service's side.</summary>
    public class EDAMSystemException : Exception
    {
        public EDAMSystemException(EDAMErrorCode errorCode, string message, int rateLimitDuration)
            : base("EDAMSystemException: " + errorCode + " " + message)
        {
            ErrorCode = errorCode;
            RateLimitDuration = rateLimitDuration;
        }

        public EDAMErrorCode ErrorCode { get; }

        /// <summary>Seconds to wait after RATE_LIMIT_REACHED.</summary>
        public int RateLimitDuration { get; }
    }

    /// <summary>A GUID or name the call named does not exist.</summary>
    public class EDAMNotFoundException : Exception
    {
        public EDAMNotFoundException(string identifier, string key)
            : base("EDAMNotFoundException: " + identifier + " " + key)
        {
        }
    }
}
