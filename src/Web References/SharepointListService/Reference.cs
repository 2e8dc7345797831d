/*
 * Exposes SharePoint list operations as typed SOAP calls. Each method packs its arguments into an
 * object array, sends it with Invoke under the matching SOAPAction, and casts the first reply
 * element to its result. All methods but DeleteList return raw XmlNode trees that callers read
 * themselves. Several parameters, such as query, viewFields and queryOptions, are XML fragments
 * built by the caller. The endpoint comes from application settings at construction.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace AppLimit.CloudComputing.SharpBox.SharepointListService
{
    /// <summary>
    /// Client of the SharePoint Lists web service (_vti_bin/Lists.asmx), with the web methods the
    /// SharePoint Online provider calls
    /// </summary>
    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Lists : SoapHttpClientProtocol
    {
        public Lists()
        {
            // The proxy talks to whatever address the settings hold until Url is reassigned, so
            // set it for the target site before the first call.
            Url = Properties.Settings.Default.AppLimit_CloudComputing_SharpBox_SharepointListService_Lists;
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection()
        {
            // An empty argument array is still passed because the wrapped request element has no
            // children.
            object[] results = Invoke("GetListCollection", new object[0]);
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetList(string listName)
        {
            object[] results = Invoke("GetList", new object[] { listName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/AddList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode AddList(string listName, string description, int templateID)
        {
            // templateID is sent as an int element. The reply's first element comes back cast to
            // XmlNode with no further checks.
            object[] results = Invoke("AddList", new object[] { listName, description, templateID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/DeleteList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteList(string listName)
        {
            // The reply is discarded, so success shows only as Invoke returning without throwing a
            // SoapException for a SOAP fault.
            Invoke("DeleteList", new object[] { listName });
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UpdateList", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion)
        {
            // Invoke maps these values to request elements by position, so the array order must
            // match the method's parameter order. Swapping two XmlNode arguments would send each
            // fragment under the wrong element.
            object[] results = Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListAndView", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName)
        {
            object[] results = Invoke("GetListAndView", new object[] { listName, viewName });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID)
        {
            // rowLimit and webID travel as strings, not numbers. The query, viewFields and
            // queryOptions nodes are embedded as literal XML, so they have to be well-formed CAML
            // fragments built by the caller.
            object[] results = Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID });
            return (XmlNode)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/UpdateListItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            // The updates node is sent as is, and the whole reply node is returned for the caller
            // to inspect.
            object[] results = Invoke("UpdateListItems", new object[] { listName, updates });
            return (XmlNode)results[0];
        }
    }
}
