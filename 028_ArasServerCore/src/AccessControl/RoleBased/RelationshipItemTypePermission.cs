/*
 * Builds the secured SQL function for relationship item types. A type that is not a relationship
 * using source access falls back to the base class. Otherwise the body starts from an inherited
 * statement: a source-based one when the source type, or any type up its source chain, is under
 * domain or mandatory access control, and a permission-based one otherwise. That statement is
 * combined with the mandatory access statement through AccessLevelCombiningSqlGenerator inside a
 * fixed template. For use-source-access types, the source type's name is also appended to
 * DependsOn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Inherited;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.AccessControl.RoleBased;

internal sealed class RelationshipItemTypePermission : ItemTypeInfoItemTypePermission
{
    /// <summary>
    /// {0} is the instance table, {1} the inherited access SQL, {2} the mandatory access SQL or
    /// empty, and {3} the combined access level SQL that defines permission_value. Rows whose
    /// permission is 0 or less are dropped.
    /// </summary>
    private const string SecuredFunctionBodyTemplate = @"SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].{0} AS item
{1}
{2}
{3}
WHERE [permission_value].id_$_permission > 0";

    private readonly MacService _macService;
    private readonly MacConditionCompiler _macConditionCompiler;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> _derivedRelationshipInfoUnderDomainAccessControlQuery;
    /// <summary>
    /// Computed on first read, so the source type lookup runs at most once per instance.
    /// </summary>
    private readonly Lazy<IReadOnlyCollection<string>> _lazyDependsOn;

    public sealed override IReadOnlyCollection<string> DependsOn => _lazyDependsOn.Value;

    public RelationshipItemTypePermission(
          ItemTypeInfo itemType
        , MacService macService
        , MacConditionCompiler macCompiler
        , IDatabase database
        , ICacheItemType cacheItemType
        , ICacheRelationshipType cacheRelationshipType
        , ICacheProperties cacheProperties
        , IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> derivedRelationshipInfoUnderDomainAccessControlQuery
        , IXProperties xProperties
        , ICachePermissions cachePermissions
        , IServerConnection serverConnection
        , IErrorLookup errorLookup
    ) : base(
        itemType,
        macService,
        macCompiler,
        database,
        cacheItemType,
        cacheProperties,
        xProperties,
        cachePermissions,
        serverConnection,
        errorLookup)
    {
        _macService = macService;
        _macConditionCompiler = macCompiler;
        _cacheRelationshipType = cacheRelationshipType;
        _derivedRelationshipInfoUnderDomainAccessControlQuery = derivedRelationshipInfoUnderDomainAccessControlQuery;
        _lazyDependsOn = new Lazy<IReadOnlyCollection<string>>(CalculateDependsOn);
    }

    /// <summary>
    /// Only use-source-access relationships get the custom body; all others keep the base class
    /// function.
    /// </summary>
    protected sealed override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
    {
        if (!ItemType.IsRelationshipAndUseSrcAccess)
        {
            return base.CreateSecuredFunctionWhenAllDependsOnExist();
        }
        var securedFunctionBody = IsSourceUnderDomainOrMandatoryAccessControl(ItemType)
            ? CreateSourceBasedSecuredFunctionBody()
            : CreateLegacyIndependentSecuredFunctionBody();
        var securedFunction = new SecuredFunction(InstanceData, securedFunctionBody);
        return securedFunction;
    }

    private bool IsSourceUnderDomainOrMandatoryAccessControl(ItemTypeInfo itemType)
    {
        var sourceType = GetSourceItemType(itemType);
        return IsUnderDomainAccessControl(sourceType)
               || IsUnderMandatoryAccessControl(sourceType);
    }

    /// <summary>
    /// Walks up the source chain. The method returns true as soon as a type has derived
    /// relationships under domain access control, and it stops at a null type or at one that does
    /// not use source access. For example, if A uses source access from B and B uses it from C, C
    /// under domain access control makes A true.
    /// </summary>
    private bool IsUnderDomainAccessControl(ItemTypeInfo itemType)
    {
        if (itemType == null)
        {
            return false;
        }

        // A null result or an empty list both count as not controlled.
        var derivedRelationships = _derivedRelationshipInfoUnderDomainAccessControlQuery.Ask(new DerivedRelationshipInfoUnderDomainAccessControlContext(itemType.Id));
        if (derivedRelationships?.Any() == true)
        {
            return true;
        }

        if (!itemType.IsRelationshipAndUseSrcAccess)
        {
            return false;
        }

        var sourceType = GetSourceItemType(itemType);
        return IsUnderDomainAccessControl(sourceType);
    }

    /// <summary>
    /// Follows the same chain walk as the domain check, but asks MacService whether each type id is
    /// controlled.
    /// </summary>
    private bool IsUnderMandatoryAccessControl(ItemTypeInfo itemType)
    {
        if (itemType == null)
        {
            return false;
        }

        if (_macService.IsItemTypeControlled(itemType.Id))
        {
            return true;
        }

        if (!itemType.IsRelationshipAndUseSrcAccess)
        {
            return false;
        }

        var sourceType = GetSourceItemType(itemType);
        return IsUnderMandatoryAccessControl(sourceType);
    }

    /// <summary>
    /// Finds the relationship type by the item type's name and returns null when it is missing or
    /// has an empty SourceId. The item type lookup also uses the Try form, so a missing source
    /// gives null rather than an error.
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

    private string CreateSourceBasedSecuredFunctionBody()
    {
        var generator = new SourceBasedUseSrcAccessSqlGenerator(Database, CacheItemType, _cacheRelationshipType);
        var inheritedStatement = generator.GenerateSql(ItemType, EmptyAccessSqlGeneratorContext.Instance);
        return CreateSecuredFunctionBody(inheritedStatement);
    }

    private string CreateLegacyIndependentSecuredFunctionBody()
    {
        var generator = new PermissionBasedUseSrcAccessSqlGenerator();
        var inheritedStatement = generator.GenerateSql(ItemType, EmptyAccessSqlGeneratorContext.Instance);
        return CreateSecuredFunctionBody(inheritedStatement);
    }

    /// <summary>
    /// The mandatory access list stays empty when the generator returns null, and its SQL slot in
    /// the template becomes an empty string. The inherited statement is always the single entry of
    /// its list.
    /// </summary>
    private string CreateSecuredFunctionBody(AccessControlStatement inheritedStatement)
    {
        var macGenerator = new MandatoryAccessSqlGenerator(_macConditionCompiler);
        var macStatement = macGenerator.GenerateSql(ItemType, MacPolicies);
        var inheritedStatements = new List<AccessControlStatement>
        {
            inheritedStatement
        };
        var macStatements = macStatement != null
            ? new List<AccessControlStatement> {macStatement}
            : new List<AccessControlStatement>();
        var accessLevelSql = AccessLevelCombiningSqlGenerator.GenerateSql(inheritedStatements, macStatements);
        // The table name comes from InstanceData, not from ItemType.
        var securedFunctionBody = string.Format(CultureInfo.InvariantCulture, SecuredFunctionBodyTemplate, Database.InnDatabase.GetTableName(InstanceData), inheritedStatement.Sql, macStatement?.Sql ?? string.Empty, accessLevelSql);
        return securedFunctionBody;
    }

    /// <summary>
    /// Only a use-source-access relationship with a resolvable source adds that source's name.
    /// Every other type gets a copy of the base list.
    /// </summary>
    private IReadOnlyCollection<string> CalculateDependsOn()
    {
        IEnumerable<string> sourceTypeIds = Enumerable.Empty<string>();
        if (ItemType.IsRelationshipAndUseSrcAccess)
        {
            var sourceType = GetSourceItemType(ItemType);
            if (sourceType != null)
            {
                sourceTypeIds = new List<string>{sourceType.Name};
            }
        }

        return base.DependsOn.Concat(sourceTypeIds).ToList();
    }
}
