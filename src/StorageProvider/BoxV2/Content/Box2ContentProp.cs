/*
 * Names the property keys under which an item's type, id, name and raw JSON are stored on file
 * system entries.
 */
namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2.Content
{
    public class Box2ContentProp
    {
        public static readonly string PropType = "PROP_TYPE";
        public static readonly string PropId = "PROP_ID";
        public static readonly string PropName = "PROP_NAME";
        public static readonly string PropJsonString = "PROP_JSON_PROPERTIES";
    }
}
