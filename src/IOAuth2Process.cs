using System;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// One remote sign-in that waits for the user's confirmation on a callback listener
    /// </summary>
    public interface IOAuth2Process : IDisposable
    {
        string SessionID { get; }
        OAuth2ProcessStatus Status { get; }
        DateTime StartedTime { get; }
        ICloudStorageAccessToken Token { get; }
        CloudStorage Storage { get; }
    }

    public enum OAuth2ProcessStatus
    {
        waitforUserConfirmed,
        waitingUserConfirm = waitforUserConfirmed,
        userConfirmed,
        errorStartCallbackMonitor,
        errorParseCallbackData,
        errorSessionTimeout
    }
}
