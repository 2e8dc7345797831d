// Stand-in for the Evernote SDK: the note store client (notebooks, notes and their resources).
using System.Collections.Generic;
using Evernote.EDAM.Type;
using Thrift.Protocol;

namespace Evernote.EDAM.NoteStore
{
    public static class NoteStore
    {
        /// <summary>Calls the note store at the address of the protocol's transport.</summary>
        public class Client
        {
            private readonly TProtocol protocol;

            /// <summary>
            /// This stub keeps a single protocol and sends each call as JSON through its transport
            /// via ServiceCall. The Evernote SDK client instead writes Thrift messages through its
            /// protocols.
            /// </summary>
            public Client(TProtocol protocol)
            {
                this.protocol = protocol;
            }

            public List<Notebook> listNotebooks(string authenticationToken)
            {
                return ServiceCall.Invoke<List<Notebook>>(protocol, "listNotebooks", authenticationToken);
            }

            /// <summary>At most maxNotes notes that match the filter, from offset on.</summary>
            public NoteList findNotes(string authenticationToken, NoteFilter filter, int offset, int maxNotes)
            {
                return ServiceCall.Invoke<NoteList>(protocol, "findNotes", authenticationToken, filter, offset, maxNotes);
            }

            public Notebook getNotebook(string authenticationToken, string guid)
            {
                return ServiceCall.Invoke<Notebook>(protocol, "getNotebook", authenticationToken, guid);
            }

            public Notebook createNotebook(string authenticationToken, Notebook notebook)
            {
                return ServiceCall.Invoke<Notebook>(protocol, "createNotebook", authenticationToken, notebook);
            }

            /// <summary>Returns the update sequence number of the change.</summary>
            public int updateNotebook(string authenticationToken, Notebook notebook)
            {
                return ServiceCall.Invoke<int>(protocol, "updateNotebook", authenticationToken, notebook);
            }

            public Note createNote(string authenticationToken, Note note)
            {
                return ServiceCall.Invoke<Note>(protocol, "createNote", authenticationToken, note);
            }

            public Note updateNote(string authenticationToken, Note note)
            {
                return ServiceCall.Invoke<Note>(protocol, "updateNote", authenticationToken, note);
            }

            /// <summary>Returns the update sequence number of the change.</summary>
            public int deleteNote(string authenticationToken, string guid)
            {
                return ServiceCall.Invoke<int>(protocol, "deleteNote", authenticationToken, guid);
            }

            public Note getNote(string authenticationToken, string guid, bool withContent, bool withResourcesData,
                bool withResourcesRecognition, bool withResourcesAlternateData)
            {
                return ServiceCall.Invoke<Note>(protocol, "getNote", authenticationToken, guid, withContent, withResourcesData,
                    withResourcesRecognition, withResourcesAlternateData);
            }

            public byte[] getResourceData(string authenticationToken, string guid)
            {
                return ServiceCall.Invoke<byte[]>(protocol, "getResourceData", authenticationToken, guid);
            }

            public Note copyNote(string authenticationToken, string noteGuid, string toNotebookGuid)
            {
                return ServiceCall.Invoke<Note>(protocol, "copyNote", authenticationToken, noteGuid, toNotebookGuid);
            }
        }
    }

    /// <summary>Which notes findNotes returns.</summary>
    public class NoteFilter
    {
        /// <summary>
        /// This stub filter carries only a notebook GUID, while the SDK's NoteFilter also has
        /// search words, ordering and other criteria.
        /// </summary>
        public string NotebookGuid { get; set; }
    }

    /// <summary>One page of findNotes.</summary>
    public class NoteList
    {
        public int StartIndex { get; set; }
        public int TotalNotes { get; set; }
        public List<Note> Notes { get; set; }
    }
}
