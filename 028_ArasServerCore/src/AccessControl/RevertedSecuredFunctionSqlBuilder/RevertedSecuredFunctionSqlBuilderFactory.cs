/*
 * Chooses the SQL builder for an item type. It first asks a query for the derived relationship
 * infos of the type under domain access control. If any come back, it creates a DAC-aware builder
 * with that list, the database and the non-persisting derived relationship SQL generator;
 * otherwise it creates the plain RBAC builder. Each call runs the query again and returns a new
 * builder.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;

namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;

internal class RevertedSecuredFunctionSqlBuilderFactory : IRevertedSecuredFunctionSqlBuilderFactory
{
    /// <summary>
    /// Given an item type id, this returns derived relationship infos; the factory checks only
    /// whether the list is non-empty and passes it on.
    /// </summary>
    private readonly IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>>
        _getDerivedRelationshipInfoUnderDomainAccessControlQuery;
    private readonly IDatabase _database;
    private readonly INonPersistingDerivedRelationshipSqlGenerator _nonPersistingDerivedRelationshipSqlGenerator;

    public RevertedSecuredFunctionSqlBuilderFactory(
        IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>>
            getDerivedRelationshipInfoUnderDomainAccessControlQuery,
        IDatabase database,
        INonPersistingDerivedRelationshipSqlGenerator nonPersistingDerivedRelationshipSqlGenerator)
    {
        _getDerivedRelationshipInfoUnderDomainAccessControlQuery =
            getDerivedRelationshipInfoUnderDomainAccessControlQuery;
        _database = database;
        _nonPersistingDerivedRelationshipSqlGenerator = nonPersistingDerivedRelationshipSqlGenerator;
    }

    IRevertedSecuredFunctionSqlBuilder IRevertedSecuredFunctionSqlBuilderFactory.Create(
        ItemTypeInfo itemType)
    {
        IRevertedSecuredFunctionSqlBuilder sqlQueryBuilder;

        var dacList = GetActiveDacOfItemType(itemType);

        // A null result and an empty list are handled alike, and both lead to the RBAC-only
        // builder.
        if (dacList != null && dacList.Any())
        {
            sqlQueryBuilder = new DacRbacRevertedSecuredFunctionSqlBuilder(
                _database,
                dacList,
                _nonPersistingDerivedRelationshipSqlGenerator);
        }
        else
        {
            sqlQueryBuilder = new RbacRevertedSecuredFunctionSqlBuilder(_database);
        }

        return sqlQueryBuilder;
    }

    private List<DerivedRelationshipInfo> GetActiveDacOfItemType(ItemTypeInfo itemTypeInfo)
    {
        // The query context carries only the item type's id.
        var context = new DerivedRelationshipInfoUnderDomainAccessControlContext(itemTypeInfo.Id);
        return _getDerivedRelationshipInfoUnderDomainAccessControlQuery.Ask(context);
    }
}
