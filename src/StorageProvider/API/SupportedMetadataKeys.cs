/*
 * Constant key strings, each equal to its member name, so code can name a metadata key without
 * spelling out its text.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.API
{
    /// <summary>
    /// The metadata keys the services share
    /// </summary>
    public static class SupportedMetadataKeys
    {
        /// <summary>
        /// Being const, these values are compiled into the assemblies that use them, so a changed
        /// value needs those assemblies rebuilt.
        /// </summary>
        public const string ItemName = "ItemName";
        public const string ItemModified = "ItemModified";
        public const string ItemSize = "ItemSize";
        public const string ItemType = "ItemType";
        public const string ItemDescription = "ItemDescription";
        public const string ImageHeight = "ImageHeight";
        public const string ImageWidth = "ImageWidth";
        public const string UserName = "UserName";
        public const string UserID = "UserID";
        public const string UserAvatarUrl = "UserAvatarUrl";
        public const string MaximumFileSize = "MaximumFileSize";
    }
}
