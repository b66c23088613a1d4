/*
 * Builds the row-level secured SQL function for item types whose rows take their access from a
 * source row, the one each row points to through SOURCE_ID. The dependency list is computed lazily
 * on first read: the base list plus the name of the relationship's source item type, resolved
 * through the relationship-type and item-type caches. Once those dependencies exist, the template
 * is filled with this type's table and the source type's table and wrapped as a SecuredFunction. A
 * static check tells whether an item type morphs from the fixed item type id.
 */
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class ContentPropertyItemsItemTypePermission : ItemTypeInfoItemTypePermission
    {
        /// <summary>
        /// IsContentPropertyItem compares this item type id against each entry of an item type's
        /// MorphaeSourceIds.
        /// </summary>
        private const string CmfPropertyItemTypeId = "D003393AB1E447B3A8D3B274CAA70F69";

        private const string CmfSecuredFunctionTemplate =
@"
SELECT 
	item.*, gdp.id_$_permission
FROM innovator.{0} item
INNER JOIN secured.{1}('can_get', @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) DocumentItem ON DocumentItem.[ID] = item.[SOURCE_ID]
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(@type, item.PERMISSION_ID, item.created_by_id, DocumentItem.managed_by_id, DocumentItem.owned_by_id, DocumentItem.team_id, @identity_list, @identity_list_id, @cur_user_id, /*Creator*/ '8FE5430B42014D94AE83246F299D9CC4', /*Manager*/ '9200A800443E4A5AAA80D0BCE5760307', /*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) gdp
WHERE @type IN ('can_discover', 'can_get', 'can_change_access', 'show_permissions_warning') AND gdp.id_$_permission > 1
UNION ALL
SELECT 
	item.*, gdp.id_$_permission
FROM innovator.{0} item
INNER JOIN secured.{1}(@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) DocumentItem ON DocumentItem.[ID] = item.[SOURCE_ID]
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions('can_get', item.PERMISSION_ID, item.created_by_id, DocumentItem.managed_by_id, DocumentItem.owned_by_id, DocumentItem.team_id, @identity_list, @identity_list_id, @cur_user_id, /*Creator*/ '8FE5430B42014D94AE83246F299D9CC4', /*Manager*/ '9200A800443E4A5AAA80D0BCE5760307', /*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) gdp
WHERE @type IN ('can_update') AND gdp.id_$_permission > 1
UNION ALL
SELECT 
	item.*, 9 as id_$_permission
FROM innovator.{0} item
INNER JOIN secured.{1}('can_update', @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) DocumentItem ON DocumentItem.[ID] = item.[SOURCE_ID]
WHERE @type IN ('can_delete')";

        private readonly ICacheRelationshipType _cacheRelationshipType;

        /// <summary>
        /// Lazy with its default mode runs CalculateDependsOn once on first read, even under
        /// concurrent reads. Later cache changes are not reflected in the stored list.
        /// </summary>
        private readonly Lazy<IReadOnlyCollection<string>> _lazyDependsOn;

        public override IReadOnlyCollection<string> DependsOn
            => _lazyDependsOn.Value;

        public override bool IsMandatoryAccessControlSupported => false;

        public ContentPropertyItemsItemTypePermission(
            ItemTypeInfo itemType,
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheRelationshipType cacheRelationshipType,
            ICacheProperties cacheProperties,
            IXProperties xProperties,
            ICachePermissions cachePermissions,
            IServerConnection serverConnection,
            IErrorLookup errorLookup)
            : base(itemType, null, null, database, cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup)
        {
            _cacheRelationshipType = cacheRelationshipType;
            _lazyDependsOn = new Lazy<IReadOnlyCollection<string>>(CalculateDependsOn);
        }

        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
        {
            // This needs the relationship type and its source item type to be present in the
            // caches. If they are not, GetSourceItemType returns null and reading InstanceData
            // throws.
            string instanceDataOfItemTypeSource = GetSourceItemType(ItemType).InstanceData;
            // Both names go through GetTableName, so {0} receives this type's table and {1} the
            // source type's table. Invariant culture keeps the formatting independent of the
            // server locale.
            var body = string.Format(CultureInfo.InvariantCulture, CmfSecuredFunctionTemplate,
                Database.InnDatabase.GetTableName(InstanceData), Database.InnDatabase.GetTableName(instanceDataOfItemTypeSource));
            return new SecuredFunction(InstanceData, body);
        }

        private ItemTypeInfo GetSourceItemType(ItemTypeInfo itemType)
        {
            // The relationship type is looked up by this item type's id, whereas the source-based
            // generator looks it up by name. A missing record or an empty SourceId yields null
            // rather than an exception.
            var relType = _cacheRelationshipType.TryGetRelTypeInfo(CriteriaForRelationshipType.RelationshipId, itemType.Id);
            if (string.IsNullOrEmpty(relType?.SourceId))
            {
                return null;
            }
            return CacheItemType.TryGetItemType(CriteriaType.Id, relType.SourceId);
        }

        private IReadOnlyCollection<string> CalculateDependsOn()
        {
            IEnumerable<string> dependsOnSecuredFunction = Enumerable.Empty<string>();
            // Only relationship item types gain the source dependency. For any other type, or when
            // the source cannot be resolved, the result equals the base list.
            if (ItemType.IsRelationship)
            {
                ItemTypeInfo sourceItemType = GetSourceItemType(ItemType);
                if (sourceItemType is not null)
                {
                    dependsOnSecuredFunction = new List<string> { sourceItemType.Name };
                }
            }

            // Example: a base list {A} with a source type named Document yields {A, Document}.
            // ToList materializes the concatenation, so the lazy value holds a fixed snapshot.
            return base.DependsOn.Concat(dependsOnSecuredFunction).ToList();
        }

        public static bool IsContentPropertyItem(ItemTypeInfo itemType)
        {
            // Returns true when any morph source id matches the constant under
            // GuidModuleInternal.EqualityComparer rather than default string equality.
            return itemType.MorphaeSourceIds.Contains(CmfPropertyItemTypeId, GuidModuleInternal.EqualityComparer);
        }
    }
}
