/*
 * Builds the secured function for auto relationship rows that link classifiable items to xClasses.
 * Each relationship row is joined to its source item, and a per-row identity list is assembled
 * from the caller's identities plus Creator, Manager, Owner, team role and Team identities where
 * they apply. The permission is then derived from the source item's own secured function, ANDed
 * with classification checks that depend on @type. Mandatory access control is not supported, and
 * the base class receives null for its mandatory access services. DependsOn gains the source
 * type's name when it can be resolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.RoleBased;

internal sealed class XClassifiableItemXClassItemTypePermission : ItemTypeInfoItemTypePermission
{
    /// <summary>
    /// IsAutoRelationshipOnXClass matches this id against a type's MorphaeSourceIds.
    /// </summary>
    private const string XClassifiableItemXClassItemTypeId = "930ACA5CE9AC49708F730EEDFE9AB885";

    private const string SecuredFunctionBodyTemplate = @"
SELECT item_xclass.*, gdp.id_$_permission
FROM [innovator].{0} item_xclass
INNER JOIN [innovator].{1} item ON item.id = item_xclass.source_id
	OUTER APPLY
	(
		SELECT CAST(
		(
			SELECT iden_list.iden + ',' FROM (
				SELECT @identity_list + ',' +
					(CASE
						WHEN item.created_by_id = @cur_user_id
						THEN (/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4')
						ELSE ''
					END) + ',' +
					(CASE
						WHEN CHARINDEX(item.managed_by_id COLLATE Latin1_General_BIN2, @identity_list) > 0
						THEN (/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307')
						ELSE ''
					END) + ',' +
					(CASE
						WHEN CHARINDEX(item.owned_by_id COLLATE Latin1_General_BIN2, @identity_list) > 0
						THEN (/*Owner*/ '538B300BB2A347F396C436E9EEE1976C')
						ELSE ''
					END) as iden
				UNION ALL
				SELECT [TEAM_ROLE] as iden 
				FROM innovator.[TEAM_IDENTITY] 
				WHERE [SOURCE_ID] = item.team_id 
					AND (CHARINDEX([RELATED_ID] COLLATE Latin1_General_BIN2, @identity_list) > 0)
				UNION ALL
				SELECT top 1 /*Team*/ '275764859FDE49AF817571E8BFD8CBB5' 
				FROM innovator.[TEAM_IDENTITY] 
				WHERE [SOURCE_ID] = item.team_id 
					AND (CHARINDEX([RELATED_ID] COLLATE Latin1_General_BIN2, @identity_list) > 0)
			) as iden_list
			FOR XML PATH ('')
		)
		AS VARCHAR(max)) as identity_list
	) as dynamicIdentityResolved
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN (@type = 'can_delete')
			THEN (SELECT id_$_permission FROM secured.{1}('can_update',@identity_list,@identity_list_id,@cur_user_id,@perms_having_can_get,@env_attrs) WHERE ID = item.id)
				& (SELECT p FROM [innovator].[EvaluatePermissionItemClassification]('can_get_isclassified', item_xclass.related_id, dynamicIdentityResolved.identity_list, '{2}'))
				& (SELECT p FROM [innovator].[EvaluatePermissionItemClassification]('can_unclassify', item_xclass.related_id, dynamicIdentityResolved.identity_list, '{2}'))
		WHEN (@type = 'can_update')
			THEN 0
		ELSE
			(SELECT id_$_permission FROM secured.{1}(@type,@identity_list,@identity_list_id,@cur_user_id,@perms_having_can_get,@env_attrs) WHERE ID = item.id)
			& (SELECT p FROM [innovator].[EvaluatePermissionItemClassification]('can_get_isclassified', item_xclass.related_id, dynamicIdentityResolved.identity_list, '{2}'))
	END
) gdp
WHERE gdp.id_$_permission > 0";

    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly Lazy<IReadOnlyCollection<string>> _lazyDependsOn;

    /// <summary>
    /// This matches the null mandatory access service and compiler passed to the base class.
    /// </summary>
    public sealed override bool IsMandatoryAccessControlSupported => false;

    public sealed override IReadOnlyCollection<string> DependsOn => _lazyDependsOn.Value;

    public XClassifiableItemXClassItemTypePermission(
        ItemTypeInfo itemType,
        IDatabase database,
        ICacheItemType cacheItemType,
        ICacheRelationshipType cacheRelationshipType,
        ICacheProperties cacheProperties,
        IXProperties xProperties,
        ICachePermissions cachePermissions,
        IServerConnection serverConnection,
        IErrorLookup errorLookup
    ) : base(
        itemType,
        null,
        null,
        database,
        cacheItemType,
        cacheProperties,
        xProperties,
        cachePermissions,
        serverConnection,
        errorLookup)
    {
        _cacheRelationshipType = cacheRelationshipType;
        _lazyDependsOn = new Lazy<IReadOnlyCollection<string>>(CalculateDependsOn);
    }

    /// <summary>
    /// The relationship type is looked up by RelationshipId using this item type's Id, with the
    /// non-Try getters, unlike GetSourceItemType.
    /// </summary>
    protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
    {
        var relationshipType = _cacheRelationshipType.GetRelTypeInfo(CriteriaForRelationshipType.RelationshipId, ItemType.Id);
        var sourceItemType = CacheItemType.GetItemType(CriteriaType.Id, relationshipType.SourceId);
        // The source type's Id fills {2} and becomes the type argument of the classification
        // checks.
        var securedFunctionBody = string.Format(CultureInfo.InvariantCulture, SecuredFunctionBodyTemplate, Database.InnDatabase.GetTableName(ItemType.InstanceData), Database.InnDatabase.GetTableName(sourceItemType.InstanceData), sourceItemType.Id);
        var securedFunction = new SecuredFunction(InstanceData, securedFunctionBody);
        return securedFunction;
    }

    /// <summary>
    /// The comparison uses the module's GUID comparer rather than plain string equality.
    /// </summary>
    public static bool IsAutoRelationshipOnXClass(ItemTypeInfo itemType) => itemType.MorphaeSourceIds.Contains(XClassifiableItemXClassItemTypeId, GuidModuleInternal.EqualityComparer);

    /// <summary>
    /// The source name is appended only when it resolves; otherwise the base list is returned
    /// unchanged.
    /// </summary>
    private IReadOnlyCollection<string> CalculateDependsOn()
    {
        var sourceType = GetSourceItemType(ItemType);
        if (sourceType != null)
        {
            return base.DependsOn.Concat(new[]{sourceType.Name}).ToArray();
        }

        return base.DependsOn;
    }

    /// <summary>
    /// The lookup is by name and returns null when the relationship type or its SourceId is
    /// missing.
    /// </summary>
    private ItemTypeInfo GetSourceItemType(ItemTypeInfo itemType)
    {
        var relationshipType = _cacheRelationshipType.TryGetRelTypeInfo(CriteriaForRelationshipType.Name, itemType.Name);
        if (string.IsNullOrEmpty(relationshipType?.SourceId))
        {
            return null;
        }
        return CacheItemType.TryGetItemType(CriteriaType.Id, relationshipType.SourceId);
    }
}
