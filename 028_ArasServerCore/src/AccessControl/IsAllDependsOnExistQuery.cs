/*
 * Answers whether every item type that a permission depends on has a secured function in the
 * 'secured' schema. On the first Ask, it loads the names of all routines in that schema into a
 * case-insensitive set. MarkAdded and MarkDeleted keep that set in step afterwards. They do
 * nothing until that first load, since a later load reads current names anyway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl
{
  internal class IsAllDependsOnExistQuery : IIsAllDependsOnExistQuery
  {
    private bool _isMadeRequestFromServer = false;
    private readonly ICacheItemType _cacheItemType;
    private readonly IDatabase _database;
    /// <summary>
    /// Upper-cased routine names from the 'secured' schema. They match item type InstanceData
    /// values, which are upper-cased the same way.
    /// </summary>
    private readonly HashSet<string> _existedSecuredFunctionNames = new HashSet<string>();

    public IsAllDependsOnExistQuery(ICacheItemType cacheItemType, IDatabase database)
    {
      this._cacheItemType = cacheItemType;
      this._database = database;
    }

    public bool Ask(IItemTypePermission permission)
    {
      if (permission == null)
        throw new ArgumentNullException(nameof(permission));

      HashSet<string> requiredTables = new HashSet<string>(
      permission.DependsOn
        .Select(n =>
          _cacheItemType.TryGetItemType(CriteriaType.Name, n)
        ).Where(it => it is not null)
        .Select(it => it.InstanceData.ToUpperInvariant())
      );

      // some requried ItemType is missing (Type_id = NULL)
      if (requiredTables.Count < permission.DependsOn.Count)
        return false;

      // The set is only loaded while empty. If the query returns no rows, or every name is later
      // deleted, the next Ask queries again.
      if (_existedSecuredFunctionNames.Count == 0)
      {
        // Select Table_name from Information_Schema because its cheapest way to get Table_name from TypeId
        string query = CheckDependenciesQueryTemplate;
        var paramers = new InnovatorDBCommandParameterCollection();
        var set = _database.InnDatabase.ExecuteSelectCommand(query, paramers);

        while (!set.Eof)
        {
          _existedSecuredFunctionNames.Add(set.GetValue<string>("TABLE_NAME").ToUpperInvariant());
          set.MoveNext();
        }

        _isMadeRequestFromServer = true;
      }

      // True only when each dependency's table has a routine. For example, DependsOn {A, B} with
      // only A's routine present gives an intersection of 1, which is not 2, so the answer is
      // false.
      return _existedSecuredFunctionNames.Intersect(requiredTables).Count() == permission.DependsOn.Count;
    }

    public void MarkAdded(string securedFunctionName)
    {
      if (_isMadeRequestFromServer)
      {
        _existedSecuredFunctionNames.Add(securedFunctionName.ToUpperInvariant());
      }
    }

    public void MarkDeleted(string securedFunctionName)
    {
      if (_isMadeRequestFromServer)
      {
        _existedSecuredFunctionNames.Remove(securedFunctionName.ToUpperInvariant());
      }
    }

    private const string CheckDependenciesQueryTemplate = @"
SELECT TABLE_NAME
FROM INFORMATION_SCHEMA.ROUTINE_COLUMNS 
WHERE TABLE_SCHEMA = 'secured'
GROUP BY TABLE_NAME";
  }
}
