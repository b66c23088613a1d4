/*
 * Three lock levels with explicit values, Exclusive being the highest.
 */
namespace Aras.DerivedRelationships.Synchronization
{
    internal enum QrgLockMode
    {
        Default = 5,
        Shared = 10,
        Exclusive = 20
    }
}
