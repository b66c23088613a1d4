namespace Aras.Server.Core
{
    /// <summary>
    /// The structure trees (where-used and structure browsing) of items.
    /// </summary>
    internal static class StructureBrowser
    {
        /// <summary>The columns every item of a tree is read with, as WhereUsedItem takes them.</summary>
        internal static readonly string[] RequiredPropertiesToSelect = { "id", "config_id", "keyed_name", "major_rev", "generation" };
    }
}
