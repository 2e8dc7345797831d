using System;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Evernote.EDAM.Type;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic
{
    /// <summary>
    /// A notebook as a folder of notes, or the root, whose children are the notebooks
    /// </summary>
    internal class EvernoteNoteBookEntry : BaseDirectoryEntry
    {
        /// <summary>
        /// The root entry "/": it has no notebook
        /// </summary>
        public EvernoteNoteBookEntry(IStorageProviderService service, IStorageProviderSession session)
            : base("/", 0, DateTime.Now, service, session)
        {
        }

        public EvernoteNoteBookEntry(Notebook notebook, IStorageProviderService service, IStorageProviderSession session)
            : base(notebook.Name, notebook.Guid, 0, EvernoteNoteEntry.ToDateTime(notebook.ServiceUpdated), service, session)
        {
            NoteBook = notebook;
        }

        public Notebook NoteBook { get; private set; }

        public bool IsRoot
        {
            get { return NoteBook == null; }
        }
    }
}
