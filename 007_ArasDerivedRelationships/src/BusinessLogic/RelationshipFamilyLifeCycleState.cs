/*
 * Exposes three relationship family life-cycle state names as read-only static string properties.
 */
namespace Aras.DerivedRelationships.BusinessLogic
{
    internal static class RelationshipFamilyLifeCycleState
    {
        public static string Preliminary { get; } = "Preliminary";
        public static string Persisting { get; } = "Persisting";
        public static string Active { get; } = "Active";
    }
}
