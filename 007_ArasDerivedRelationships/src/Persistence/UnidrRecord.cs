/*
 * Holds an immutable triple of departure, destination and relationship IDs and gives it value
 * equality that ignores letter case, so records differing only in case compare equal and hash
 * alike in hash-based collections.
 */
using System;

namespace Aras.DerivedRelationships.Persistence
{
    internal class UnidrRecord
    {
        internal readonly string DepartureId;
        internal readonly string DestinationId;
        internal readonly string RelationshipId;

        internal UnidrRecord(string departureId, string destinationId, string relationshipId)
        {
            DepartureId = departureId;
            DestinationId = destinationId;
            RelationshipId = relationshipId;
        }
        /// <summary>
        /// All three IDs must match under OrdinalIgnoreCase, so "AB1" equals "ab1".
        /// </summary>
        protected bool Equals(UnidrRecord unidrRecord)
        {
            return string.Equals(DepartureId, unidrRecord.DepartureId, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(DestinationId, unidrRecord.DestinationId, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(RelationshipId, unidrRecord.RelationshipId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }
            // With no operator overload this is a reference check, a shortcut for the same
            // instance.
            if (this == obj)
            {
                return true;
            }
            // The exact runtime types must match, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((UnidrRecord)obj);
        }

        public override int GetHashCode()
        {
            // The hashes use the same case-insensitive comparison as Equals, keeping the two
            // consistent.
            return DepartureId.GetHashCode(StringComparison.OrdinalIgnoreCase) ^
                   DestinationId.GetHashCode(StringComparison.OrdinalIgnoreCase) ^
                   RelationshipId.GetHashCode(StringComparison.OrdinalIgnoreCase);
        }
    }
}
