// Part of the stand-ins for cloud services (Google and the others the host plays), used by the tests and the
// example: one folder or file of the in-memory storage tree an account keeps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceStandIns
{
    /// <summary>A folder or a file in memory. Folders have Children; files have Content.</summary>
    public sealed class StoredItem
    {
        private readonly List<StoredItem> children = new List<StoredItem>();

        public StoredItem(string id, string name, bool isFolder)
        {
            Id = id;
            Name = name;
            IsFolder = isFolder;
            Content = isFolder ? null : new byte[0];
            Created = DateTime.UtcNow;
            Modified = Created;
        }

        public string Id { get; }

        public string Name { get; set; }

        public bool IsFolder { get; }

        /// <summary>The bytes of a file; null for a folder.</summary>
        public byte[] Content { get; set; }

        /// <summary>A MIME type, for services that keep one.</summary>
        public string ContentType { get; set; }

        public string Description { get; set; }

        public DateTime Created { get; set; }

        /// <summary>Last change, in UTC.</summary>
        public DateTime Modified { get; set; }

        public StoredItem Parent { get; private set; }

        /// <summary>The direct children, in the order they were added.</summary>
        public IList<StoredItem> Children => children.AsReadOnly();

        /// <summary>Bytes of a file, or of all files below a folder.</summary>
        public long Size => IsFolder ? Subtree().Where(i => !i.IsFolder).Sum(i => (long)i.Content.Length) : Content.Length;

        /// <summary>Puts the item into this folder, taking it out of its former folder (a move keeps the item).</summary>
        public void Add(StoredItem item)
        {
            item.Detach();
            item.Parent = this;
            children.Add(item);
        }

        /// <summary>Takes the item out of its folder.</summary>
        public void Detach()
        {
            if (Parent != null)
            {
                Parent.children.Remove(this);
                Parent = null;
            }
        }

        /// <summary>This item and everything below it.</summary>
        public IEnumerable<StoredItem> Subtree()
        {
            yield return this;
            foreach (StoredItem child in children.ToArray())
            {
                foreach (StoredItem item in child.Subtree())
                {
                    yield return item;
                }
            }
        }

        /// <summary>True when other is this item or lies below it.</summary>
        public bool Contains(StoredItem other)
        {
            for (StoredItem at = other; at != null; at = at.Parent)
            {
                if (at == this)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The first child with this name (ordinal comparison unless told otherwise), or null.</summary>
        public StoredItem FindChild(string name, StringComparison comparison = StringComparison.Ordinal)
        {
            return children.FirstOrDefault(c => string.Equals(c.Name, name, comparison));
        }

        /// <summary>
        /// A deep copy under the new name, added to the folder; newId gives each copied item its id. The folder must
        /// not lie below this item.
        /// </summary>
        public StoredItem CopyTo(StoredItem folder, string name, Func<string> newId)
        {
            var copy = new StoredItem(newId(), name, IsFolder)
            {
                Content = Content == null ? null : (byte[])Content.Clone(),
                ContentType = ContentType,
                Description = Description,
            };
            folder.Add(copy);
            foreach (StoredItem child in children.ToArray())
            {
                child.CopyTo(copy, child.Name, newId);
            }

            return copy;
        }
    }
}
