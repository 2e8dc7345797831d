using System;

namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// Shows the user the authorization page and reports how the sign-in went
    /// </summary>
    public interface oAuth2Callback
    {
        bool BeginAuthCallback(Uri uri);

        bool EndAuthCallabck();

        void OnAuthing();

        void OnAuthFailed();

        void OnAuthSuccess();
    }

    /// <summary>
    /// Where the user signs in: the system browser, the embedded window, or the caller's own callback
    /// </summary>
    public enum oAuthCallbackMode
    {
        Callback_Browser,
        Callback_EmbedBrowser,
        Callback_Custom
    }
}
