/*
 * Answers which derived relationships point to a given destination item type, counting only those
 * listed under subdomain policies of active domain definitions. Each Ask first confirms, through
 * the item-type and property caches, that the needed item types and properties exist. Any failure
 * latches the instance into returning null from then on. Once the metadata is present, the first
 * call reads every matching row in one select and groups the results by destination item type.
 * Later calls answer from that dictionary.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;

#nullable enable annotations

namespace Aras.Server.Core.AccessControl.Domain
{
    /*
	*	This query retrieves all the derived relationship info 
	*	that are listed under a subdomain policy in a domain definiton
	*	corresponding to the given parameters
	*
	*	Arguments - none
	*
	*	Outcome:
	*		all the DR_RELATIONSHIP amd related items that are listed 
	*		under a subdomain policy of a domain definition
	*
	*/
    internal sealed class SqlDerivedRelationshipInfoUnderDomainAccessControlQuery : IQuery<
				DerivedRelationshipInfoUnderDomainAccessControlContext,
				List<DerivedRelationshipInfo>?>
    {
        /// <summary>
        /// The columns include the domain definition ID, so DISTINCT only collapses repeats within
        /// one domain. A relationship R listed under active domains D1 and D2 gives two rows and
        /// two entries in R's destination list.
        /// </summary>
        private const string FindDerivedRelationshipsByDestinationItemTypeQuery = @"SELECT DISTINCT 
	domainDefinition.ID,
	subdomainPolicy.DR_RELATIONSHIP_ID,
	derivedRelationship.DESTINATION_ITEMTYPE_ID,
	derivedRelationship.IMPLEMENTATION_QUERY,
	derivedRelationship.DEPARTURE_ITEMTYPE_ID
FROM innovator.DAC_DOMAINDEFINITION AS domainDefinition
	JOIN innovator.DAC_SUBDOMAINPOLICY AS subdomainPolicy ON subdomainPolicy.SOURCE_ID = domainDefinition.ID
	JOIN innovator.DR_RELATIONSHIP AS derivedRelationship ON derivedRelationship.ID = subdomainPolicy.DR_RELATIONSHIP_ID
WHERE domainDefinition.STATE = N'Active'
ORDER BY domainDefinition.ID";

        private readonly IDatabase _database;

        private readonly ICacheItemType _cacheItemType;

        private readonly ICacheProperties _cacheProperties;

        /// <summary>
        /// Once true it stays true, so absent metadata is detected once per instance and never
        /// checked again.
        /// </summary>
        private bool _isMetadataUnavailable;

        /// <summary>
        /// Null until the first successful load. Keys are destination item type ids; values are the
        /// relationships whose DESTINATION_ITEMTYPE_ID matches.
        /// </summary>
        private Dictionary<string, List<DerivedRelationshipInfo>>? _derivedRelationshipIdsByItemTypeId;

        public SqlDerivedRelationshipInfoUnderDomainAccessControlQuery(
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            IDatabase database)
        {
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _database = database;
        }

        public List<DerivedRelationshipInfo>? Ask(DerivedRelationshipInfoUnderDomainAccessControlContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The checks short-circuit in order and are repeated on every call while they pass;
            // only a failure is remembered.
            if (_isMetadataUnavailable ||
                !IsDomainDefinitionItemTypeExists() ||
                !IsSubdomainPolicyItemTypeExists() ||
                !IsSubdomainPolicyItemTypePropertyExists("dr_relationship_id") ||
                !IsDerivedRelationshipItemTypeExists() ||
                !IsDerivedRelationshipItemTypePropertyExists("implementation_query") ||
                !IsDerivedRelationshipFamilyItemTypePropertyExists("drs_persistent_type"))
            {
                _isMetadataUnavailable = true;
                return null;
            }

            if (_derivedRelationshipIdsByItemTypeId == null)
            {
                // Assigned only after the query completes, so if the select throws, the next call
                // runs it again.
                var derivedRelationshipIdsByItemTypeId = new Dictionary<string, List<DerivedRelationshipInfo>>();

                var emptyParameters = new InnovatorDBCommandParameterCollection();

                // The select takes no parameters, so one run covers every destination item type at
                // once.
                foreach (var innovatorDataSet in _database.InnDatabase.ExecuteSelectCommand(FindDerivedRelationshipsByDestinationItemTypeQuery, emptyParameters).Enumerate())
                {
                    // These are hard casts, so a non-string value here throws
                    // InvalidCastException. The two 'as' casts below instead turn such a value
                    // into null.
                    var destinationItemTypeId = (string)innovatorDataSet["DESTINATION_ITEMTYPE_ID"];
                    if (!derivedRelationshipIdsByItemTypeId.ContainsKey(destinationItemTypeId))
                        derivedRelationshipIdsByItemTypeId.Add(destinationItemTypeId,
                            new List<DerivedRelationshipInfo>());

                    var derivedRelationshipId = (string)innovatorDataSet["DR_RELATIONSHIP_ID"];
                    var implementationQuery = innovatorDataSet["IMPLEMENTATION_QUERY"] as string;
                    var departureItemTypeId = innovatorDataSet["DEPARTURE_ITEMTYPE_ID"] as string;

                    derivedRelationshipIdsByItemTypeId[destinationItemTypeId].Add(new DerivedRelationshipInfo(
                        derivedRelationshipId, implementationQuery, departureItemTypeId, destinationItemTypeId));
                }

                _derivedRelationshipIdsByItemTypeId = derivedRelationshipIdsByItemTypeId;
            }

            // Returns the cached list itself, so callers share one instance. An item type with no
            // listed relationship yields null, not an empty list.
            return _derivedRelationshipIdsByItemTypeId.ContainsKey(context.DestinationItemTypeId)
                ? _derivedRelationshipIdsByItemTypeId[context.DestinationItemTypeId]
                : null;
        }

        private bool IsDomainDefinitionItemTypeExists() => IsItemTypeExists("dac_DomainDefinition");

        private bool IsSubdomainPolicyItemTypeExists() => IsItemTypeExists("dac_SubdomainPolicy");

        private bool IsDerivedRelationshipItemTypeExists() => IsItemTypeExists("dr_Relationship");

        private bool IsSubdomainPolicyItemTypePropertyExists(string propertyName) =>
            IsItemTypePropretyExists("dac_SubdomainPolicy", propertyName);

        private bool IsDerivedRelationshipItemTypePropertyExists(string propertyName) =>
            IsItemTypePropretyExists("dr_Relationship", propertyName);

        private bool IsDerivedRelationshipFamilyItemTypePropertyExists(string propertyName) =>
            IsItemTypePropretyExists("dr_RelationshipFamily", propertyName);

        /// <summary>
        /// An item type counts as existing when the item-type cache returns a non-null item type
        /// for that name.
        /// </summary>
        private bool IsItemTypeExists(string itemTypeName) =>
            _cacheItemType.TryGetItemType(CriteriaType.Name, itemTypeName) != null;

        /// <summary>
        /// Returns false when the item type is not found or no property cache was given. Otherwise
        /// it returns true if any property name matches ignoring case, e.g. 'DR_RELATIONSHIP_ID'
        /// matches 'dr_relationship_id'.
        /// </summary>
        private bool IsItemTypePropretyExists(string itemTypeName, string propertyName)
        {
            var itemType = _cacheItemType.TryGetItemType(CriteriaType.Name, itemTypeName);
            var properties = itemType != null && _cacheProperties != null
                ? _cacheProperties.GetPropertiesList(itemType.Id) : null;

            var result = false;
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
