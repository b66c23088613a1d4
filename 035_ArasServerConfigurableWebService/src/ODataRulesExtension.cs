namespace Aras.Server.ConfigurableWebServices
{
    /// <summary>
    /// OData path parts that the server's OData rules read in a rewritten request URI.
    /// </summary>
    internal static class ODataRulesExtension
    {
        /// <summary>The segment that asks for references to items instead of the items.</summary>
        internal const string InnovatorRefSuffixKey = "$ref";
    }
}
