/*
 * Wraps an access token and a refresh token, built either from two strings or by parsing the JSON
 * reply of a token endpoint. Both constructors throw if the access token ends up empty.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    using AppLimit.CloudComputing.SharpBox;
    using AppLimit.CloudComputing.SharpBox.Common.Net.Json;
    using AppLimit.CloudComputing.SharpBox.Exceptions;

    public class OneDriveToken : ICloudStorageAccessToken
    {
        public OneDriveToken(string accessToken, string refreshToken)
        {
            this.AccessToken = accessToken;
            this.RefreshToken = refreshToken;
            // A null or empty access token throws ErrorAuthTokenMissing, while an empty refresh
            // token is accepted.
            if (!this.IsValidToken())
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank");
            }
        }

        public OneDriveToken(string jsonString)
        {
            JsonHelper helper = new JsonHelper();
            // If parsing fails, both properties stay null, so the validity check below throws.
            if (helper.ParseJsonMessage(jsonString))
            {
                this.AccessToken = helper.GetProperty("access_token");
                this.RefreshToken = helper.GetProperty("refresh_token");
            }

            if (!this.IsValidToken())
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank");
            }
        }

        /// <summary>
        /// Only the access token counts toward validity, and the public setters can change it later
        /// without any check.
        /// </summary>
        public bool IsValidToken()
        {
            return (!string.IsNullOrEmpty(this.AccessToken));
        }

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
