/*
 * Mutable triple of id strings that any caller can create and set.
 */
namespace Aras.DerivedRelationships.Api
{
    public sealed class UnidrRelationship
    {
        public string DepartureId { get; set; }
        public string DestinationId { get; set; }
        public string DerivedRelationshipId { get; set; }
    }
}
