using System;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// Reports the progress of an upload or download
    /// </summary>
    public delegate void FileOperationProgressChanged(object sender, FileDataTransferEventArgs e);

    public class FileDataTransferEventArgs : EventArgs
    {
        public long CurrentBytes { get; set; }

        public long TotalBytes { get; set; }

        public int PercentageProgress { get; set; }

        /// <summary>
        /// Transfer rate over the whole operation in kbit/s
        /// </summary>
        public float TransferRateTotal { get; set; }
    }

    public enum nTransferDirection
    {
        nUpload,
        nDownload
    }
}
