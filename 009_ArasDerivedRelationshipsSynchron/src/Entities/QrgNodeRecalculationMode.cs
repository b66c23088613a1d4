/*
 * Recalculation levels for a node: none, incremental or full.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal enum QrgNodeRecalculationMode
    {
        None = 0,
        Incremental,
        Full,
    }
}
