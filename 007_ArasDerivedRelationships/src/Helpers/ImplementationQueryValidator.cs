/*
 * Checks run on a derived relationship's implementation query. Each check returns silently or
 * throws InnovatorServerException with a message from IErrorLookup. The structural checks walk the
 * tree of query items from the root along outgoing references. The data-type check relies on the
 * SQL generator throwing. The combined reuse and federated check runs the reuse check first, so a
 * query with both faults reports reuse.
 */
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Helpers
{
    /// <summary>
    /// Refuses implementation queries the derived relationships cannot run: a query item reached
    /// by more than one reference (reuse), a federated item type, departure or destination item
    /// types other than the query's root and last item, and conditions comparing properties of
    /// different data types (which the SQL generator rejects).
    /// </summary>
    internal sealed class ImplementationQueryValidator : IImplementationQueryValidator
    {
        private readonly IErrorLookup _errorLookup;
        private readonly INonPersistingDerivedRelationshipSqlGenerator _sqlGenerator;
        private readonly ICacheItemType _cacheItemType;

        public ImplementationQueryValidator(IErrorLookup errorLookup, INonPersistingDerivedRelationshipSqlGenerator sqlGenerator, ICacheItemType cacheItemType)
        {
            _errorLookup = errorLookup;
            _sqlGenerator = sqlGenerator;
            _cacheItemType = cacheItemType;
        }

        public void ThrowExceptionIfContainsReuse(QueryItem queryItem)
        {
            // An item with two or more incoming references is reached by more than one path, which
            // is what counts as reuse here.
            if (QueryItems(queryItem).Any(item => item.IncomingReferences.Count() > 1))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("dr_ReuseIsNotSupported"));
            }
        }

        public void ThrowExceptionIfContainsReuseOrFederatedItemType(QueryItem queryItem)
        {
            ThrowExceptionIfContainsReuse(queryItem);
            // Each item type is fetched from the cache by id, and only the first federated one
            // found is named in the error.
            var federated = QueryItems(queryItem)
                .Select(item => _cacheItemType.GetItemType(CriteriaType.Id, item.ItemTypeId))
                .FirstOrDefault(itemType => itemType.ImplementationType == ImplementationType.Federated);
            if (federated != null)
            {
                throw new InnovatorServerException(_errorLookup.Lookup("dr_FederatedItemTypeIsNotSupported", federated.Name));
            }
        }

        public void ThrowExceptionWhenDataTypesAreInvalid(string derivedRelationshipId, string implementationQuery)
        {
            // The generated SQL is discarded; only an exception from the generator matters here.
            _sqlGenerator.GenerateSql(new DerivedRelationshipInfo(derivedRelationshipId, implementationQuery, null, null));
        }

        public void ThrowExceptionWhenDepartureAndDestinationAreInvalid(QueryDefinition implementationQuery, string departureItemTypeId, string destinationTypeId)
        {
            var destination = implementationQuery.QueryItem;
            // Only the first outgoing reference is followed at each level. For example, A→B→C
            // gives C, and a root with references to B then D follows B.
            while (destination.OutgoingReferences.Any())
            {
                destination = destination.OutgoingReferences.First().ChildQueryItem;
            }

            if (implementationQuery.QueryItem.ItemTypeId != departureItemTypeId || destination.ItemTypeId != destinationTypeId)
            {
                throw new InnovatorServerException(_errorLookup.Lookup("dr_InvalidDepartureOrDestinationItemType"));
            }
        }

        /// <summary>
        /// Depth-first and root first, with each child's subtree in reference order; the recursion
        /// goes as deep as the query tree.
        /// </summary>
        private static IEnumerable<QueryItem> QueryItems(QueryItem queryItem) =>
            new[] { queryItem }.Concat(queryItem.OutgoingReferences.SelectMany(reference => QueryItems(reference.ChildQueryItem)));
    }
}
