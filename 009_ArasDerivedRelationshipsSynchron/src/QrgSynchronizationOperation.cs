namespace Aras.DerivedRelationships.Synchronization
{
    /// <summary>
    /// Currently declared operations.
    /// </summary>
    internal enum QrgSynchronizationOperation
    {
        /// <summary>
        /// Keys IQrgLockingBehavior uses to pick a lock mode for each step.
        /// </summary>
        AddToNodesToProcessList,
        FindRootsUnion,
    }
}
