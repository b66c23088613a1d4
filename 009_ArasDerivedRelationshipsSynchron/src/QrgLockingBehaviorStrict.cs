namespace Aras.DerivedRelationships.Synchronization
{
    internal class QrgLockingBehaviorStrict : IQrgLockingBehavior
    {
        public QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation)
        {
            // Only nodes queued for processing, whose records get patched, take an exclusive lock;
            // every other operation reads under a shared lock.
            switch (operation)
            {
                case QrgSynchronizationOperation.AddToNodesToProcessList:
                    return QrgLockMode.Exclusive;
                default:
                    return QrgLockMode.Shared;
            }
        }
    }
}
