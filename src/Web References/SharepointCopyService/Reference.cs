/*
 * Wraps the SharePoint Copy SOAP service for the ASMX client stack. The constructor points the
 * proxy at an address taken from the application settings. Each method posts one document-literal,
 * wrapped SOAP call through Invoke and unpacks the reply array. The data types below map the XML
 * attributes of the request fields and of the per-destination results in the SharePoint SOAP
 * namespace.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace AppLimit.CloudComputing.SharpBox.SharepointCopyService
{
    /// <summary>
    /// Client of the SharePoint Copy web service (_vti_bin/Copy.asmx): uploads and server-side
    /// copies
    /// </summary>
    [WebServiceBinding(Name = "CopySoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Copy : SoapHttpClientProtocol
    {
        public Copy()
        {
            // Every call goes to this configured address until Url is reassigned, so a caller
            // targeting another site sets Url after construction and before the first call.
            Url = Properties.Settings.Default.AppLimit_CloudComputing_SharpBox_SharepointCopyService_Copy;
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CopyIntoItemsLocal", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItemsLocal(string SourceUrl, string[] DestinationUrls, out CopyResult[] Results)
        {
            // Invoke returns the return value and out values in reply order: element 0 is the uint
            // result and element 1 the Results array, which is why both are read by index.
            object[] results = Invoke("CopyIntoItemsLocal", new object[] { SourceUrl, DestinationUrls });
            Results = (CopyResult[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/CopyIntoItems", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] byte[] Stream, out CopyResult[] Results)
        {
            // The byte array is written as base64Binary because of the XmlElement attribute on
            // Stream, so the whole file travels inline in the SOAP body. Results and the return
            // value are unpacked exactly as in CopyIntoItemsLocal.
            object[] results = Invoke("CopyIntoItems", new object[] { SourceUrl, DestinationUrls, Fields, Stream });
            Results = (CopyResult[])results[1];
            return (uint)results[0];
        }
    }

    /// <summary>
    /// A column value sent with an upload
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class FieldInformation
    {
        /// <summary>
        /// Each property here is written as an XML attribute of the FieldInformation element, not
        /// as a child element.
        /// </summary>
        [XmlAttribute]
        public FieldType Type { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string InternalName { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    /// <summary>
    /// The type of a column value sent with an upload
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum FieldType
    {
        /// <summary>
        /// XmlSerializer writes this enum by name into the Type attribute, and Text is the only
        /// value declared.
        /// </summary>
        Text
    }

    /// <summary>
    /// The outcome of a copy to one destination
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class CopyResult
    {
        [XmlAttribute]
        public CopyErrorCode ErrorCode { get; set; }

        [XmlAttribute]
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Why a copy to one destination failed, or Success
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum CopyErrorCode
    {
        /// <summary>
        /// XmlSerializer maps the ErrorCode attribute to these members by name, so a reply naming a
        /// value not listed here makes deserialization throw.
        /// </summary>
        Success,
        DestinationInvalid,
        DestinationMWS,
        SourceInvalid,
        DestinationCheckedOut,
        InvalidUrl,
        Unknown
    }
}
