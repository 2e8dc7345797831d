/*
 * Turns one Dropbox metadata JSON text into a directory or file entry tied to the given service
 * and session; fields that are absent fall back to an empty name, zero length, the current time or
 * false.
 */
using System;
using System.Globalization;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox.Logic
{
    /// <summary>
    /// Builds entries from Dropbox metadata JSON
    /// </summary>
    internal static class DropBoxRequestParser
    {
        /// <summary>
        /// A folder (is_dir) or file entry named by the last segment of its path; text that is not
        /// a JSON object throws ErrorInvalidFileOrDirectoryName.
        /// </summary>
        public static BaseFileEntry CreateObjectsFromJsonString(string json, IStorageProviderService service, IStorageProviderSession session)
        {
            JObject metadata;
            try
            {
                metadata = JObject.Parse(json);
            }
            catch (JsonException e)
            {
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidFileOrDirectoryName, e);
            }

            // Trimming the end slash lets a folder path end in its name: "/a/b/" gives "b",
            // "/a/b.txt" gives "b.txt", and the root "/" gives an empty name.
            var path = ((string)metadata["path"] ?? "").TrimEnd('/');
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var length = (long?)metadata["bytes"] ?? 0;
            // Without a modified field, the entry is stamped with the current local time.
            var modified = DateTime.Now;
            var modifiedText = (string)metadata["modified"];
            if (modifiedText != null)
            {
                // The offset must read literally +0000 or ParseExact throws; the result is kept in
                // UTC.
                modified = DateTime.ParseExact(modifiedText, "ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            }

            var entry = ((bool?)metadata["is_dir"] ?? false)
                            ? new BaseDirectoryEntry(name, length, modified, service, session)
                            : new BaseFileEntry(name, length, modified, service, session);
            entry.IsDeleted = (bool?)metadata["is_deleted"] ?? false;
            return entry;
        }
    }
}
