using System.Globalization;
using AppLimit.CloudComputing.SharpBox.Common.Net.oAuth2;
using AppLimit.CloudComputing.SharpBox.StorageProvider.API;
using Newtonsoft.Json.Linq;

namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content
{
    partial class Box2ContentHelper
    {
        // The most items Box sends in one page of a folder listing.
        private const int itemsPageSize = 1000;

        /// <summary>
        /// Adds the items of the folder from offset on to the model's children, one page per
        /// request, until Box's total count is reached.
        /// </summary>
        public static void RetrieveAllItems(Box2ContentModel contentModel, string Id, int offset, IStorageProviderService service, IStorageProviderSession session)
        {
            var url = baseUrl + resourceUrl_FolderItem.Replace("{id}", Id);
            Box2Token token = session.SessionToken as Box2Token;
            var request = new oAuth2Request(url, token.AccessToken) { Method = Method.GET };
            request.AddUrlSegment("limit", itemsPageSize.ToString(CultureInfo.InvariantCulture));
            request.AddUrlSegment("offset", offset.ToString(CultureInfo.InvariantCulture));

            oAuth2Response response = oAuth2Client.Execute(request);
            if (response.InnerException != null)
            {
                throw response.InnerException;
            }
            Box2Response response2 = new Box2Response(response);
            JObject result = JObject.Parse(response2.Content);

            var entries = (JArray)result["entries"];
            foreach (JObject entry in entries)
            {
                contentModel.Children.Add(BuildContentModelFromJsonObj(entry));
            }

            var next = offset + entries.Count;
            if (entries.Count > 0 && next < (int)result["total_count"])
            {
                RetrieveAllItems(contentModel, Id, next, service, session);
            }
        }
    }
}
