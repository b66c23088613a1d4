/*
 * Three positions, with InBoth fixed at zero and the others following.
 */
namespace Aras.DerivedRelationships.Synchronization.Entities
{
    internal enum PositionInSuccessors
    {
        InBoth = 0,
        OnlyInSuccessors,
        OnlyInOriginal,
    }
}
