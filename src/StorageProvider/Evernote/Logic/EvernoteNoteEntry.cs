using System;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using Evernote.EDAM.Type;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic
{
    /// <summary>
    /// A note as a file: its title is the name and its first resource the content
    /// </summary>
    internal class EvernoteNoteEntry : BaseFileEntry
    {
        public EvernoteNoteEntry(Note note, IStorageProviderService service, IStorageProviderSession session)
            : base(note.Title, note.Guid, GetLength(note), ToDateTime(note.Updated), service, session)
        {
            ENNote = note;
        }

        public Note ENNote { get; private set; }

        /// <summary>
        /// Evernote times are milliseconds since 1970 (UTC); they are shown in local time.
        /// </summary>
        internal static DateTime ToDateTime(long milliseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
        }

        private static long GetLength(Note note)
        {
            if (note.Resources != null && note.Resources.Count > 0 && note.Resources[0].Data != null)
            {
                return note.Resources[0].Data.Size;
            }
            return note.ContentLength;
        }
    }
}
