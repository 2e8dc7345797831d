// Stand-in for the outside library DropNet: the metadata of one file or folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DropNet.Models
{
    /// <summary>A file or folder as Dropbox describes it; a listed folder has its Contents.</summary>
    public class MetaData
    {
        public MetaData()
        {
            Contents = new List<MetaData>();
        }

        public string Path { get; set; }

        public long Bytes { get; set; }

        public bool Is_Dir { get; set; }

        /// <summary>The last segment of Path.</summary>
        public string Name => Path == null ? null : Path.TrimEnd('/').Split('/').Last();

        /// <summary>The "modified" time, e.g. "Tue, 19 Jul 2011 21:55:38 +0000", in UTC.</summary>
        public DateTime ModifiedDate { get; set; }

        public List<MetaData> Contents { get; set; }

        internal static MetaData FromJson(JObject json)
        {
            var result = new MetaData
            {
                Path = (string)json["path"],
                Bytes = (long?)json["bytes"] ?? 0,
                Is_Dir = (bool?)json["is_dir"] ?? false,
            };
            string modified = (string)json["modified"];
            if (modified != null)
            {
                result.ModifiedDate = DateTime.ParseExact(modified, "ddd, dd MMM yyyy HH:mm:ss +0000",
                    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }

            if (json["contents"] is JArray contents)
            {
                result.Contents = contents.OfType<JObject>().Select(FromJson).ToList();
            }

            return result;
        }
    }
}
