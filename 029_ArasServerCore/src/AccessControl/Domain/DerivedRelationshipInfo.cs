/*
 * Immutable, serializable record of a derived relationship. It holds an id, its implementation
 * query text and the item type ids at its departure and destination ends, all set once through the
 * internal constructor.
 */
using System;

namespace Aras.Server.Core.AccessControl.Domain
{
    [Serializable]
    internal class DerivedRelationshipInfo
    {
        public string Id { get; }
        public string ImplementationQuery { get; }
        public string DepartureItemTypeId { get; }
        public string DestinationItemTypeId { get; }

		internal DerivedRelationshipInfo(string id, string implementationQuery, string departureItemTypeId, string destinationItemTypeId)
        {
			Id = id;
			ImplementationQuery = implementationQuery;
			DepartureItemTypeId = departureItemTypeId;
			DestinationItemTypeId = destinationItemTypeId;
		}
    }
}
