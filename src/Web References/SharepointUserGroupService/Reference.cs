/*
 * Wraps one SharePoint directory call that resolves user logins from email addresses. The proxy
 * takes its endpoint from application settings, sends the caller's XML node through Invoke, and
 * returns the first reply element as an XmlNode.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;

namespace AppLimit.CloudComputing.SharpBox.SharepointUserGroupService
{
    /// <summary>
    /// Client of the SharePoint UserGroup web service (_vti_bin/usergroup.asmx)
    /// </summary>
    [WebServiceBinding(Name = "UserGroupSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/directory/")]
    public partial class UserGroup : SoapHttpClientProtocol
    {
        public UserGroup()
        {
            Url = Properties.Settings.Default.AppLimit_CloudComputing_SharpBox_SharepointUserGroupService_UserGroup;
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/directory/GetUserLoginFromEmail", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserLoginFromEmail(XmlNode emailXml)
        {
            // emailXml goes out as literal XML, so the caller builds the address markup, and the
            // returned node also has to be parsed by the caller.
            object[] results = Invoke("GetUserLoginFromEmail", new object[] { emailXml });
            return (XmlNode)results[0];
        }
    }
}
