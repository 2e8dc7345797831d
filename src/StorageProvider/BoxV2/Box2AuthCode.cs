namespace AppLimit.CloudComputing.SharpBox.StorageProvider.BoxV2
{
    /// <summary>
    /// The authorization code Box hands to the redirect address after the user's approval.
    /// </summary>
    public class Box2AuthCode
    {
        public string Code { get; set; }
    }
}
