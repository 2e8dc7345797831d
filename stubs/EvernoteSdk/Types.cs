// Stand-in for the Evernote SDK: the EDAM data types, with only the fields the Evernote service reads or writes.
using System.Collections.Generic;

namespace Evernote.EDAM.Type
{
    /// <summary>A notebook: a container of notes.</summary>
    public class Notebook
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        /// <summary>Last change on the service, in milliseconds since 1970 (UTC).</summary>
        public long ServiceUpdated { get; set; }
    }

    /// <summary>A note: its ENML content and the files (resources) it holds.</summary>
    public class Note
    {
        public string Guid { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int ContentLength { get; set; }

        /// <summary>Last change, in milliseconds since 1970 (UTC).</summary>
        public long Updated { get; set; }

        public string NotebookGuid { get; set; }
        public List<Resource> Resources { get; set; }
    }

    /// <summary>A file in a note.</summary>
    public class Resource
    {
        public string Guid { get; set; }
        public Data Data { get; set; }
        public string Mime { get; set; }
    }

    /// <summary>The bytes of a resource (Body is left out when the service lists notes).</summary>
    public class Data
    {
        public byte[] BodyHash { get; set; }
        public int Size { get; set; }
        public byte[] Body { get; set; }
    }

    /// <summary>The signed-in account.</summary>
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public Accounting Accounting { get; set; }
    }

    /// <summary>The account's limits.</summary>
    public class Accounting
    {
        /// <summary>Bytes the account may upload.</summary>
        public long UploadLimit { get; set; }
    }
}
