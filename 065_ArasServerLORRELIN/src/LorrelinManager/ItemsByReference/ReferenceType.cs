namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference
{
    /// <summary>
    /// Ways a feed reference can be resolved to items.
    /// </summary>
    internal enum ReferenceType
    {
        ThisReference, // 'this'
        PropertyReferene, // Reference to the original feed item property
        RelationshipsReference, // Reference similar to all aml queries
        AmlReference // Reference by explicit query
    }
}
