namespace AppLimit.CloudComputing.SharpBox
{
    /// <summary>
    /// The clouds a configuration can be asked for
    /// </summary>
    public enum nSupportedCloudConfigurations
    {
        DropBox,
        BoxNet,
        BoxV2,
        SmartDrive,
        StoreGate,
        CloudMe,
        WebDav,
        HiDrive,
        FTP,
        SharepointOnline,
        Evernote,
        GoogleDrive,
        OneDrive
    }
}
