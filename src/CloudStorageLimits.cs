namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// File size limits of a storage service; -1 means no limit.
    /// </summary>
    public class CloudStorageLimits
    {
        public CloudStorageLimits()
        {
            MaxUploadFileSize = -1;
            MaxDownloadFileSize = -1;
        }

        public long MaxUploadFileSize { get; set; }

        public long MaxDownloadFileSize { get; set; }
    }
}
