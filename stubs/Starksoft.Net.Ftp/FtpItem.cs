// Stand-in for the Starksoft.Net.Ftp library: the listing types, filled from FluentFTP listings.
using System;
using System.Collections.Generic;

namespace Starksoft.Net.Ftp
{
    /// <summary>Kind of an entry in a directory listing.</summary>
    public enum FtpItemType
    {
        File,
        Directory,
        SymbolicLink,
        Unknown
    }

    /// <summary>What an upload does with the remote file.</summary>
    public enum FileAction
    {
        /// <summary>Create the file, overwriting any existing one.</summary>
        Create
    }

    /// <summary>One entry of a directory listing.</summary>
    public class FtpItem
    {
        public string Name { get; set; }
        public DateTime Modified { get; set; }
        public long Size { get; set; }
        public FtpItemType ItemType { get; set; }
    }

    /// <summary>The entries of one directory listing, without "." and "..".</summary>
    public class FtpItemCollection : List<FtpItem>
    {
        public FtpItemCollection(IEnumerable<FtpItem> items) : base(items)
        {
        }
    }
}
