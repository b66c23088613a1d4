namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// Item type and table names used by the derived relationship storage.
    /// </summary>
    internal static class ItemTypeDbNames
    {
        /// <summary>
        /// Family element
        /// </summary>
        internal const string DrFamilyElement = "dr_FamilyElement";
        
        /// <summary>
        /// Now we have not all <see cref="RelationshipFamily"/> are persistent, but two tables connected with them
        /// </summary>
        internal const string DrFamilyElementQueryItemItName = "dr_FamilyElement qry_QueryItem";
        /// <summary>
        /// Table name formed by joining the two item type names with an underscore, giving
        /// "dr_FamilyElement_qry_QueryItem", unlike the space-separated item type name above.
        /// </summary>
        internal const string DrFamilyElementQueryItemDbName = DrFamilyElement + "_" + QueryItem;
        
        /// <summary>
        /// Persistent target for the derived relationship family
        /// </summary>
        internal const string DrRelationship = "dr_Relationship";
        
        /// <summary>
        /// Relationship family
        /// </summary>
        internal const string DrRelationshipFamily = "dr_RelationshipFamily";
        
        /// <summary>
        /// Relationship family event handler
        /// </summary>
        internal const string DrRelationshipFamilyEventHandler = "dr_FamilyEventHandler";

        /// <summary>
        /// Query item
        /// </summary>
        internal const string QueryItem = "qry_QueryItem";

        /// <summary>
        /// Temporary target for the derived relationship family
        /// </summary>
        internal const string UnidrRelationship = "unidr_Relationship";
    }
}
