using System.Collections.Generic;
using System.Xml;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    /// <summary>
    /// The site's root, a document library, a folder or a file as the web services describe it,
    /// before it becomes an entry
    /// </summary>
    internal class SharepointOnlineContentModel
    {
        public SharepointOnlineContentModel()
        {
            Children = new List<SharepointOnlineContentModel>();
        }

        public string Name { get; set; }

        /// <summary>
        /// The list GUID, the item's ows_ID, or "Root"
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// One of the SharepointOnlineContentType values
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The absolute address: built from the site for a library, ows_EncodedAbsUrl for an item
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The address from the site's host: the library's RootFolder or the item's ows_ServerUrl
        /// </summary>
        public string RootFolder { get; set; }

        public string Title { get; set; }

        public bool IsDocumentLibrary { get; set; }

        /// <summary>
        /// The List element or z:row it was read from
        /// </summary>
        public XmlNode Xml { get; set; }

        public List<SPColumn> ListColumns { get; set; }

        public List<SharepointOnlineContentModel> Children { get; set; }
    }
}
