/*
 * Defines the property keys under which a drive entry's type, URL and raw JSON are stored, and a
 * plain in-memory model of one drive item. The model's Children list lets items be nested into a
 * tree.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.GoogleDrive
{
    using AppLimit.CloudComputing.SharpBox;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization.Json;

    public class GoogleDriveContentProp
    {
        public GoogleDriveContentProp(){}
        /// <summary>
        /// These key strings are what code uses to store and read back an entry's properties, so
        /// changing one makes values saved under the old key unreachable.
        /// </summary>
        public static readonly string PropType = "PROP_TYPE";
        public static readonly string PropUrl = "PROP_URL";
        public static readonly string PropJsonProperties = "PROP_JSON_PROPERTIES";
    }

    /// <example>
    /// {
    ///     "kind": "drive#file",
    ///     "id": "ListRootfolders1RootfolderB",
    ///     "name": "root",
    ///     "mimeType": "application/vnd.google-apps.folder"
    /// }
    /// </example>
    internal class GoogleDriveContentModel
    {
        public GoogleDriveContentModel()
        {
            // Children starts as an empty list, so code that walks the tree can enumerate it
            // without a null check.
            this.Children = new List<GoogleDriveContentModel>();
        }

        public String Type { get; set; }

        public String Id { get; set; }

        public String Name { get; set; }

        public String Url { get; set; }

        public String Size { get; set; }

        public JObject JsonProperties { get; set; }

        public List<GoogleDriveContentModel> Children { get; set; }
    }
}
