/*
 * Holds the OAuth2 access and refresh tokens that GoogleDriveContentHelper reads from the session.
 * Neither constructor completes without a non-empty access token.
 */
using System;
using AppLimit.CloudComputing.SharpBox.Exceptions;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    public class GoogleDriveToken : ICloudStorageAccessToken
    {
        /// <summary>
        /// public GoogleDriveToken
        /// </summary>
        public GoogleDriveToken(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            // Checked after assignment: a null or empty access token throws SharpBoxException with
            // ErrorAuthTokenMissing, while a null refresh token is accepted.
            if (!IsValidToken())
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank");
        }

        /// <summary>
        /// public GoogleDriveToken
        /// </summary>
        public GoogleDriveToken(string jsonString)
        {
            AppLimit.CloudComputing.SharpBox.Common.Net.Json.JsonHelper jhelper = new Common.Net.Json.JsonHelper();
            // If the JSON fails to parse, both tokens stay null and the check below throws, so
            // malformed input and a missing access_token raise the same error.
            if (jhelper.ParseJsonMessage(jsonString))
            {
                AccessToken = jhelper.GetProperty("access_token");                         
                RefreshToken = jhelper.GetProperty("refresh_token");
            }
            if (!IsValidToken())
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorAuthTokenMissing, "Access token returning blank");
        }

        /// <summary>
        /// IsValidToken
        /// </summary>
        public bool IsValidToken()
        {
            // The setters are public, so a token that was valid when built can later be emptied;
            // this check then returns false.
            return (!String.IsNullOrEmpty(AccessToken));
        }

        /// <summary>
        /// AccessToken
        /// </summary>
        public String AccessToken
        {
            get;
            set;
        }

        /// <summary>
        /// RefreshToken
        /// </summary>
        public String RefreshToken
        {
            get;
            set;
        }
    }
}
