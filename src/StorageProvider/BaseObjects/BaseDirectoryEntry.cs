/*
 * Keeps a folder's children in memory and loads them lazily. Count, GetChild and enumeration first
 * call LoadChilds, which asks the service once to refresh the folder, unless a child was already
 * added or the folder was marked as refreshed. AddChild and RemoveChild keep each child's Parent
 * pointing at this folder while the child is listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects
{
    /// <summary>
    /// A folder of a storage. Its children are asked from the service the first time they are
    /// needed; adding a child or SetDirRefreshedInitially counts as loaded.
    /// </summary>
    public class BaseDirectoryEntry : BaseFileEntry, ICloudDirectoryEntry
    {
        private readonly List<BaseFileEntry> _children = new List<BaseFileEntry>();
        /// <summary>
        /// Stays false until a load, an added child or SetDirRefreshedInitially(true); while it is
        /// false, any read triggers a refresh from the service.
        /// </summary>
        private bool _refreshed;

        public BaseDirectoryEntry(string name, long length, DateTime modified, IStorageProviderService service, IStorageProviderSession session)
            : base(name, length, modified, service, session)
        {
        }

        public BaseDirectoryEntry(string name, string id, long length, DateTime modified, IStorageProviderService service, IStorageProviderSession session)
            : base(name, id, length, modified, service, session)
        {
        }

        public int Count
        {
            get
            {
                LoadChilds();
                return _children.Count;
            }
        }

        public ICloudFileSystemEntry GetChild(int index)
        {
            LoadChilds();
            return _children[index];
        }

        public ICloudFileSystemEntry GetChild(string name, bool throwIfMissing)
        {
            LoadChilds();
            // Names match exactly and case-sensitively; if names repeat, the first child added
            // wins.
            var child = _children.Find(entry => entry.Name == name);
            if (child == null && throwIfMissing)
            {
                // The missing name is passed as the message's detail.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, name);
            }
            return child;
        }

        public IEnumerator<ICloudFileSystemEntry> GetEnumerator()
        {
            LoadChilds();
            return ((IEnumerable<ICloudFileSystemEntry>)_children).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void AddChild(BaseFileEntry child)
        {
            child.Parent = this;
            // Any add counts as loaded, so a folder built by hand with some of its children never
            // asks the service for the others.
            _children.Add(child);
            _refreshed = true;
        }

        public void AddChilds(IEnumerable<BaseFileEntry> childs)
        {
            foreach (var child in childs)
            {
                AddChild(child);
            }
        }

        public void RemoveChild(BaseFileEntry child)
        {
            // Parent is cleared only when the child was listed here.
            if (_children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void ClearChilds()
        {
            // Leaves _refreshed as it is and leaves each removed child's Parent set, so a cleared
            // folder is not reloaded until SetDirRefreshedInitially(false) is called.
            _children.Clear();
        }

        public void SetDirRefreshedInitially(bool refreshed)
        {
            _refreshed = refreshed;
        }

        private void LoadChilds()
        {
            // A folder with no service only ever shows the children added to it.
            if (!_refreshed && Service != null)
            {
                // Marked first, so a service that reads this folder while it refreshes it does
                // not refresh it again.
                _refreshed = true;
                Service.RefreshResource(Session, this);
            }
        }
    }
}
