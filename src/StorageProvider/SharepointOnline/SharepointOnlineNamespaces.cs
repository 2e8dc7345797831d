// Namespaces the SharePoint Online files import that hold no types of their own.

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.Helper
{
}

namespace AppLimit.CloudComputing.SharpBox.Common.Net.Web
{
}
