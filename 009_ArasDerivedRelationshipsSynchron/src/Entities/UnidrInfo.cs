/*
 * Pairs a qualified item with a root id.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal class UnidrInfo
    {
        internal QualifiedItem QualifiedItem { get; set; }

        internal string RootId { get; set; }
    }
}
