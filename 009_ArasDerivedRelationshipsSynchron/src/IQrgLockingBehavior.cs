namespace Aras.DerivedRelationships.Synchronization
{
    /// <summary>
    /// Strategy to return lock mode for qrg operation.
    /// </summary>
    internal interface IQrgLockingBehavior
    {
        /// <summary>
        /// Return lock mode defined for particular operation.
        /// </summary>
        QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation);
    }
}
