/*
 * Checks applied to implementation queries, each returning nothing and reporting failure by
 * throwing. They cover reuse and federated item types, property data types for a derived
 * relationship, and the departure and destination item types.
 */
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships.Helpers
{
    internal interface IImplementationQueryValidator
    {
        void ThrowExceptionIfContainsReuse(QueryItem queryItem);
        void ThrowExceptionIfContainsReuseOrFederatedItemType(QueryItem queryItem);
        void ThrowExceptionWhenDataTypesAreInvalid(string derivedRelationshipId, string implementationQuery);

        void ThrowExceptionWhenDepartureAndDestinationAreInvalid(
            QueryDefinition implementationQuery,
            string departureItemTypeId,
            string destinationTypeId);
    }
}
