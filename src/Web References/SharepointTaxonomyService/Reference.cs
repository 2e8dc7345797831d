/*
 * Calls the SharePoint taxonomy SOAP service to read the child terms of a term set or of one term.
 * Both methods send their GUID and locale arguments by position through Invoke. Each returns the
 * first reply element as a string, so the caller must parse that XML text itself. The endpoint
 * comes from application settings at construction.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace AppLimit.CloudComputing.SharpBox.SharepointTaxonomyService
{
    /// <summary>
    /// Client of the SharePoint taxonomy web service (_vti_bin/TaxonomyClientService.asmx); the
    /// terms come back as the text of an XML document
    /// </summary>
    [WebServiceBinding(Name = "Taxonomy web serviceSoap", Namespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/")]
    public partial class Taxonomywebservice : SoapHttpClientProtocol
    {
        public Taxonomywebservice()
        {
            Url = Properties.Settings.Default.AppLimit_CloudComputing_SharpBox_SharepointTaxonomyService_Taxonomy_x0020_web_x0020_service;
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/taxonomy/soap/GetChildTermsInTermSet", RequestNamespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetChildTermsInTermSet(Guid sspId, int lcid, Guid termSetId)
        {
            // lcid is the locale ID that picks the language of the returned labels. sspId and
            // termSetId must already be known to the caller, since nothing here looks them up.
            object[] results = Invoke("GetChildTermsInTermSet", new object[] { sspId, lcid, termSetId });
            return (string)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/taxonomy/soap/GetChildTermsInTerm", RequestNamespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetChildTermsInTerm(Guid sspId, int lcid, Guid termId, Guid termSetId)
        {
            object[] results = Invoke("GetChildTermsInTerm", new object[] { sspId, lcid, termId, termSetId });
            return (string)results[0];
        }
    }
}
