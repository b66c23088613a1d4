namespace Aras.DerivedRelationships.Synchronization
{
    internal class QrgLockingBehaviorStrict : IQrgLockingBehavior
    {
        public QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation)
        {
            // Only patching takes an exclusive lock; every other operation reads under a shared
            // lock.
            switch (operation)
            {
                case QrgSynchronizationOperation.Patch:
                    return QrgLockMode.Exclusive;
                default:
                    return QrgLockMode.Shared;
            }
        }
    }
}
