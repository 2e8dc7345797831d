/*
 * Carries the results of starting a sign-in: an access token, an auth callback URL and, for
 * Evernote, its request token.
 */
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote;

namespace AppLimit.CloudComputing.SharpBox
{
    public class oAuthProcessResult
    {
        public ICloudStorageAccessToken token { get; set; }

        public string AuthCallbackUrl { get; set; }

        public EvernoteRequestToken evernoteRequestToken { get; set; }
    }
}
