/*
 * Builds the secured function for an item type that supports role-based, mandatory and domain
 * access control. Callers first supply MAC policies and derived relationship infos through the
 * setters. CreateSecuredFunctionWhenAllDependsOnExist then asks a generator for each kind of
 * access to emit its SQL fragment. It also asks a combiner for the expression that merges their
 * permission levels. These pieces are placed into one SELECT over the item type's table, which
 * keeps rows whose combined permission is above zero.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Inherited;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.RoleBased;

namespace Aras.Server.Core.AccessControl
{
  internal class ItemTypeInfoItemTypePermission : ItemTypePermission
  {
    /// <summary>
    /// {0} is the table, {1} to {3} are the role-based, mandatory and domain fragments, and {4} is
    /// the combiner. An absent fragment becomes an empty string.
    /// </summary>
    private const string SecuredFunctionBodyTemplate =
@"SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].{0} AS item
{1}
{2}
{3}
{4}
WHERE [permission_value].id_$_permission > 0";

    protected ItemTypeInfo ItemType { get; }

    public override string Name => ItemType.Name;

    public override string InstanceData => ItemType.InstanceData;

    /// <summary>
    /// Replaced as a whole by SetMandatoryAccessControlPolicies and read when the function body is
    /// generated.
    /// </summary>
    protected IList<MacPolicy> MacPolicies { get; } = new List<MacPolicy>();

    public override bool IsDomainAccessControlSupported { get; } = true;

    #region IIsMandatoryAccessControlSupported

    public override bool IsMandatoryAccessControlSupported { get; } = true;

    private readonly MacService _macService;
    private readonly MacConditionCompiler _macConditionCompiler;
    private readonly NonPersistingDerivedRelationshipSqlGenerator _nonPersistingDerivedRelationshipSqlGenerator;
    #endregion IIsMandatoryAccessControlSupported

    public ItemTypeInfoItemTypePermission(ItemTypeInfo itemType, MacService macService, MacConditionCompiler macCompiler, IDatabase database, ICacheItemType cacheItemType, ICacheProperties cacheProperties, IXProperties xProperties, ICachePermissions cachePermissions, IServerConnection serverConnection, Aras.Server.Core.Abstractions.Internal.IErrorLookup errorLookup)
      : base(database, cacheItemType, cacheProperties)
    {
      _macService = macService;
      _macConditionCompiler = macCompiler;

      ItemType = itemType;
      _nonPersistingDerivedRelationshipSqlGenerator = new NonPersistingDerivedRelationshipSqlGenerator(cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup);
      // Starts empty, so the body can be generated even if SetDomainAccessControl is never called.
      _derivedRelationshipInfos = new List<DerivedRelationshipInfo>();
    }

    private List<DerivedRelationshipInfo> _derivedRelationshipInfos;
    public override void SetDomainAccessControl(IEnumerable<DerivedRelationshipInfo> derivedRelationshipInfos)
    {
      // Copied to a list, so later changes to the caller's sequence don't affect generation.
      _derivedRelationshipInfos = derivedRelationshipInfos.ToList();
    }

    public override void SetMandatoryAccessControlPolicies(IEnumerable<MacPolicy> policies)
    {
      // Every policy is validated before anything changes. If any error is found, the call throws
      // and the current policies stay as they were.
      string error = string.Join("\r\n", policies.SelectMany(_macService.ValidateMacPolicy));
      if (!string.IsNullOrEmpty(error))
      {
        throw new InnovatorServerException(error);
      }

      // A valid call replaces all earlier policies instead of adding to them.
      MacPolicies.Clear();
      foreach (var policy in policies)
      {
        MacPolicies.Add(policy);
      }
    }

    protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
    {
      RoleBasedAccessSqlGenerator roleBasedAccessSql = new RoleBasedAccessSqlGenerator();
      AccessControlStatement roleBasedAccessControlStatement = roleBasedAccessSql.GenerateSql(ItemType, EmptyAccessSqlGeneratorContext.Instance);

      MandatoryAccessSqlGenerator mandatoryAccessSql = new MandatoryAccessSqlGenerator(_macConditionCompiler);
      AccessControlStatement mandatoryAccessControlStatement = mandatoryAccessSql.GenerateSql(ItemType, MacPolicies);

      DomainAccessSqlGenerator domainAccessSqlGenerator = new DomainAccessSqlGenerator(_nonPersistingDerivedRelationshipSqlGenerator);
      AccessControlStatement domainAccessControlStatement = domainAccessSqlGenerator.GenerateSql(ItemType, _derivedRelationshipInfos);

      // Role-based access is always part of the combined levels, and domain access is added only
      // when it produced a statement. Mandatory access is passed separately as an absolute level.
      List<AccessControlStatement> allAccessLevelsStatements =
        new List<AccessControlStatement>() { roleBasedAccessControlStatement };
      if (domainAccessControlStatement is not null)
      {
        allAccessLevelsStatements.Add(domainAccessControlStatement);
      }
      List<AccessControlStatement> absoluteAccessLevelsStatements =
        mandatoryAccessControlStatement is not null
          ? new List<AccessControlStatement>
            {
              mandatoryAccessControlStatement
            }
          : new List<AccessControlStatement>();

      var accessLevelCombiner = AccessLevelCombiningSqlGenerator.GenerateSql(allAccessLevelsStatements, absoluteAccessLevelsStatements);

      // Invariant culture keeps the formatting of the SQL text independent of the server's locale.
      var fullSecuredFunctionBody = string.Format(
        System.Globalization.CultureInfo.InvariantCulture,
        SecuredFunctionBodyTemplate,
        Database.InnDatabase.GetTableName(InstanceData),
        roleBasedAccessControlStatement.Sql,
        mandatoryAccessControlStatement?.Sql ?? string.Empty,
        domainAccessControlStatement?.Sql ?? string.Empty,
        accessLevelCombiner);

      // The function is named after InstanceData, which is the name IsAllDependsOnExistQuery looks
      // for in the 'secured' schema.
      return new SecuredFunction(InstanceData, fullSecuredFunctionBody);
    }
  }
}
