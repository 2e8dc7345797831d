namespace AppLimit.CloudComputing.SharpBox.StorageProvider.SharepointOnline
{
    /// <summary>
    /// The SharePoint field types the provider tells apart; the names are the Type values of the
    /// fields. Any other type is read as Text, the first member.
    /// </summary>
    internal enum SPColumnType
    {
        Text,
        Number,
        Choice,
        MultiChoice,
        Lookup,
        Boolean,
        TaxonomyFieldType,
        TaxonomyFieldTypeMulti,
        URL
    }
}
