namespace AppLimit.CloudComputing.SharpBox.StorageProvider.OneDrive
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Keys under which item type, download URL and raw JSON are stored on file entries.
    /// </summary>
    public class OneDriveContentProp
    {
        public static readonly string PropType = "PROP_TYPE";
        public static readonly string PropUrl = "PROP_URL";
        public static readonly string PropJsonProperties = "PROP_JSON_PROPERTIES";
    }

    /// <example>
    /// {
    ///     "id": "folder.8c8ce076ca27823f.8C8CE076CA27823F!126",
    ///     "name": "Documents",
    ///     "type": "folder",
    ///     "size": 0,
    ///     "updated_time": "2013-01-01T10:00:00+0000"
    /// }
    /// </example>
    internal class OneDriveContentModel
    {
        public String Type { get; set; }

        public String Id { get; set; }

        public String Name { get; set; }

        /// <summary>
        /// The download address of a file ("source"); null for folders.
        /// </summary>
        public String Url { get; set; }

        public JObject JsonProperties { get; set; }

        /// <summary>
        /// The listed children of a folder, or null when the folder was not listed.
        /// </summary>
        public List<OneDriveContentModel> Children { get; set; }
    }
}
