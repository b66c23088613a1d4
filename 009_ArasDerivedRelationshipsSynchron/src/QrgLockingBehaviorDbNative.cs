/*
 * Returns the default lock mode for every synchronization operation, whatever the operation is.
 */
namespace Aras.DerivedRelationships.Synchronization
{
    internal class QrgLockingBehaviorDbNative : IQrgLockingBehavior
    {
		public QrgLockMode GetOperationLockMode(QrgSynchronizationOperation operation)
		{
			return QrgLockMode.Default;
		}
	}
}
