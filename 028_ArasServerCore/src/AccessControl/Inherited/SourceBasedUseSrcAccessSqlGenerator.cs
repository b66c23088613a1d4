/*
 * Produces the SQL fragment for relationship item types whose rows inherit access from their
 * source item. The relationship type is found by the item type's name in the relationship cache,
 * and its SourceId is resolved to an item type. That type's table name is placed into a CROSS
 * APPLY over the source's secured function, and the fragment is returned with the column that
 * holds the level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class SourceBasedUseSrcAccessSqlGenerator : IAccessSqlGenerator<EmptyAccessSqlGeneratorContext>
    {
        private readonly IDatabase _database;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheRelationshipType _cacheRelationshipType;

        public SourceBasedUseSrcAccessSqlGenerator(
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheRelationshipType cacheRelationshipType)
        {
            _database = database;
            _cacheRelationshipType = cacheRelationshipType;
            _cacheItemType = cacheItemType;
        }

        /// <summary>
        /// Delete is checked as can_update on the source row. When the source row is not visible
        /// under that check, no iac row exists and CROSS APPLY drops the item. The fragment expects
        /// the outer table to be aliased as item.
        /// </summary>
        private const string SourceBasedUseSrcAccessSecuredFunctionTemplate =
@"/* Source-based Inherited Access Control */
CROSS APPLY (
	SELECT id_$_permission
	FROM secured.{0}(
		CASE WHEN @type = 'can_delete' THEN 'can_update' ELSE @type END,
		@identity_list,
		@identity_list_id,
		@cur_user_id,
		@perms_having_can_get,
		@env_attrs)
	WHERE ID = item.SOURCE_ID
) iac";

        public AccessControlStatement GenerateSql(
            ItemTypeInfo useSrcAccessRelationshipItemType,
            EmptyAccessSqlGeneratorContext context)
        {
            // The relationship type and its source item type must be in the caches. A null result
            // here would make reading InstanceData on the next line throw.
            ItemTypeInfo sourceItemType = GetSourceItemType(useSrcAccessRelationshipItemType);
            string generatedSQL = string.Format(CultureInfo.InvariantCulture, SourceBasedUseSrcAccessSecuredFunctionTemplate, _database.InnDatabase.GetTableName(sourceItemType.InstanceData));
            return new AccessControlStatement(new List<string> { "iac.id_$_permission" }, generatedSQL);
        }

        private ItemTypeInfo GetSourceItemType(ItemTypeInfo itemType)
        {
            // Unlike the content-property permission class, which looks up by id, this lookup uses
            // the item type's name. A missing record or an empty SourceId yields null.
            RelationshipTypeInfo relType = _cacheRelationshipType.TryGetRelTypeInfo(CriteriaForRelationshipType.Name, itemType.Name);
            if (String.IsNullOrEmpty(relType?.SourceId))
            {
                return null;
            }
            return _cacheItemType.TryGetItemType(CriteriaType.Id, relType.SourceId);
        }
    }
}
