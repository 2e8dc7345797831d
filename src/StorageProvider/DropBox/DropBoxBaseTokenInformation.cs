namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// The Dropbox application's key and secret, kept with the user's token
    /// </summary>
    public class DropBoxBaseTokenInformation
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }
}
