namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote
{
    /// <summary>
    /// The consumer key and secret Evernote issues for an application; Evernote calls are signed
    /// with them.
    /// </summary>
    public class EvernoteBaseTokenInformation
    {
        public string ConsumerKey { get; set; }

        public string ConsumerSecret { get; set; }
    }
}
