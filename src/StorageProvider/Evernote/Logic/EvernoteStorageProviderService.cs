/*
 * Maps the SharpBox storage model onto Evernote: the root directory lists notebooks, each notebook
 * is a directory, and each note is a file whose first attached resource carries the file's bytes.
 * The constructor builds a Thrift user-store client for the sandbox or production host.
 * CreateSession then calls Authorize, which stores the decoded token in TokenKey, asks the user
 * store for the note-store URL, builds the note-store client and proves the session by requesting
 * the root. Note and notebook operations rely on the shared TokenKey and noteStore fields, so
 * Authorize must have succeeded first. Most failures are funnelled through
 * ParseEvernoteCodeToSharpBoxException, so callers see SharpBoxException codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Web;
using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;
using Evernote.EDAM.Error;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Token;
using AppLimit.CloudComputing.SharpBox.Common.Net;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Context;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth.Impl;
using AppLimit.CloudComputing.SharpBox.Common;
using AppLimit.CloudComputing.SharpBox.Exceptions;
using AppLimit.CloudComputing.SharpBox.StorageProvider.BaseObjects;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using System.Security.Cryptography;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Evernote.Logic
{
    using Thrift.Transport;
    using Thrift.Protocol;

    /// <summary>
    /// Instance state is the two Thrift clients and TokenKey; a second Authorize on the same
    /// instance replaces TokenKey and the note-store client, and every note operation uses whatever
    /// they hold at that moment.
    /// </summary>
    internal class EvernoteStorageProviderService : GenericStorageProviderService
    {
        /// <summary>
        /// Keys under which StoreToken writes and LoadToken reads token parts; the Cred pair holds
        /// the access token's key and secret, not a user name or password.
        /// </summary>
        public const string TokenEvernoteCredUsername = "TokenEvernoteUsername";
        public const string TokenEvernoteCredPassword = "TokenEvernotePassword";
        /// <summary>
        /// For a request token these two keys hold the token's own key and secret; for a full token
        /// they hold the consumer key and secret.
        /// </summary>
        public const string TokenEvernoteAppKey = "TokenEvernoteAppKey";
        public const string TokenEvernoteAppSecret = "TokenEvernoteAppSecret";

        /// <summary>
        /// Host roots chosen by EvernoteBaseUrl through IsSandBox; the user-store endpoint is the
        /// chosen root plus /edam/user.
        /// </summary>
        public const string SandBoxEvernoteBaseUrl = "https://sandbox.evernote.com";
        public const string ProductionEvernoteBaseUrl = "https://www.evernote.com";
        private const string EvernoteOAuthSuffix = "/oauth";
        private const string EvernoteOAuthAuthTokenSuffix = "/oauth";
        public const string EvernoteApiVersion = "{0}";

        /// <summary>
        /// userStore is built in the constructor, while noteStore is built only in Authorize from
        /// the URL the user store returns, so noteStore is null until a session has been created.
        /// </summary>
        UserStore.Client userStore;
        NoteStore.Client noteStore;

        /// <summary>
        /// OAuth endpoint derived from the current host, so it switches with IsSandBox.
        /// </summary>
        public static string EvernoteOAuthUrl
        {
            get
            {
                return EvernoteBaseUrl + EvernoteOAuthSuffix;
            }
        }

        /// <summary>
        /// Authorization page address: the current host plus /OAuth.action, following IsSandBox at
        /// the moment it is read.
        /// </summary>
        public static string EvernoteOAuthAuthTokenUrl
        {
            get
            {
                return EvernoteBaseUrl + "/OAuth.action";
            }
        }

        /// <summary>
        /// Evaluated on every access, so changing IsSandBox moves all derived URLs at once, but not
        /// the user-store client already built in the constructor.
        /// </summary>
        public static string EvernoteBaseUrl
        {
            get
            {
                
                if(!IsSandBox)
                    return ProductionEvernoteBaseUrl ;
                else
                {
                    return SandBoxEvernoteBaseUrl;
                }
            }
        }

        /// <summary>
        /// IsSandBox has to be set before construction, because the user-store endpoint is fixed
        /// here.
        /// </summary>
        public EvernoteStorageProviderService()
        {
            InitializeUrlAndUserStore();
        }

        private void InitializeUrlAndUserStore()
        { 
            try{
                // Any failure while building the Uri or the client is converted with the command
                // name "initialize".
                TProtocol userStoreProtocol = new TBinaryProtocol(new THttpClient(new Uri(EvernoteBaseUrl + "/edam/user")));
                userStore = new UserStore.Client(userStoreProtocol);
            }
            catch(Exception e)
            {
                throw(ParseEvernoteCodeToSharpBoxException(e, "initialize"));
            }
        }

        /// <summary>
        /// Decoded access token sent with every Thrift call; set by Authorize and again by both
        /// GetMetaData overloads, and replaced by developerToken when IsSandBox is on and a
        /// developer token is set.
        /// </summary>
        string TokenKey;

        /// <summary>
        /// Static, so the host choice is shared by every instance in the process.
        /// </summary>
        public static bool IsSandBox = false;
        public static string developerToken { get; set; }

        /// <summary>
        /// Returns true only for EvernoteToken instances, including any subclass of it.
        /// </summary>
        public override bool VerifyAccessTokenType(ICloudStorageAccessToken token)
        {
            return token is EvernoteToken;
        }

        /// <summary>
        /// Both arguments are passed on through as casts; Authorize does the server work and
        /// returns the session only after the root lookup succeeds.
        /// </summary>
        public override IStorageProviderSession CreateSession(ICloudStorageAccessToken token, ICloudStorageConfiguration configuration)
        {
            EvernoteToken evernoteToken = token as EvernoteToken;
            EvernoteConfiguration evernoteConfiguration = configuration as EvernoteConfiguration;
            return Authorize(evernoteToken,evernoteConfiguration);
        }

        /// <summary>
        /// Resolves a path of at most two levels, notebook name then note title, either from the
        /// root (null or root parent) or relative to a notebook parent. Example: "/Work/Plan.pdf"
        /// with a null parent splits into ["Work","Plan.pdf"], finds the notebook named Work, then
        /// pages through its notes for the title Plan.pdf. Segments past the second are ignored,
        /// matching is exact and case-sensitive, and the first match wins.
        /// </summary>
        public override ICloudFileSystemEntry RequestResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent, bool refreshChildren = false)
        {
            try
            {
                // Empty segments are dropped, so "/" and "" both give zero segments and "//Work/"
                // gives just ["Work"].
                string[] pathSegments = Name.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                
                Notebook nb = null;
                string noteTitle = "";

                EvernoteNoteBookEntry nDirEntry = null;
                // A null parent or the root entry means the first segment names a notebook.
                if (parent == null || (parent != null && (parent as EvernoteNoteBookEntry).IsRoot))
                {
                    // Fetched even for the root request, which is why GetRootBySession doubles as
                    // a live check of the token.
                    List<Notebook> notebookList = noteStore.listNotebooks(TokenKey);
                    if (pathSegments.Length == 0)
                    {
                        // if this is the request for !root!
                        nDirEntry = new EvernoteNoteBookEntry(this, session);

                        // add specific treatments
                        // and set the parent node
                        nDirEntry.Parent = parent;

                        return nDirEntry;
                    }

                    // Linear scan over all notebooks; with duplicate names the first one in the
                    // server's order is taken.
                    foreach (Notebook enbook in notebookList)
                    {
                        if (enbook.Name == pathSegments[0])
                        {
                            nb = enbook;

                            // create directory entry
                            nDirEntry = new EvernoteNoteBookEntry(nb, this, session);

                            // add specific treatments
                            // and set the parent node
                            nDirEntry.Parent = parent;

                            // A one-segment path returns the notebook directory itself; otherwise
                            // the loop stops and the note lookup below continues with this
                            // notebook.
                            if (pathSegments.Length == 1)
                            {
                                return nDirEntry;
                            }

                            break;
                        }
                    }

                    // If no notebook matched, noteTitle is still set here but nb stays null and
                    // the check below throws.
                    if (pathSegments.Length > 1)
                    {
                        noteTitle = pathSegments[1];
                    }
                }
                else if (parent is EvernoteNoteBookEntry)
                {
                    // find the noteBookEntry
                    nDirEntry = parent as EvernoteNoteBookEntry;
                    // Relative to a notebook, the first segment is the note title and further
                    // segments are ignored.
                    nb = nDirEntry.NoteBook;
                    noteTitle = pathSegments[0];
                }

                // Raised inside the try, so the catch passes it to
                // ParseEvernoteCodeToSharpBoxException, which rethrows a SharpBoxException
                // unchanged.
                if (nb == null)
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, "Cannot find the Notebook with given name", Name);
                }

                // search for the resource entry
                List<Note> noteList = new List<Note>();

                // Loads every note of the notebook, 50 per request, before matching titles, so a
                // large notebook costs several round trips per lookup.
                GetNoteList(nb, ref noteList);
                // Titles compare exactly; duplicate titles resolve to the first note returned.
                foreach (Note en in noteList)
                {
                    if (en.Title == noteTitle)
                    {
                        EvernoteNoteEntry nEntry = new EvernoteNoteEntry(en, this, session);
                        nEntry.Parent = nDirEntry;
                        return nEntry;

                    }

                }


                // Reached when the notebook exists but none of its notes has the requested title.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, "Cannot find the Notebook with given name", Name);
            }

            catch (Exception e)
            {
                throw (ParseEvernoteCodeToSharpBoxException(e, "request resource", Name));
            }
        }

        /// <summary>
        /// Appends all notes of nb to noteList by requesting pages of 50 starting at offset and
        /// recursing while the server reports more. Example with TotalNotes 120: offsets 0 and 50
        /// return 50 notes each, offset 100 returns 20, and 120 &gt; 20 + 100 is false, so it stops
        /// with 120 notes.
        /// </summary>
        void GetNoteList(Notebook nb, ref List<Note> noteList, int offset = 0)
        {
            try
            {
                int maximumPerService = 50;
                NoteFilter filter = new NoteFilter();
                filter.NotebookGuid = nb.Guid;

                NoteList noteData = noteStore.findNotes(TokenKey, filter, offset, maximumPerService);
                foreach (Note enote in noteData.Notes)
                {
                    noteList.Add(enote);
                }

                // StartIndex plus the number of notes in this page is the position after the page;
                // once that reaches TotalNotes there is nothing left to fetch.
                if (noteData.TotalNotes > noteData.Notes.Count + noteData.StartIndex)
                {
                    offset += maximumPerService;
                    GetNoteList(nb, ref noteList, offset);
                }
            }
            catch (Exception e)
            {
                // Errors from any page, including nested calls, end up here; a nested call has
                // already converted its error, and SharpBoxException passes through unchanged.
                throw (ParseEvernoteCodeToSharpBoxException(e, "get nodes", nb.Name));
            }
        }

        /// <summary>
        /// Fills an entry's children from the server: the root gets one child per notebook, a
        /// notebook gets one child per note, and a note entry is left as it is.
        /// </summary>
        public override void RefreshResource(IStorageProviderSession session, ICloudFileSystemEntry resource)
        {
            try
            {
                // Notes have no children, so nothing is fetched for them.
                if (resource is EvernoteNoteEntry)
                {
                }
                else if (resource is EvernoteNoteBookEntry)
                {
                    EvernoteNoteBookEntry nbEntry = resource as EvernoteNoteBookEntry;
                    if (nbEntry.IsRoot)
                    {
                        // root
                        List<Notebook> notebooklist = noteStore.listNotebooks(TokenKey);
                        foreach (Notebook enotebook in notebooklist)
                        {
                            // Each notebook becomes a child directory entry; the new entries get
                            // no Parent set here.
                            nbEntry.AddChild(new EvernoteNoteBookEntry(enotebook, this, session));
                        }
                    }
                    else
                    {
                        // refresh the notebook
                        Notebook nb = noteStore.getNotebook(TokenKey, nbEntry.NoteBook.Guid);

                        List<Note> noteList = new List<Note>();
                        GetNoteList(nb, ref noteList);

                        foreach (Note enote in noteList)
                        {
                            nbEntry.AddChild(new EvernoteNoteEntry(enote, this, session));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw (ParseEvernoteCodeToSharpBoxException(e, "refresh resource", resource.Name));
            }
        }

        /// <summary>
        /// Creates a notebook when the parent is null, the root, or not a notebook entry, and
        /// otherwise a note carrying only a title and notebook GUID inside the parent notebook. The
        /// returned entry has its Parent set but is not added to the parent's children.
        /// </summary>
        public override ICloudFileSystemEntry CreateResource(IStorageProviderSession session, string Name, ICloudDirectoryEntry parent)
        {
            EvernoteNoteBookEntry notebookEntry = parent as EvernoteNoteBookEntry;


            if (notebookEntry == null || notebookEntry.IsRoot)
            {
                try
                {
                    Notebook notebook = new Notebook();
                    notebook.Name = Name;
                    // The notebook returned by the server, with its assigned GUID, backs the new
                    // entry.
                    return new EvernoteNoteBookEntry(noteStore.createNotebook(TokenKey, notebook), this, session) { Parent = parent };
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "create note", Name));
                }
                
            }
            else
            {
                try
                {
                    Note note = new Note();
                    note.Title = Name;
                    // Links the note to the parent's notebook; the server assigns the note's own
                    // GUID, which the returned note carries.
                    note.NotebookGuid = notebookEntry.NoteBook.Guid;

                    return new EvernoteNoteEntry(noteStore.createNote(TokenKey, note), this, session) { Parent = parent };
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "create notebook", Name));
                }
            }
            
        }

        /// <summary>
        /// Only notes can be deleted; notebooks and any other entry types throw
        /// ErrorFileTypeNotSupport without a server call. The entry is not removed from its
        /// parent's children here.
        /// </summary>
        public override void DeleteResource(IStorageProviderSession session, ICloudFileSystemEntry entry)
        {
            if (entry is EvernoteNoteEntry)
            {
                try
                {
                    EvernoteNoteEntry eenEntry = entry as EvernoteNoteEntry;
                    noteStore.deleteNote(TokenKey, eenEntry.ENNote.Guid);
                }
                catch (Exception e) 
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "delete resource", entry.Name));
                }
            }
            else
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport,
                    new InvalidOperationException("Cannot delete a notebook"));
        }

        /// <summary>
        /// Renames by changing the cached Notebook name or Note title and sending that object back;
        /// the entry's own Name changes only after the update call returns without throwing.
        /// </summary>
        public override void RenameResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, string newName)
        {
            if (fsentry is EvernoteNoteBookEntry)
            {
                // it is a notebook
                try
                {
                    EvernoteNoteBookEntry enbEntry = fsentry as EvernoteNoteBookEntry;

                    enbEntry.NoteBook.Name = newName;
                    noteStore.updateNotebook(TokenKey, enbEntry.NoteBook);

                    enbEntry.Name = newName;
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "rename note book", fsentry.Name));
                }
            }
            else if (fsentry is EvernoteNoteEntry)
            {
                // it is a note
                try
                {
                    EvernoteNoteEntry enEntry = fsentry as EvernoteNoteEntry;

                    enEntry.ENNote.Title = newName;
                    noteStore.updateNote(TokenKey, enEntry.ENNote);

                    enEntry.Name = newName;
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "rename note", fsentry.Name));
                }
            }
            else
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new System.ArgumentException("Invalid Parameters"));

        }

        /// <summary>
        /// A request token stores its key and secret; a full token stores its key
        /// and secret as the credential pair together with the consumer key and secret. LoadToken
        /// reads the same keys back.
        /// </summary>
        public override void StoreToken(IStorageProviderSession session, Dictionary<string, string> tokendata, ICloudStorageAccessToken token)
        {
            if (token is EvernoteRequestToken)
            {
                var reqToken = token as EvernoteRequestToken;
                
                // Dictionary.Add throws ArgumentException when tokendata already holds one of
                // these keys, so the caller must pass a dictionary without them.
                tokendata.Add(TokenEvernoteAppKey, reqToken.RealToken.TokenKey);
                tokendata.Add(TokenEvernoteAppSecret, reqToken.RealToken.TokenSecret);

            }
            else
            {
                // Every token that is not a request token is handled as an EvernoteToken.
                EvernoteToken etoken = token as EvernoteToken;
                tokendata.Add(TokenEvernoteCredPassword, etoken.TokenSecret);
                tokendata.Add(TokenEvernoteCredUsername, etoken.TokenKey);

                tokendata.Add(TokenEvernoteAppKey, etoken.BaseTokenInformation.ConsumerKey);
                tokendata.Add(TokenEvernoteAppSecret, etoken.BaseTokenInformation.ConsumerSecret);
            }
        }

        /// <summary>
        /// Chooses the token type by comparing the TokenCredType entry, which this method does not
        /// write, with the full type name that Type.ToString returns. A missing key makes the
        /// dictionary indexer throw KeyNotFoundException; an unknown type name throws
        /// InvalidCastException.
        /// </summary>
        public override ICloudStorageAccessToken LoadToken(Dictionary<string, string> tokendata)
        {
            string credTypeName = tokendata["TokenCredType"];
            if (credTypeName.Equals(typeof(EvernoteToken).ToString()))
            {
                string tokenSecret = tokendata[TokenEvernoteCredPassword];
                string tokenKey = tokendata[TokenEvernoteCredUsername];

                // Rebuilds the consumer key and secret that BuildSessionFromAccessToken later uses
                // to sign requests.
                EvernoteBaseTokenInformation info = new EvernoteBaseTokenInformation();
                info.ConsumerKey = tokendata[TokenEvernoteAppKey];
                info.ConsumerSecret = tokendata[TokenEvernoteAppSecret];

                return new EvernoteToken(tokenKey, tokenSecret, info);
            }
            if (credTypeName.Equals(typeof(EvernoteRequestToken).ToString()))
            {
                string requestTokenSecret = tokendata[TokenEvernoteAppSecret];

                // The request token is rebuilt from the AppKey/AppSecret pair, mirroring the
                // request-token branch of StoreToken.
                OAuthToken token = new OAuthToken(tokendata[TokenEvernoteAppKey], requestTokenSecret);

                return new EvernoteRequestToken(token);
            }


            throw new InvalidCastException("Token type not supported through this provider");
        }

        /// <summary>
        /// Notes have no direct URL in this provider; every call throws NotSupportedException.
        /// </summary>
        public override string GetResourceUrl(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, string additionalPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the bytes of the note's first resource as an in-memory stream; directory entries
        /// are refused, and a note without resources gives ErrorInvalidResource. The whole resource
        /// is loaded before the stream is returned.
        /// </summary>
        public override Stream CreateDownloadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry)
        {
            if (!(fileSystemEntry is ICloudDirectoryEntry))
            {
                try
                {
                    // An entry that UploadFile made is a plain file entry that holds its note's GUID.
                    EvernoteNoteEntry noteEntry = fileSystemEntry as EvernoteNoteEntry
                        ?? new EvernoteNoteEntry(noteStore.getNote(TokenKey, fileSystemEntry.ID, false, false, false, false), this, session);

                    // it is a note, return the data of its first resource
                    if (noteEntry.ENNote.Resources != null && noteEntry.ENNote.Resources.Count > 0)
                    {
                        String resourceGuid = noteEntry.ENNote.Resources[0].Guid;
                        // getResourceData returns the resource body as an array, and MemoryStream
                        // wraps it, so reading the stream needs no further server calls.
                        return new MemoryStream(noteStore.getResourceData(TokenKey, resourceGuid));
                    }
                    else
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, new FileNotFoundException("Failed to get the resource in note"), fileSystemEntry.Name);
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "download note", fileSystemEntry.Name));
                }
            }
            else
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport,
                    new InvalidOperationException("Notebook cannot be downloaded"));
        }

        /// <summary>
        /// Uploads go only through UploadResourceContent, which sends the whole file in one call;
        /// streaming upload is refused.
        /// </summary>
        public override Stream CreateUploadStream(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, long uploadSize)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Nothing to finish: downloads are already complete MemoryStreams and uploads do not use a
        /// stream from CreateUploadStream.
        /// </summary>
        public override void CommitStreamOperation(IStorageProviderSession session, ICloudFileSystemEntry fileSystemEntry, nTransferDirection Direction, Stream NotDisposedStream)
        {
        }

        /// <summary>
        /// Moves a note by rewriting its NotebookGuid and sending the note back. The cached note
        /// keeps the new notebook GUID, but the entry's Parent and the directories' child lists are
        /// not changed here. Any other combination of entry types throws ErrorFileTypeNotSupport.
        /// </summary>
        public override void MoveResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            if (fsentry is EvernoteNoteEntry && newParent is EvernoteNoteBookEntry)
            {
                try
                {
                    EvernoteNoteEntry noteEntry = fsentry as EvernoteNoteEntry;
                    EvernoteNoteBookEntry notebookEntry = newParent as EvernoteNoteBookEntry;
                    noteEntry.ENNote.NotebookGuid = notebookEntry.NoteBook.Guid;
                    Note newnote = noteStore.updateNote(TokenKey, noteEntry.ENNote);
                    // A null result becomes a plain Exception, which the catch then hands to
                    // ExceptionParser through ParseEvernoteCodeToSharpBoxException.
                    if (newnote == null)
                        throw new Exception("Move note failed");

                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "move note", fsentry.Name));
                }
            }
            else
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport, "NoteBook cannot be copied");

        }

        /// <summary>
        /// Copies a note on the server into the target notebook and returns a new entry for the
        /// copy, added as a child of newParent with its Parent set.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent)
        {
            if (fsentry is EvernoteNoteEntry && newParent is EvernoteNoteBookEntry)
            {
                try
                {
                    EvernoteNoteEntry noteEntry = fsentry as EvernoteNoteEntry;
                    EvernoteNoteBookEntry notebookEntry = newParent as EvernoteNoteBookEntry;

                    Note newnote = noteStore.copyNote(TokenKey, noteEntry.ENNote.Guid, notebookEntry.NoteBook.Guid);
                    if (newnote == null)
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, "Copy note failed");


                    EvernoteNoteEntry copyEntry = new EvernoteNoteEntry(newnote, this, session);

                    // and add this entry to the container
                    if (newParent != null)
                    {
                        (newParent as BaseDirectoryEntry).AddChild(copyEntry);

                        // update the parent pointer
                        copyEntry.Parent = newParent;

                    }

                    return copyEntry;

                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "copy note", fsentry.Name));
                }
            }
            else
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport, "NoteBook cannot be copied");
        }

        /// <summary>
        /// Two server steps: copyNote, then updateNote through RenameResource on the copy. If the
        /// rename fails, the copy stays on the server under its original title.
        /// </summary>
        public override ICloudFileSystemEntry CopyResource(IStorageProviderSession session, ICloudFileSystemEntry fsentry, ICloudDirectoryEntry newParent, string newName)
        {
            ICloudFileSystemEntry newCopyFile = CopyResource(session, fsentry, newParent);
            RenameResource(session, newCopyFile, newName);
            return newCopyFile;
        }

        /// <summary>
        /// Account-level keys that GetMetaData(session, keys) can answer; a new list is built on
        /// each call.
        /// </summary>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session)
        {
            List<string> metadataKeys = new List<string>();
            metadataKeys.Add("UserName");
            metadataKeys.Add("UserID");
            metadataKeys.Add("MaximumFileSize");
            return metadataKeys;
        }

        /// <summary>
        /// Per-entry keys for GetMetaData and SetMetaData with a file entry; the entry argument
        /// does not change the list.
        /// </summary>
        public override List<string> GetSupportedMetadataList(IStorageProviderSession session, ICloudFileSystemEntry fileObject)
        {
            List<string> metadataKeys = new List<string>();
            metadataKeys.Add("ItemName");
            metadataKeys.Add("ItemModified");
            metadataKeys.Add("ItemSize");
            metadataKeys.Add("ItemType");
            metadataKeys.Add("ItemId");
            return metadataKeys;
        }

        /// <summary>
        /// Answers account metadata from one getUser call. Each unsupported key maps to a
        /// SharpBoxException value rather than throwing, and supported keys map to strings.
        /// Example: keys [UserID, Color] give UserID mapped to the user's numeric id as text and
        /// Color mapped to an ErrorMetadataKeyNotSupport exception.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, List<string> keys)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // noKeySupported stays true only when no requested key is supported; the service is
            // then not contacted and only the error entries are returned. An empty key list also
            // returns an empty result without a call.
            bool noKeySupported = true;
            
            foreach (string key in keys)
            {
                if (!GetSupportedMetadataList(session).Contains(key))
                    result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new System.ArgumentException("Invalid metadata key"), key));
                else
                    noKeySupported = false;
            }

            if (noKeySupported)                    
                return result;

            // Refreshes the shared TokenKey from the session the same way Authorize does, so this
            // call also changes the token that later note operations send.
            TokenKey = ((session.SessionToken) as OAuthToken).TokenKey;
            TokenKey = HttpUtility.UrlDecode(TokenKey);
            if(IsSandBox && !string.IsNullOrEmpty(developerToken))
            {
                TokenKey = developerToken;//using developer Token to avoid limitation in developer sandbox
            }

            // These calls are outside any try, so Thrift and EDAM exceptions reach the caller
            // unconverted.
            User user = userStore.getUser(TokenKey);

            userStore.getPublicUserInfo(user.Username);

            
            foreach (string key in keys)
            {
                // Skips keys that already hold an error value, and a supported key listed twice
                // keeps only its first value; an unsupported key listed twice has already thrown
                // ArgumentException in the first loop.
                if (!result.ContainsKey(key))
                {
                    switch (key)
                    {
                        case "UserName": 
                            // use the user's name when available, otherwise the account name
                            if (!String.IsNullOrEmpty(user.Name))
                            {
                                result.Add(key, user.Name);
                            }
                            else
                            {
                                result.Add(key, user.Username);
                            }
                            break;
                        case "UserID": result.Add(key, user.Id.ToString()); break;
                        // UploadLimit from the user's accounting record is returned as a decimal
                        // string, which tryUpdateUploadLimit parses back to long.
                        case "MaximumFileSize": result.Add(key, user.Accounting.UploadLimit.ToString()); break; // bytes
                        default: result.Add(key, ""); break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same two-pass pattern as the account overload: unsupported keys get error values, and
        /// the server is contacted only when at least one key is supported, while the answers
        /// themselves come from fileObject and its cached notebook or note.
        /// </summary>
        public override Dictionary<string, object> GetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, List<string> keys)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            bool noKeySupported = true;

            foreach (string key in keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                    result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new System.ArgumentException("Invalid metadata key"), key));
                else
                    noKeySupported = false;
            }
            if (noKeySupported)     
                return result;

            TokenKey = ((session.SessionToken) as OAuthToken).TokenKey;
            TokenKey = HttpUtility.UrlDecode(TokenKey);
            if (IsSandBox && !string.IsNullOrEmpty(developerToken))
            {
                TokenKey = developerToken;//using developer Token to avoid limitation in developer sandbox
            }

            User user = userStore.getUser(TokenKey);

            userStore.getPublicUserInfo(user.Username);

            EvernoteNoteBookEntry enbookEntry = fileObject as EvernoteNoteBookEntry;
            EvernoteNoteEntry ennoteEntry = fileObject as EvernoteNoteEntry;

            foreach (string key in keys)
            {
                if (!result.ContainsKey(key))
                {
                    switch (key)
                    {
                        case "ItemName": result.Add(key, fileObject.Name); break;
                        // Values come from the entry as last loaded, not from a fresh server read.
                        case "ItemModified": result.Add(key, fileObject.Modified.ToString()); break;
                        case "ItemSize": result.Add(key, fileObject.Length.ToString()); break;
                        // For entries that are neither notebook nor note, ItemType and ItemId get
                        // no result entry at all.
                        case "ItemType":
                            {
                                if (enbookEntry != null)
                                    result.Add(key, "Notebook");
                                else if (ennoteEntry != null)
                                    result.Add(key, "Note");
                                break;
                            }
                        case "ItemId":
                            {
                                    if (enbookEntry != null)
                                        result.Add(key, enbookEntry.NoteBook.Guid);
                                    else if (ennoteEntry != null)
                                        result.Add(key, ennoteEntry.ENNote.Guid);
                                    break;
                            }
                        default: result.Add(key, ""); break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Account metadata is read-only: every key gets an error value, ErrorMetadataKeyNotSupport
        /// for unknown keys and ErrorMetadataKeyReadonly for known ones, and nothing is sent to the
        /// server.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, Dictionary<string, string> keyvalueDict)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            foreach (string key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session).Contains(key))

                    result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport
                        , new System.ArgumentException("Invalid metadata key"), key));
                else
                    // all keys are readonly in this version
                    result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                        new System.NotSupportedException("The metadata key is read only"), key));
            }

            return result;
        }

        /// <summary>
        /// Only ItemName is writable, through RenameResource; a successful rename adds no result
        /// entry, so an empty result means every key was applied. The other known keys get
        /// ErrorMetadataKeyReadonly values.
        /// </summary>
        public override Dictionary<string, object> SetMetaData(IStorageProviderSession session, ICloudFileSystemEntry fileObject, Dictionary<string, string> keyvalueDict)
        {

            Dictionary<string, object> result = new Dictionary<string, object>();

            bool noKeySupported = true;

            foreach (string key in keyvalueDict.Keys)
            {
                if (!GetSupportedMetadataList(session, fileObject).Contains(key))
                    result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyNotSupport, new System.ArgumentException("Invalid metadata key"), key));
                else
                    noKeySupported = false;
            }
            if (noKeySupported)
                return result;

            foreach (string key in keyvalueDict.Keys)
            {
                if (!result.ContainsKey(key))
                {
                    string newValue = keyvalueDict[key];
                    switch (key)
                    {
                        case "ItemName":
                            {
                                // A failed rename throws out of this method, so keys after it are
                                // not processed.
                                RenameResource(session, fileObject, newValue);
                                break;
                            }
                        case "ItemModified":
                        case "ItemType":
                        case "ItemSize":
                        case "ItemId":
                            result.Add(key, new SharpBoxException(SharpBoxErrorCodes.ErrorMetadataKeyReadonly,
                                new System.NotSupportedException("The metadata key is read only"), key));
                            break;
                        default:
                            break;
                    }
                }
            }

            return result;
        }
        #region helper functions
        /// <summary>
        /// Builds the session, derives TokenKey, opens the note-store client at the URL the user
        /// store reports for this token, and confirms the setup by loading the root. Every failure
        /// leaves as a SharpBoxException.
        /// </summary>
        private EvernoteStorageProviderSession Authorize(EvernoteToken token, EvernoteConfiguration configuration)
        {
            try
            {
                LogManager.Log("***Enter***");
                EvernoteStorageProviderSession session = BuildSessionFromAccessToken(token, configuration);


                TokenKey = ((session.SessionToken) as OAuthToken).TokenKey;
                // The token key is URL-decoded before use, so a key kept in encoded form, such as
                // %3A for a colon, reaches the server decoded.
                TokenKey = HttpUtility.UrlDecode(TokenKey);
                LogManager.Log("Token obtained");
                if (IsSandBox && !string.IsNullOrEmpty(developerToken))
                {
                    TokenKey = developerToken;//using developer Token to avoid limitation in developer sandbox
                    LogManager.Log("Use developer token");
                }

                // First server call of the session; its failures land in the catch blocks below.
                string noteStoreUrl = userStore.getNoteStoreUrl(TokenKey);
                LogManager.Log(string.Format("noteStoreUrl:{0},", noteStoreUrl));
                TProtocol noteStoreProtocol = new TBinaryProtocol(new THttpClient(new Uri(noteStoreUrl)));
                noteStore = new NoteStore.Client(noteStoreProtocol);

                // Returns the same session object once the root lookup has succeeded.
                return GetRootBySessionExceptionHandled(session);
            }
            catch (TTransportException e)
            {
                LogManager.Log(string.Format("TTransportException occur:{0},type:{1}",e.Message,e.Type));
                // Only transport errors from getNoteStoreUrl reach this block; those from the root
                // lookup are already SharpBoxExceptions, which the next catch passes through
                // unchanged. Unknown-type transport errors are reported as a ConnectFailure
                // WebException against the current host.
                if (e.Type == TTransportException.ExceptionType.Unknown)
                    throw ExceptionParser.GetSharpBoxException(new WebException("Connection failed", e, WebExceptionStatus.ConnectFailure, null), "", "", EvernoteBaseUrl);
                else
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorHttpRequest, e);
            }
            catch (Exception error)
            {
                LogManager.Log(error);
                throw (ParseEvernoteCodeToSharpBoxException(error, "Authorize"));
            }
        }

        /// <summary>
        /// Runs the root lookup and turns its failures into SharpBoxException, mapping HTTP 401 or
        /// 403, direct or as InnerException, to ErrorInvalidCredential.
        /// </summary>
        private EvernoteStorageProviderSession GetRootBySessionExceptionHandled(EvernoteStorageProviderSession session)
        {
            try
            {
                LogManager.Log("***Enter***");
                ICloudDirectoryEntry rootEntry = GetRootBySession(session);
                // RequestResource returns a notebook entry for the root, so null here means the
                // result was not a directory entry.
                if (rootEntry == null)
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, new Exception("Create session failed"));
                else
                {

                    LogManager.Log("***Exit***");
                    return session;
                }


            }
            catch (SharpBoxException sharpBoxEx)
            {
                LogManager.Log(sharpBoxEx);
                throw sharpBoxEx;
            }
            catch (HttpException webEx)
            {
                LogManager.Log(webEx);
                if (webEx != null && (webEx.GetHttpCode() == 403 || webEx.GetHttpCode() == 401))
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential, "Unauthorized",
                                                        webEx);
                else
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, "Failed to get root",
                                                                        webEx, "root");
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                if (ex.InnerException is HttpException &&
                    (((HttpException)ex.InnerException).GetHttpCode() == 403
                    || ((HttpException)ex.InnerException).GetHttpCode() == 401))
                {
                    throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidCredential, "Unauthorized", ex);
                }
                else
                {
                    throw ParseEvernoteCodeToSharpBoxException(ex, "Get Root");
                }

            }
        }

        private ICloudDirectoryEntry GetRootBySession(EvernoteStorageProviderSession session)
        {
            // "/" splits into no segments, so RequestResource returns a fresh root notebook entry
            // after listing notebooks.
            return RequestResource(session, "/", null, false) as ICloudDirectoryEntry;
        }

        /// <summary>
        /// The signing context uses HMAC-SHA1 with the consumer key and secret from the token, and
        /// the session keeps this service as its provider.
        /// </summary>
        public EvernoteStorageProviderSession BuildSessionFromAccessToken(EvernoteToken token,
            EvernoteConfiguration configuration)
        {
            OAuthConsumerContext consumerContext = new OAuthConsumerContext(token.BaseTokenInformation.ConsumerKey,
                                                                            token.BaseTokenInformation.ConsumerSecret,
                                                                            SignatureTypes.HMACSHA1);

            return new EvernoteStorageProviderSession(token, configuration, consumerContext, this);
        }


        /// <summary>
        /// Stores the whole stream as the single resource of a note whose ENML body embeds it by
        /// MD5 hash, creating the note or updating an existing one. The file type comes from the
        /// entry name's extension, and anything GetMimeType does not know is refused before any
        /// server call.
        /// </summary>
        public override void UploadResourceContent(
            IStorageProviderSession session,
            ICloudFileSystemEntry fileSystemEntry,
            Stream targetDataStream, FileOperationProgressChanged progressCallback,
            object progressContext)
        {
            LogManager.Log("***Enter***");

            string resourceMimeType = GetMimeType(fileSystemEntry.Name);
            // This throw is outside the try, so the error reaches the caller directly.
            if (String.IsNullOrEmpty(resourceMimeType))
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport,
                    new ArgumentException("Evernote doesn't support the file format"));

                // uploading with progress notification
                try
                {
                    Note note = null;
                    EvernoteNoteEntry enoteEntry = fileSystemEntry as EvernoteNoteEntry;
                    // With no existing note entry a new note is created, or the note whose GUID an
                    // earlier upload gave the entry is updated; it needs a parent notebook that is
                    // not the root.
                    if (enoteEntry == null)
                    {
                        note = new Note();
                        note.Title = fileSystemEntry.Name;
                        note.Guid = fileSystemEntry.ID;

                        EvernoteNoteBookEntry nbEntry = fileSystemEntry.Parent as EvernoteNoteBookEntry;
                        if (nbEntry != null)
                        {
                            if (!nbEntry.IsRoot)
                            {
                                note.NotebookGuid = nbEntry.NoteBook.Guid;
                            }
                            else
                                throw new SharpBoxException(SharpBoxErrorCodes.ErrorFileTypeNotSupport, new InvalidOperationException("Cannot upload a note to root."));
                        }
                        else
                        {
                            throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidOperation, new InvalidOperationException("No parent notebook is selected"), "upload note");
                        }
                    }
                    else
                    {
                        // An existing note entry reuses its cached note, so its title and notebook
                        // stay as last loaded while content and resources are replaced.
                        note = enoteEntry.ENNote;
                    }


                    // The whole stream is read into memory from its current position, so it must
                    // be seekable with a known Length. Read is called until the array is full or
                    // the stream ends, since it may return fewer bytes than asked for.
                    byte[] binaryArray = new Byte[targetDataStream.Length];
                    int read = 0, count;
                    while (read < binaryArray.Length && (count = targetDataStream.Read(binaryArray, read, binaryArray.Length - read)) > 0)
                        read += count;


                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    // The MD5 of the bytes is both the resource's BodyHash and the hash the
                    // en-media tag uses to point at the resource.
                    byte[] hash = md5.ComputeHash(binaryArray);

                    global::Evernote.EDAM.Type.Data data = new global::Evernote.EDAM.Type.Data();
                    data.Size = binaryArray.Length;
                    data.BodyHash = hash;
                    data.Body = binaryArray;

                    // BitConverter gives dash-separated uppercase pairs; stripping the dashes and
                    // lowercasing turns bytes 0xAB,0x01 into ab01, the hex form placed in the hash
                    // attribute.
                    string hashHex = BitConverter.ToString(hash).Replace("-", "").ToLower();
                    // Minimal ENML document whose only element references the attached resource by
                    // type and hash; any previous note content is replaced.
                    string noteContent = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><!DOCTYPE en-note SYSTEM \"http://xml.evernote.com/pub/enml2.dtd\"><en-note><en-media type=\""
                        + resourceMimeType + "\" hash=\"" + hashHex + "\"/></en-note>";

                    note.Content = noteContent;
                    DateTime start = DateTime.Now;

                    // register with the stream to get the progress callbacks
                    FileDataTransferEventArgs currentFileDataTransferEventArgs = null;


                    // With a callback, progress is reported only twice, 0% before the upload call
                    // and 100% after it, with nothing in between.
                    if (progressCallback != null)
                    {
                        currentFileDataTransferEventArgs = new FileDataTransferEventArgs();
                        currentFileDataTransferEventArgs.CurrentBytes = 0;
                        currentFileDataTransferEventArgs.TotalBytes = binaryArray.Length;
                        currentFileDataTransferEventArgs.PercentageProgress = 0;

                        // callback the connection class with the current
                        // progress indicator
                        progressCallback(this, currentFileDataTransferEventArgs);
                    }


                    global::Evernote.EDAM.Type.Resource resource = new global::Evernote.EDAM.Type.Resource();
                    resource.Mime = resourceMimeType;
                    resource.Data = data;

                    // A fresh list replaces any resources the note had, so an updated note ends up
                    // with exactly this one resource.
                    note.Resources = new List<global::Evernote.EDAM.Type.Resource>();
                    note.Resources.Add(resource);

                    // upload the data
                    try
                    {
                        // A GUID, from the existing note or the entry ID, means update; null means
                        // create, and the new GUID is written back into the entry ID so a later
                        // upload updates the same note.
                        if (note.Guid != null)
                        {

                            noteStore.updateNote(TokenKey, note);
                        }
                        else
                            (fileSystemEntry as BaseFileEntry).ID = noteStore.createNote(TokenKey, note).Guid;
                    }
                    catch (EDAMUserException userException)
                    {
                        LogManager.Log(userException);
                        // ParseEvernoteCodeToSharpBoxException returns for EDAM user errors, so
                        // the result is thrown here, and the outer catch then passes that
                        // SharpBoxException through.
                        throw(ParseEvernoteCodeToSharpBoxException(userException));
                    }

                    // stop the time measurement
                    if (progressCallback != null)
                    {
                        DateTime end = DateTime.Now;

                        currentFileDataTransferEventArgs.CurrentBytes = targetDataStream.Length;
                        currentFileDataTransferEventArgs.TotalBytes = targetDataStream.Length;
                        currentFileDataTransferEventArgs.PercentageProgress = 100;

                        // Rate in kilobits per second over the whole call: 500,000 bytes in 2 s
                        // gives 500,000 × 8 / 1000 / 2 = 2000.
                        double tSec = TimeSpan.FromTicks(end.Ticks - start.Ticks).TotalSeconds;
                        currentFileDataTransferEventArgs.TransferRateTotal =
                            (float)(((targetDataStream.Length * 8) / (float)1000) / tSec);

                        progressCallback(this, currentFileDataTransferEventArgs);

                    }

                    // Records the uploaded size on plain file entries.
                    if (fileSystemEntry is BaseFileEntry)
                        (fileSystemEntry as BaseFileEntry).Length = binaryArray.Length;
                    LogManager.Log("***Exit***");
                }
                catch (Exception e)
                {
                    throw (ParseEvernoteCodeToSharpBoxException(e, "upload", fileSystemEntry.Name));

                }

        }

        /// <summary>
        /// Reads MaximumFileSize through GetMetaData and copies it into the session's
        /// MaxUploadFileSize; any failure, including a parse failure, leaves the limit unchanged.
        /// Calling it also refreshes TokenKey, as GetMetaData does.
        /// </summary>
        private void tryUpdateUploadLimit(IStorageProviderSession session)
        {
            try
            {
                List<String> keys = new List<string>();
                keys.Add("MaximumFileSize");
                Dictionary<string, object> result = GetMetaData(session, keys);
                if (result["MaximumFileSize"] is Exception)
                {
                    throw (result["MaximumFileSize"] as Exception);
                }

                // The value is the decimal string GetMetaData built from UploadLimit.
                long uploadLimit = long.Parse((string)result["MaximumFileSize"]);

                // we limit the upload bandwith in y Evernote provider for free account. 
                // Free users - limit per note
                session.ServiceConfiguration.Limits.MaxUploadFileSize = uploadLimit;
            }
            catch (Exception)
            {

                //ignore any error, because only a limit check
            }
        }

        /// <summary>
        /// Maps a file extension, compared in lower case, to the MIME type used for the resource,
        /// so photo.JPG gives image/jpeg. Unknown or missing extensions give an empty string, which
        /// UploadResourceContent treats as unsupported.
        /// </summary>
        private string GetMimeType(string fileName)
        {
            string result = "";
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".png": result = "image/png"; break;
                case ".jpeg":
                case ".jpg": result = "image/jpeg"; break;
                case ".gif": result = "image/gif"; break;
                case ".pdf": result = "application/pdf"; break;
                case ".rtf": result = "application/rtf"; break;
                case ".bmp": result = "image/bmp"; break;
                case ".tif":
                case ".tiff": result = "image/tiff"; break;
                case ".xlsx": result = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"; break;
                case ".docx": result = "application/vnd.openxmlformats-officedocument.wordprocessingml.document"; break;
                case ".wav": result = "audio/wav"; break;
                case ".mpeg": result = "audio/mpeg"; break;
                case ".amr": result = "audio/amr"; break; // audio but evernote not support 
                default: result = ""; break;
            }
            return result;
        }


        /// <summary>
        /// Converts an exception to a SharpBoxException but throws it directly for every kind
        /// except EDAMUserException and EDAMSystemException, which are returned; callers put throw
        /// in front of the call, so both paths end in a throw. An incoming SharpBoxException is
        /// rethrown unchanged, so errors raised in nested calls are not wrapped twice.
        /// </summary>
        private SharpBoxException ParseEvernoteCodeToSharpBoxException(Exception e, string commandName = "", string resourceName = "")
        {
            if (e is SharpBoxException)
                throw e;
            else if (e is TTransportException)
            {
                TTransportException transportException = e as TTransportException;
                LogManager.Log(string.Format("TTransportException occur:{0},type:{1}", transportException.Message, transportException.Type));
                switch (transportException.Type)
                {
                    case TTransportException.ExceptionType.Unknown: 
                        // The production host is named as the service address here and in the
                        // fallback below, whatever IsSandBox says.
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorCouldNotContactStorageService, e, ProductionEvernoteBaseUrl);
                    case TTransportException.ExceptionType.TimedOut: 
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorHttpTimeout, e); 
                    default: 
                        throw new SharpBoxException(SharpBoxErrorCodes.ErrorUnKnown, e);
                };
            }
            else if (e is EDAMUserException)
            {
                EDAMUserException userException = e as EDAMUserException;
                EDAMErrorCode errorCode = userException.ErrorCode;
                return ParseEDAMException(errorCode, userException, commandName,resourceName);
            }
            else if (e is EDAMSystemException)
            {
                EDAMSystemException systemException = e as EDAMSystemException;
                EDAMErrorCode errorCode = systemException.ErrorCode;
                return ParseEDAMException(errorCode, systemException, commandName,resourceName);
            }
            else if (e is EDAMNotFoundException)
            {
                // A missing note or notebook maps to ErrorInvalidResource with the resource name.
                throw new SharpBoxException(SharpBoxErrorCodes.ErrorInvalidResource, e, resourceName);
            }
            else
            {
                throw ExceptionParser.GetSharpBoxException(e, commandName, resourceName, ProductionEvernoteBaseUrl);
            }
        }

        /// <summary>
        /// Maps an EDAM error code to a SharpBox code and picks the extra argument: commandName for
        /// invalid operations, the rate-limit duration for RATE_LIMIT_REACHED, resourceName for
        /// length and count errors, and none for the rest.
        /// </summary>
        private SharpBoxException ParseEDAMException(EDAMErrorCode errorCode, Exception exception, string commandName, string resourceName)
        {
            SharpBoxErrorCodes errorType = SharpBoxErrorCodes.ErrorUnKnown;
            switch (errorCode)
            {
                case EDAMErrorCode.BAD_DATA_FORMAT:
                case EDAMErrorCode.DATA_REQUIRED:
                case EDAMErrorCode.LIMIT_REACHED:
                case EDAMErrorCode.DATA_CONFLICT:
                case EDAMErrorCode.ENML_VALIDATION:
                case EDAMErrorCode.TOO_MANY:
                case EDAMErrorCode.UNSUPPORTED_OPERATION:
                    errorType = SharpBoxErrorCodes.ErrorInvalidOperation;
                    return new SharpBoxException(errorType, exception, commandName);

                case EDAMErrorCode.RATE_LIMIT_REACHED:
                    errorType = SharpBoxErrorCodes.ErrorRateLimitsReached;
                    string duration = "Unknown";
                    if (exception is EDAMSystemException)
                    {
                        // Only EDAMSystemException carries the wait time; a user exception with
                        // this code reports "Unknown".
                        duration = (exception as EDAMSystemException).RateLimitDuration.ToString();
                        
                    }
                    return new SharpBoxException(errorType, exception, duration);


                case EDAMErrorCode.PERMISSION_DENIED:
                case EDAMErrorCode.TAKEN_DOWN:
                    errorType = SharpBoxErrorCodes.ErrorOperationDeny;
                    break;

                case EDAMErrorCode.QUOTA_REACHED:
                    errorType = SharpBoxErrorCodes.ErrorUserQuotaExceeded;
                    break;

                // Token problems map to separate credential codes, so callers can tell a bad token
                // from an expired one.
                case EDAMErrorCode.INVALID_AUTH:
                    errorType = SharpBoxErrorCodes.ErrorInvalidCredential;
                    break;

                case EDAMErrorCode.AUTH_EXPIRED:
                    errorType = SharpBoxErrorCodes.ErrorAuthTokenExpired;
                    break;

                case EDAMErrorCode.SHARD_UNAVAILABLE:
                    errorType = SharpBoxErrorCodes.ErrorHttpRequest;
                    break;

                case EDAMErrorCode.LEN_TOO_SHORT:
                case EDAMErrorCode.LEN_TOO_LONG:
                case EDAMErrorCode.TOO_FEW:
                    errorType = SharpBoxErrorCodes.ErrorInvalidResourceName;
                    return new SharpBoxException(errorType, exception, resourceName);

                case EDAMErrorCode.UNKNOWN:
                default:
                    errorType = SharpBoxErrorCodes.ErrorUnKnown;
                    break;

            }
            return new SharpBoxException(errorType, exception);
            
        }

        #endregion

    }
}
