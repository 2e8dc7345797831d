namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    /// <summary>
    /// Holds the OAuth client credentials that the Google API issues for an application.
    /// </summary>
    public class GoogleDriveBaseTokenInformation
    {
        /// <summary>
        /// google api client-id
        /// </summary>        
        public string ConsumerKey
        {
            get;
            set;
        }
        /// <summary>
        /// google api client-secret
        /// </summary>        
        public string ConsumerSecret
        {
            get;
            set;
        }
    }
}
