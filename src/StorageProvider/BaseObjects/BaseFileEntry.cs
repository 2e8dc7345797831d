/*
 * Holds a file's name, ID, size, date and parent as settable values, along with a map of provider
 * properties for each entry. The service and session it was made with are kept for subclasses such
 * as BaseDirectoryEntry to call back.
 */
using System;
using System.Collections.Generic;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects
{
    /// <summary>
    /// A file of a storage, with the provider's own properties kept by key
    /// </summary>
    public class BaseFileEntry : ICloudFileSystemEntry
    {
        /// <summary>
        /// Keys are compared as exact, case-sensitive strings.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public BaseFileEntry(string name, long length, DateTime modified, IStorageProviderService service, IStorageProviderSession session)
            : this(name, null, length, modified, service, session)
        {
        }

        public BaseFileEntry(string name, string id, long length, DateTime modified, IStorageProviderService service, IStorageProviderSession session)
        {
            Name = name;
            // ID is null when the shorter constructor is used.
            ID = id;
            Length = length;
            Modified = modified;
            Service = service;
            Session = session;
        }

        public string Name { get; set; }

        public string ID { get; set; }

        public long Length { get; set; }

        public DateTime Modified { get; set; }

        public ICloudDirectoryEntry Parent { get; set; }

        public bool IsDeleted { get; set; }

        protected IStorageProviderService Service { get; private set; }

        protected IStorageProviderSession Session { get; private set; }

        public void SetPropertyValue(string key, object value)
        {
            // Setting an existing key replaces its value; a stored null reads back the same as a
            // missing key.
            _properties[key] = value;
        }

        public string GetPropertyValue(string key)
        {
            var value = GetPropertyValueInGenericType(key);
            // Values are turned into text by their own ToString, e.g. a boxed 42 gives "42".
            return value == null ? null : value.ToString();
        }

        public object GetPropertyValueInGenericType(string key)
        {
            object value;
            return _properties.TryGetValue(key, out value) ? value : null;
        }
    }
}
