// Stand-in for SharePoint Online (the Microsoft Online sign-in service at login.microsoftonline.com and the site
// https://contoso.sharepoint.com: its sign-in page, the Lists, Copy, UserGroup and taxonomy web services and plain file
// downloads), used by the tests and the example. Only registered users with their password are let in; each user gets
// a site of their own with a "Documents" library, and the libraries keep real in-memory folders, files and columns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ServiceStandIns
{
    /// <summary>
    /// Plays the claims sign-in (extSTS.srf, then the site's /_forms/default.aspx, which sets the FedAuth and rtFa
    /// cookies) and the site's /_vti_bin services over SOAP 1.1; every site request needs a FedAuth cookie it issued.
    /// </summary>
    public sealed class SharepointStandIn : StandInService
    {
        public const string SiteHost = "contoso.sharepoint.com";
        private const string LoginHost = "login.microsoftonline.com";
        private const string ListsNs = "http://schemas.microsoft.com/sharepoint/soap/";
        private const string DirectoryNs = "http://schemas.microsoft.com/sharepoint/soap/directory/";
        private const string Success = "0x00000000";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private static readonly XNamespace Trust = "http://schemas.xmlsoap.org/ws/2005/02/trust";
        private static readonly XNamespace Rs = "urn:schemas-microsoft-com:rowset";
        private static readonly XNamespace Z = "#RowsetSchema";

        private readonly Dictionary<string, Site> users = new Dictionary<string, Site>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Site> securityTokens = new Dictionary<string, Site>();
        private readonly Dictionary<string, Site> sessions = new Dictionary<string, Site>();

        public override string[] Hosts => new[] { LoginHost, SiteHost };

        /// <summary>Registers a user; their site starts with an empty "Documents" library.</summary>
        public void AddUser(string userName, string password, string displayName)
        {
            lock (Sync)
            {
                var site = new Site { UserName = userName, Password = password, DisplayName = displayName };
                site.Libraries.Add(new Library("Documents"));
                users[userName] = site;
            }
        }

        /// <summary>
        /// Adds a column to a library of the user's site. type is a SharePoint field type: "Text", "Choice" (values are
        /// the choices) or "TaxonomyFieldType" (values are the terms of its term set).
        /// </summary>
        public void AddColumn(string userName, string library, string displayName, string type, params string[] values)
        {
            lock (Sync)
            {
                var column = new Column
                {
                    Name = InternalName(displayName),
                    DisplayName = displayName,
                    Type = type,
                    Values = values.ToList(),
                    TermIds = values.Select(v => Guid.NewGuid()).ToList(),
                };
                users[userName].Libraries.First(l => l.Title == library).Columns.Add(column);
            }
        }

        public override void Handle(StandInRequest request)
        {
            if (string.Equals(request.Host, LoginHost, StringComparison.OrdinalIgnoreCase))
            {
                if (request.Path == "extSTS.srf" && request.Method == "POST")
                {
                    IssueSecurityToken(request);
                }

                return;
            }

            if (request.Path.Equals("_forms/default.aspx", StringComparison.OrdinalIgnoreCase) && request.Method == "POST")
            {
                SignIn(request);
                return;
            }

            Site site = FindSession(request);
            if (site == null)
            {
                request.AddHeader("X-Forms_Based_Auth_Required", "https://" + SiteHost + "/_forms/default.aspx");
                request.ReplyText(403, "403 FORBIDDEN");
                return;
            }

            switch (request.Path.ToLowerInvariant())
            {
                case "_vti_bin/lists.asmx":
                    Lists(request, site, Call(request));
                    break;
                case "_vti_bin/copy.asmx":
                    Copy(request, site, Call(request));
                    break;
                case "_vti_bin/usergroup.asmx":
                    UserGroup(request, Call(request));
                    break;
                case "_vti_bin/taxonomyclientservice.asmx":
                    Taxonomy(request, site, Call(request));
                    break;
                default:
                    if (request.Method == "GET")
                    {
                        Download(request, site);
                    }

                    break;
            }
        }

        // ---- Sign-in ----

        private void IssueSecurityToken(StandInRequest request)
        {
            XDocument envelope = XDocument.Parse(request.BodyText);
            string userName = envelope.Descendants(Wsse + "Username").Select(e => e.Value).FirstOrDefault() ?? "";
            string password = envelope.Descendants(Wsse + "Password").Select(e => e.Value).FirstOrDefault();
            if (!users.TryGetValue(userName, out Site site) || site.Password != password)
            {
                var fault = new XElement(Soap12 + "Fault",
                    new XElement(Soap12 + "Code", new XElement(Soap12 + "Value", "S:Sender")),
                    new XElement(Soap12 + "Reason", new XElement(Soap12 + "Text", "Authentication Failure")));
                ReplySoap12(request, 500, fault);
                return;
            }

            // The token is kept with no lifetime and whatever AppliesTo address the request names,
            // and it is never taken out of securityTokens. So it opens a session at any time, as
            // often as it is posted. The Microsoft Online token service answers with a Lifetime
            // and a token for the address it was asked about.
            string token = "t=" + Guid.NewGuid().ToString("N") + "&p=";
            securityTokens[token] = site;
            var answer = new XElement(Trust + "RequestSecurityTokenResponse",
                new XElement(Trust + "TokenType", "urn:passport:compact"),
                new XElement(Trust + "RequestedSecurityToken",
                    new XElement(Wsse + "BinarySecurityToken", new XAttribute("Id", "Compact0"), token)));
            ReplySoap12(request, 200, answer);
        }

        private void SignIn(StandInRequest request)
        {
            if (!securityTokens.TryGetValue(request.BodyText, out Site site))
            {
                request.ReplyText(403, "403 FORBIDDEN");
                return;
            }

            string fedAuth = Guid.NewGuid().ToString("N");
            // A FedAuth cookie made here stays good for as long as this object lives. SharePoint's
            // sign-in cookies expire.
            sessions[fedAuth] = site;
            request.AddHeader("Set-Cookie", "FedAuth=" + fedAuth + "; path=/; HttpOnly");
            request.AddHeader("Set-Cookie", "rtFa=" + Guid.NewGuid().ToString("N") + "; path=/; HttpOnly");
            request.Redirect("/");
        }

        private Site FindSession(StandInRequest request)
        {
            foreach (string cookie in (request.Header("Cookie") ?? "").Split(';'))
            {
                string[] pair = cookie.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == "FedAuth" && sessions.TryGetValue(pair[1], out Site site))
                {
                    return site;
                }
            }

            return null;
        }

        private static void ReplySoap12(StandInRequest request, int status, XElement body)
        {
            var envelope = new XElement(Soap12 + "Envelope",
                new XAttribute(XNamespace.Xmlns + "S", Soap12),
                new XAttribute(XNamespace.Xmlns + "wsse", Wsse),
                new XAttribute(XNamespace.Xmlns + "wst", Trust),
                new XElement(Soap12 + "Body", body));
            request.Reply(status, "application/soap+xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));
        }

        // ---- Lists.asmx ----

        private void Lists(StandInRequest request, Site site, XElement call)
        {
            string method = call.Name.LocalName;
            if (method == "GetListCollection")
            {
                Reply(request, call, new XElement(XName.Get("Lists", ListsNs), site.Libraries.Select(l => ListElement(l, "List"))));
                return;
            }

            if (method == "AddList")
            {
                // Only listName is read; AddList's description and templateID are ignored, so
                // every new list is a document library. A title already in use is added again as a
                // second library. SharePoint builds the list from the template number and answers
                // a taken title with a fault.
                var created = new Library(Parameter(call, "listName"));
                site.Libraries.Add(created);
                Reply(request, call, ListElement(created, "List"));
                return;
            }

            Library library = FindLibrary(site, Parameter(call, "listName"));
            if (library == null)
            {
                Fault(request, "List does not exist.", "0x82000006");
                return;
            }

            switch (method)
            {
                case "GetList":
                    Reply(request, call, ListElement(library, "List"));
                    break;
                case "DeleteList":
                    site.Libraries.Remove(library);
                    Reply(request, call);
                    break;
                case "UpdateList":
                    // Only the Title attribute of listProperties is applied. The newFields,
                    // updateFields and deleteFields that UpdateList also takes, and which
                    // SharePoint carries out, change nothing here.
                    XElement properties = call.Element(XName.Get("listProperties", ListsNs))?.Elements().FirstOrDefault();
                    string title = (string)properties?.Attribute("Title");
                    if (title != null)
                    {
                        library.Title = title;
                    }

                    library.Modified = DateTime.UtcNow;
                    Reply(request, call, new XElement(XName.Get("Results", ListsNs), ListElement(library, "ListProperties")));
                    break;
                case "GetListAndView":
                    XElement list = ListElement(library, "List");
                    // Fields holds only the columns added through AddColumn, and no View element
                    // follows the list. SharePoint's answer also lists the built-in fields and
                    // carries the view.
                    list.Add(new XElement(XName.Get("Fields", ListsNs), library.Columns.Select(FieldElement)));
                    Reply(request, call, new XElement(XName.Get("ListAndView", ListsNs), list));
                    break;
                case "GetListItems":
                    GetListItems(request, site, library, call);
                    break;
                case "UpdateListItems":
                    UpdateListItems(request, site, library, call);
                    break;
            }
        }

        private static void GetListItems(StandInRequest request, Site site, Library library, XElement call)
        {
            // Only the direct children of the Folder option (the library root without one); a file lists nothing.
            string folderUrl = Descendant(call.Element(XName.Get("queryOptions", ListsNs)), "Folder")?.Value;
            StoredItem folder = library.Root;
            if (folderUrl != null)
            {
                Resolve(site, folderUrl, out Library _, out folder);
            }

            // The query, viewFields and rowLimit parameters are not read, so every child comes
            // back with all its column values. SharePoint filters the rows, picks the fields and
            // pages by the row limit.
            List<StoredItem> items = folder != null && folder.IsFolder ? folder.Children.ToList() : new List<StoredItem>();
            Reply(request, call, new XElement(XName.Get("listitems", ListsNs),
                new XAttribute(XNamespace.Xmlns + "rs", Rs),
                new XAttribute(XNamespace.Xmlns + "z", Z),
                new XElement(Rs + "data", new XAttribute("ItemCount", items.Count), items.Select(i => Row(library, i, false)))));
        }

        private static void UpdateListItems(StandInRequest request, Site site, Library library, XElement call)
        {
            XElement batch = Descendant(call.Element(XName.Get("updates", ListsNs)), "Batch");
            // Only the first Method of the Batch is carried out and answered; SharePoint runs each
            // Method and gives a Result for each.
            XElement command = batch.Elements().First(e => e.Name.LocalName == "Method");
            string cmd = (string)command.Attribute("Cmd");
            var fields = command.Elements().Where(e => e.Name.LocalName == "Field")
                .ToDictionary(e => (string)e.Attribute("Name"), e => e.Value);
            var result = new XElement(XName.Get("Result", ListsNs), new XAttribute("ID", (string)command.Attribute("ID") + "," + cmd));
            string error = null;
            string errorText = null;
            StoredItem item = null;

            // New always makes a folder named by BaseName. Other Fields of the Method, FSObjType
            // among them, are not read or stored. SharePoint sets the given field values on the
            // new item.
            if (cmd == "New")
            {
                // A new folder, in the folder the Batch's RootFolder names or at the library root.
                string parentPath = (string)batch.Attribute("RootFolder");
                StoredItem parent = library.Root;
                if (parentPath != null)
                {
                    Resolve(site, parentPath, out Library _, out parent);
                }

                string name = fields["BaseName"];
                if (parent == null || !parent.IsFolder)
                {
                    error = "0x81020030";
                    errorText = "Invalid file name.";
                }
                else if (parent.FindChild(name, StringComparison.OrdinalIgnoreCase) != null)
                {
                    error = "0x8107090d";
                    errorText = "A file or folder with the name " + name + " already exists.";
                }
                else
                {
                    item = new StoredItem(library.NewId(), name, true);
                    parent.Add(item);
                }
            }
            else
            {
                item = library.Root.Subtree().FirstOrDefault(i => i != library.Root && i.Id == fields["ID"]);
                if (item == null)
                {
                    error = "0x81020016";
                    errorText = "Item does not exist. It may have been deleted by another user.";
                }
                else if (cmd == "Delete")
                {
                    item.Detach();
                    item = null;
                }
                else
                {
                    foreach (KeyValuePair<string, string> field in fields.Where(f => f.Key != "ID"))
                    {
                        Column column = library.Columns.FirstOrDefault(c => c.Name == field.Key);
                        if (field.Key == "BaseName")
                        {
                            // A file keeps its extension: the base name is the name without it.
                            item.Name = field.Value + (item.IsFolder ? "" : Path.GetExtension(item.Name));
                        }
                        else if (column != null && column.Type == "Choice" && !column.Values.Contains(field.Value))
                        {
                            error = "0x80004005";
                            errorText = "The value " + field.Value + " is not one of the choices of " + column.DisplayName + ".";
                        }
                        else
                        {
                            library.Values(item)[field.Key] = field.Value;
                        }
                    }

                    item.Modified = DateTime.UtcNow;
                }
            }

            result.Add(new XElement(XName.Get("ErrorCode", ListsNs), error ?? Success));
            if (error != null)
            {
                result.Add(new XElement(XName.Get("ErrorText", ListsNs), errorText));
            }
            else if (item != null)
            {
                result.Add(Row(library, item, true));
            }

            Reply(request, call, new XElement(XName.Get("Results", ListsNs), result));
        }

        // ---- Copy.asmx ----

        private static void Copy(StandInRequest request, Site site, XElement call)
        {
            // Only the first of the DestinationUrls is written and answered. SharePoint copies to
            // each destination and gives one CopyResult for each.
            string destination = Descendant(call.Element(XName.Get("DestinationUrls", ListsNs)), "string").Value;
            StoredItem source = null;
            Library sourceLibrary = null;
            var values = new Dictionary<string, string>();
            if (call.Name.LocalName == "CopyIntoItemsLocal")
            {
                Resolve(site, Parameter(call, "SourceUrl"), out sourceLibrary, out source);
                if (source == null || source.IsFolder)
                {
                    CopyResult(request, call, destination, "SourceInvalid", "The source is not a file of this site.");
                    return;
                }

                values = new Dictionary<string, string>(sourceLibrary.Values(source));
            }
            else
            {
                foreach (XElement field in call.Element(XName.Get("Fields", ListsNs)).Elements())
                {
                    values[(string)field.Attribute("InternalName")] = (string)field.Attribute("Value");
                }
            }

            string path = ServerPath(destination);
            Resolve(site, path.Substring(0, path.LastIndexOf('/')), out Library library, out StoredItem folder);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (folder == null || !folder.IsFolder || folder.FindChild(name)?.IsFolder == true)
            {
                CopyResult(request, call, destination, "DestinationInvalid", "The destination folder does not exist.");
                return;
            }

            // A file of that name is overwritten.
            StoredItem file = folder.FindChild(name);
            if (file == null)
            {
                file = new StoredItem(library.NewId(), name, false);
                folder.Add(file);
            }

            file.Content = source != null ? (byte[])source.Content.Clone() : Convert.FromBase64String(Parameter(call, "Stream"));
            file.Modified = DateTime.UtcNow;
            foreach (KeyValuePair<string, string> value in values)
            {
                library.Values(file)[value.Key] = value.Value;
            }

            CopyResult(request, call, destination, "Success", null);
        }

        private static void CopyResult(StandInRequest request, XElement call, string destination, string code, string message)
        {
            var result = new XElement(XName.Get("CopyResult", ListsNs), new XAttribute("ErrorCode", code), new XAttribute("DestinationUrl", destination));
            if (message != null)
            {
                result.Add(new XAttribute("ErrorMessage", message));
            }

            var response = new XElement(XName.Get(call.Name.LocalName + "Response", ListsNs),
                new XElement(XName.Get(call.Name.LocalName + "Result", ListsNs), 0),
                new XElement(XName.Get("Results", ListsNs), result));
            ReplySoap(request, 200, response);
        }

        // ---- usergroup.asmx and TaxonomyClientService.asmx ----

        private void UserGroup(StandInRequest request, XElement call)
        {
            // Whatever the method called, the answer holds GetUserLoginFromEmail users, wrapped in
            // that method's Response element. usergroup.asmx in SharePoint has many other methods
            // with answers of their own.
            var answer = new XElement(XName.Get("GetUserLoginFromEmail", DirectoryNs));
            foreach (XElement user in call.Descendants().Where(e => e.Name.LocalName == "User"))
            {
                string email = (string)user.Attribute("Email");
                users.TryGetValue(email, out Site known);
                answer.Add(new XElement(XName.Get("User", DirectoryNs),
                    new XAttribute("Login", "i:0#.f|membership|" + email),
                    new XAttribute("Email", email),
                    new XAttribute("DisplayName", known?.DisplayName ?? ""),
                    new XAttribute("SiteUser", known != null ? "1" : "0")));
            }

            Reply(request, call, answer);
        }

        private static void Taxonomy(StandInRequest request, Site site, XElement call)
        {
            // The term sets are flat: the terms of a set have no child terms.
            var store = new XElement("TermStore");
            // The sspId and lcid parameters are not read, and any other taxonomy method gets an
            // empty TermStore. SharePoint returns term data for those methods and labels in the
            // language asked for.
            if (call.Name.LocalName == "GetChildTermsInTermSet")
            {
                Guid termSetId = Guid.Parse(Parameter(call, "termSetId"));
                Column column = site.Libraries.SelectMany(l => l.Columns).FirstOrDefault(c => c.TermSetId == termSetId);
                for (int i = 0; column != null && i < column.Values.Count; i++)
                {
                    store.Add(new XElement("T", new XAttribute("a9", column.TermIds[i].ToString()), new XAttribute("a1000", i + 1),
                        new XElement("LS", new XElement("TL", new XAttribute("a32", column.Values[i]), new XAttribute("a31", "true"))),
                        new XElement("TMS", new XElement("TM", new XAttribute("a12", column.DisplayName), new XAttribute("a24", termSetId.ToString())))));
                }
            }

            Reply(request, call, store.ToString(SaveOptions.DisableFormatting));
        }

        // ---- Downloads ----

        private static void Download(StandInRequest request, Site site)
        {
            Resolve(site, "/" + request.Path, out Library _, out StoredItem file);
            if (file == null || file.IsFolder)
            {
                request.ReplyText(404, "404 NOT FOUND");
                return;
            }

            // Every file goes out as application/octet-stream; SharePoint sends the content type
            // that fits the file.
            request.Reply(200, "application/octet-stream", file.Content);
        }

        // ---- The site's content ----

        private static Library FindLibrary(Site site, string listName)
        {
            return site.Libraries.FirstOrDefault(l => string.Equals(l.Id, listName, StringComparison.OrdinalIgnoreCase))
                   ?? site.Libraries.FirstOrDefault(l => string.Equals(l.Title, listName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The decoded path from the host of an absolute or server-relative address, without a trailing "/".</summary>
        private static string ServerPath(string url)
        {
            string path = url.StartsWith("/") ? url : new Uri(url).AbsolutePath;
            return Uri.UnescapeDataString(path).TrimEnd('/');
        }

        /// <summary>The library and the item (the library's root folder for the library itself) at an address.</summary>
        private static void Resolve(Site site, string url, out Library library, out StoredItem item)
        {
            string path = ServerPath(url);
            library = site.Libraries.FirstOrDefault(l => path == l.Url || path.StartsWith(l.Url + "/"));
            item = library?.Root;
            if (library == null)
            {
                return;
            }

            foreach (string name in path.Substring(library.Url.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                item = item?.FindChild(name, StringComparison.OrdinalIgnoreCase);
            }
        }

        private static XElement ListElement(Library library, string elementName)
        {
            return new XElement(XName.Get(elementName, ListsNs),
                new XAttribute("ID", library.Id),
                new XAttribute("Title", library.Title),
                new XAttribute("Hidden", "False"),
                new XAttribute("BaseType", "1"),
                new XAttribute("RootFolder", library.Url),
                new XAttribute("Modified", library.Modified.ToString("yyyyMMdd HH:mm:ss")));
        }

        private static XElement FieldElement(Column column, int index)
        {
            var field = new XElement(XName.Get("Field", ListsNs),
                new XAttribute("Type", column.Type),
                new XAttribute("Name", column.Name),
                new XAttribute("DisplayName", column.DisplayName),
                new XAttribute("ColName", (column.Type == "TaxonomyFieldType" ? "int" : "nvarchar") + (index + 1)));
            if (column.Type == "Choice")
            {
                field.Add(new XElement(XName.Get("CHOICES", ListsNs), column.Values.Select(v => new XElement(XName.Get("CHOICE", ListsNs), v))));
            }
            else if (column.Type == "TaxonomyFieldType")
            {
                field.Add(new XElement(XName.Get("Customization", ListsNs), new XElement(XName.Get("ArrayOfProperty", ListsNs),
                    Property("SspId", Guid.Empty), Property("TermSetId", column.TermSetId), Property("AnchorId", Guid.Empty))));
            }

            return field;
        }

        private static XElement Property(string name, Guid value)
        {
            return new XElement(XName.Get("Property", ListsNs),
                new XElement(XName.Get("Name", ListsNs), name), new XElement(XName.Get("Value", ListsNs), value.ToString()));
        }

        /// <summary>The z:row of an item; an UpdateListItems result declares the z prefix on the row itself.</summary>
        private static XElement Row(Library library, StoredItem item, bool declarePrefix)
        {
            var path = new List<string>();
            for (StoredItem at = item; at != library.Root; at = at.Parent)
            {
                path.Insert(0, at.Name);
            }

            string serverUrl = library.Url + "/" + string.Join("/", path);
            var row = new XElement(Z + "row",
                new XAttribute("ows_ContentTypeId", item.IsFolder ? "0x0120002C2F1E5C7E5B5E4B9A1D5F3C2B1A0E0F" : "0x0101002C2F1E5C7E5B5E4B9A1D5F3C2B1A0E0F"),
                new XAttribute("ows_ID", item.Id),
                new XAttribute("ows_LinkFilename", item.Name),
                new XAttribute("ows_EncodedAbsUrl", "https://" + SiteHost + string.Join("/", serverUrl.Split('/').Select(Uri.EscapeDataString))),
                new XAttribute("ows_ServerUrl", serverUrl),
                new XAttribute("ows_Modified", item.Modified.ToString("yyyy-MM-dd HH:mm:ss")));
            if (declarePrefix)
            {
                row.Add(new XAttribute(XNamespace.Xmlns + "z", Z));
            }

            if (!item.IsFolder)
            {
                row.Add(new XAttribute("ows_FileSizeDisplay", item.Content.Length));
            }

            foreach (KeyValuePair<string, string> value in library.Values(item))
            {
                row.Add(new XAttribute("ows_" + value.Key, value.Value));
            }

            return row;
        }

        /// <summary>A column's internal name: every character but letters, digits and "_" written as _xhhhh_.</summary>
        private static string InternalName(string displayName)
        {
            // For example, "Due Date" gives "Due_x0020_Date", and a non-ASCII letter such as é
            // (233, hex e9) gives "_x00e9_". The name is never shortened and never checked against
            // the library's other columns. SharePoint also cuts internal names to 32 characters.
            return string.Concat(displayName.Select(c => char.IsLetterOrDigit(c) && c < 128 || c == '_' ? c.ToString() : "_x" + ((int)c).ToString("x4") + "_"));
        }

        // ---- SOAP 1.1 ----

        /// <summary>The method element in the body of the request's envelope.</summary>
        private static XElement Call(StandInRequest request)
        {
            return XDocument.Parse(request.BodyText).Root.Element(Soap + "Body").Elements().First();
        }

        private static string Parameter(XElement call, string name)
        {
            return call.Element(call.Name.Namespace + name)?.Value;
        }

        private static XElement Descendant(XElement parent, string localName)
        {
            return parent?.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        /// <summary>{Method}Response holding {Method}Result with the content (nothing for a void method).</summary>
        private static void Reply(StandInRequest request, XElement call, object result = null)
        {
            string ns = call.Name.NamespaceName;
            var response = new XElement(XName.Get(call.Name.LocalName + "Response", ns));
            if (result != null)
            {
                response.Add(new XElement(XName.Get(call.Name.LocalName + "Result", ns), result));
            }

            ReplySoap(request, 200, response);
        }

        private static void Fault(StandInRequest request, string message, string code)
        {
            var fault = new XElement(Soap + "Fault",
                new XElement("faultcode", "soap:Server"),
                new XElement("faultstring", "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."),
                new XElement("detail",
                    new XElement(XName.Get("errorstring", ListsNs), message),
                    new XElement(XName.Get("errorcode", ListsNs), code)));
            ReplySoap(request, 500, fault);
        }

        private static void ReplySoap(StandInRequest request, int status, XElement body)
        {
            // No whitespace between the elements: the client keeps it as nodes of the results it reads.
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", body));
            request.Reply(status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting)));
        }

        private sealed class Site
        {
            public string UserName;
            public string Password;
            public string DisplayName;
            public readonly List<Library> Libraries = new List<Library>();
        }

        /// <summary>A document library: its folder tree, the column values of its items, and its columns.</summary>
        private sealed class Library
        {
            private readonly Dictionary<StoredItem, Dictionary<string, string>> values = new Dictionary<StoredItem, Dictionary<string, string>>();
            private int lastId;

            public Library(string title)
            {
                Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
                Title = title;
                Url = "/" + title;
                Root = new StoredItem("0", title, true);
                Modified = DateTime.UtcNow;
            }

            public string Id { get; }

            public string Title { get; set; }

            /// <summary>The server-relative address, which a new title does not change.</summary>
            public string Url { get; }

            public StoredItem Root { get; }

            public DateTime Modified { get; set; }

            public List<Column> Columns { get; } = new List<Column>();

            public string NewId()
            {
                return (++lastId).ToString();
            }

            /// <summary>The column values of an item by internal name (Title too).</summary>
            public Dictionary<string, string> Values(StoredItem item)
            {
                if (!values.TryGetValue(item, out Dictionary<string, string> itemValues))
                {
                    itemValues = new Dictionary<string, string>();
                    values[item] = itemValues;
                }

                return itemValues;
            }
        }

        private sealed class Column
        {
            public string Name;
            public string DisplayName;
            public string Type;
            public List<string> Values;
            public List<Guid> TermIds;
            public readonly Guid TermSetId = Guid.NewGuid();
        }
    }
}
