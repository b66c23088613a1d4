/*
 * Pairs a departure item id with the derived relationship that links it to the destination, as
 * built by the non-persistent query.
 */
namespace Aras.Server.Core.AccessControl.Domain
{
    internal class UniDrInfo
    {
        internal string DepartureId { get; }

        internal string DerivedRelationshipId { get; }

        public UniDrInfo(
            string departureId,
            string derivedRelationshipId)
        {
            DepartureId = departureId;
            DerivedRelationshipId = derivedRelationshipId;
        }
    }
}
