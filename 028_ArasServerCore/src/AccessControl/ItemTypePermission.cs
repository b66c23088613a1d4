/*
 * Base for item type permissions, which produce the SQL of a secured function and a
 * token-protected function for one item type. GetSecuredFunction chooses between the full body and
 * a fallback, depending on whether all dependencies exist. Here both use a default template built
 * on EvaluatePermissions, and subclasses may override either. The class also records whether the
 * item type has token properties, computing this on first read and caching it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl
{
  internal abstract class ItemTypePermission : IItemTypePermission
  {
    /// <summary>
    /// Null until IsTokenProtected is first read. After that it holds the cached answer for the
    /// life of the instance.
    /// </summary>
    private bool? _isTokenProtected;
    private static readonly IReadOnlyCollection<string> EmptyDependsOn = Enumerable.Empty<string>().ToList();

    protected const string DefaultSecuredFunctionTemplate =
@"
SELECT item.*, gdp.id_$_permission
FROM [innovator].{0} item
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(@type, item.PERMISSION_ID, item.created_by_id, item.managed_by_id, item.owned_by_id, item.team_id, @identity_list, @identity_list_id, @cur_user_id, /*Creator*/ '8FE5430B42014D94AE83246F299D9CC4', /*Manager*/ '9200A800443E4A5AAA80D0BCE5760307', /*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) gdp
WHERE gdp.id_$_permission > 0";

    public abstract string Name { get; }

    public abstract string InstanceData { get; }

    protected IDatabase Database { get; }

    protected ICacheItemType CacheItemType { get; }

    protected ICacheProperties CacheProperties { get; }

    #region IItemTypePermission

    public virtual IReadOnlyCollection<string> DependsOn => EmptyDependsOn;

    public virtual bool IsDomainAccessControlSupported => false;

    public virtual bool IsMandatoryAccessControlSupported => false;

    public virtual bool IsTokenProtected
    {
      get
      {
        // Computed once. An item type missing from the cache counts as not token protected, and
        // that answer is also cached.
        if (!_isTokenProtected.HasValue)
        {
          ItemTypeInfo itemType = CacheItemType.TryGetItemType(CriteriaType.Name, Name);
          if (itemType is not null
            && itemType.GetProperties(CacheProperties).Any(propertyInfo => propertyInfo.DataType == CovDataTypeId.Token))
          {
            _isTokenProtected = true;
          }
          else
          {
            _isTokenProtected = false;
          }
        }

        return _isTokenProtected.Value;
      }
    }

    /// <summary>
    /// A subclass that reports domain support must override this, because the base throws in that
    /// case. Otherwise the input is ignored.
    /// </summary>
    public virtual void SetDomainAccessControl(IEnumerable<DerivedRelationshipInfo> derivedRelationshipInfos)
    {
      if (IsDomainAccessControlSupported)
      {
        throw new InnovatorServerException();
      }
    }

    /// <summary>
    /// Same rule as for domain access: a subclass reporting mandatory support must override this,
    /// and unsupported types ignore the policies.
    /// </summary>
    public virtual void SetMandatoryAccessControlPolicies(IEnumerable<MacPolicy> policies)
    {
      if (IsMandatoryAccessControlSupported)
      {
        throw new InnovatorServerException();
      }
    }

    #endregion IItemTypePermission

    protected ItemTypePermission(IDatabase database, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
    {
      this.Database = database;
      this.CacheItemType = cacheItemType;
      this.CacheProperties = cacheProperties;
    }

    public TokenProtectedFunction GetTokenProtectedFunction()
    {
      return new TokenProtectedFunction(InstanceData);
    }

    /// <summary>
    /// When isAllExists is false, the fallback body is used. In this base class both paths yield
    /// the same default template.
    /// </summary>
    public virtual SecuredFunction GetSecuredFunction(bool isAllExists)
    {
      if (!isAllExists)
        return CreateSecuredFunctionFallback();

      return CreateSecuredFunctionWhenAllDependsOnExist();
    }

    protected virtual SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist() =>
      CreateDefaultSecuredFunction();

    protected virtual SecuredFunction CreateSecuredFunctionFallback() =>
      CreateDefaultSecuredFunction();

    private SecuredFunction CreateDefaultSecuredFunction()
    {
      var fullSecuredFunctionBody =
        string.Format(
          System.Globalization.CultureInfo.InvariantCulture,
          DefaultSecuredFunctionTemplate, Database.InnDatabase.GetTableName(InstanceData));

      return new SecuredFunction(InstanceData, fullSecuredFunctionBody);
    }

    public Action<IDictionary<string, string>> OnAfterRegenerateSecuredFunction { get; protected set; }
  }
}
