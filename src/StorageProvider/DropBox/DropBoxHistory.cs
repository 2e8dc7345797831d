using System;
using System.Collections.Generic;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox.Logic;
using AppLimit.CloudComputing.SharpBox.Common.Net.Json;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.DropBox
{
    /// <summary>
    /// Parses one page of the account's change list. Page through by passing Cursor back while
    /// HasMore is true.
    /// </summary>
    public class DropBoxHistory : ICloudStorageHistory
    {
        #region Members
        private readonly List<DropBoxHistoryChange> _changes = new List<DropBoxHistoryChange>();
        #endregion
        public DropBoxHistory(string data, IStorageProviderService service,
            IStorageProviderSession session)
        {
            JsonHelper jhelper = new JsonHelper();
            if (!jhelper.ParseJsonMessage(data))
            {
                // Any malformed response is reported with this error code, even though it concerns
                // no file name.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidFileOrDirectoryName);
            }

            Cursor = jhelper.GetProperty("cursor");
            HasMore = jhelper.GetBooleanProperty("has_more");
            Reset = jhelper.GetBooleanProperty("reset");

            var entries = jhelper.GetListProperty("entries");

            foreach (var entry in entries)
            {
                BaseFileEntry historyFileEntry = null;
                string pathFixed;
                string metaDataFixed = null;
                // Parse Json List directly to avoid double-nested key/value pairs
                var changeArray = (System.Json.JsonArray)System.Json.JsonValue.Parse(entry);
                pathFixed = changeArray[0].ToString();
                // ToString keeps the JSON quotes around the string, so they are removed. For
                // "\"/a.txt\"" this gives "/a.txt".
                pathFixed = pathFixed.Replace("\"", "");
                // System.Json gives null for a JSON null.
                metaDataFixed = changeArray[1] == null ? "null" : changeArray[1].ToString();
                // A JSON null for the metadata means the path was deleted, so the change is
                // recorded with null Metadata.
                if (metaDataFixed.Replace("\"", "").ToUpperInvariant() == "NULL")
                {
                    // historyFileEntry will be null because delete
                    metaDataFixed = null;
                }
                if (!String.IsNullOrEmpty(metaDataFixed))
                {
                    historyFileEntry = DropBoxRequestParser.CreateObjectsFromJsonString(metaDataFixed, service, session);
                }

                _changes.Add(new DropBoxHistoryChange(pathFixed, historyFileEntry));
            }
        }

        #region Properties

        /// <summary>
        /// True when the client should discard its local state before applying these changes.
        /// </summary>
        public Boolean Reset { get; private set; }

        /// <summary>
        ///  Set this to true, if there are more history entries to load
        /// </summary>
        public bool HasMore { get; set; }

        /// <summary>
        /// Reset cursor used to know where we left in the history. This can be used to perform the next poll
        /// </summary>
        public string Cursor { get; private set; }

        /// <summary>
        /// List of changes in the DropBox account
        /// </summary>
        public List<DropBoxHistoryChange> Changes
        {
            get
            {
                return _changes;
            }
        }

        #endregion
    }

    /// <summary>
    /// One change of a DropBox account
    /// </summary>
    public class DropBoxHistoryChange
    {
        public DropBoxHistoryChange(string path, ICloudFileSystemEntry metadata)
        {
            Path = path;
            Metadata = metadata;
        }

        /// <summary>
        /// Full path of the changed resource
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Metadata of the changed resource
        /// </summary>
        public ICloudFileSystemEntry Metadata { get; private set; }
    }
}
