/*
 * Lists the kinds of failure a SharpBoxException carries. The exception uses a member's name as
 * the key of its localized message, so renaming a member changes which message is looked up.
 * Values follow the order of declaration, so inserting a member renumbers every member after it.
 */
namespace AppLimit.CloudComputing.SharpBox.Exceptions
{
    /// <summary>
    /// The error codes of SharpBoxException; each name is also the id of its message
    /// </summary>
    public enum SharpBoxErrorCodes
    {
        /// <summary>
        /// Declared first, so it has the value 0 and is the default of a code that was never set.
        /// </summary>
        ErrorUnKnown,
        ErrorAuthTokenExpired,
        ErrorAuthTokenMissing,
        ErrorCouldNotContactStorageService,
        ErrorCouldNotObtainToken,
        ErrorCouldNotRetrieveDirectoryList,
        ErrorFileTypeNotSupport,
        ErrorHttpRequest,
        ErrorHttpTimeout,
        ErrorInvalidConsumerKeyOrSecret,
        ErrorInvalidCredential,
        ErrorInvalidFileOrDirectoryName,
        ErrorInvalidOperation,
        ErrorInvalidResource,
        ErrorInvalidResourceName,
        ErrorItemExist,
        ErrorMetadataKeyNotSupport,
        ErrorMetadataKeyReadonly,
        ErrorNoValidProvider,
        ErrorOpenProviderNeed,
        ErrorOperationDeny,
        ErrorOperationNotSupported,
        ErrorRateLimitsReached,
        ErrorRefreshTokenNeed,
        ErrorRemoteLoginParsingCallbackData,
        ErrorRemoteLoginSessionTimeOut,
        ErrorRemoteLoginStartCallback,
        ErrorRemoteLoginWaitUserConfirmed,
        ErrorTooManyRequest,
        ErrorUserQuotaExceeded
    }
}
