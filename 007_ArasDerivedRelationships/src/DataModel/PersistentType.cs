namespace Aras.DerivedRelationships.DataModel
{
    /// <summary>
    /// Whether a family stores its target items in the persistent relationship table.
    /// </summary>
    internal enum PersistentType
    {
        /// <summary>
        /// Relationship family that persist target items in the <see cref="Cache.ItemTypeDbNames.DrRelationship"/>
        /// </summary>
        Persistent = 0,
        
        /// <summary>
        /// Relationship family that does not persist target items in the <see cref="Cache.ItemTypeDbNames.DrRelationship"/>
        /// </summary>
        NonPersistent,
    }
}
