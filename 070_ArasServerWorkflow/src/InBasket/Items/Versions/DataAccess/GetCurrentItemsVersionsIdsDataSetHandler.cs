/*
 * Queries an item type's instance table for which of the given ids are current versions. For
 * example, ids A and B where only A has IS_CURRENT set give one row, A.
 */
using System;
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Items.Versions.DataAccess
{
  internal sealed class GetCurrentItemsVersionsIdsDataSetHandler : IActionHandler<GetCurrentItemsVersionsIdsDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;

    public GetCurrentItemsVersionsIdsDataSetHandler(IDatabase database, IErrorLookup errorLookup)
    {
      _database = database;
      _errorLookup = errorLookup;
    }

    public IInnovatorDataSet Invoke(GetCurrentItemsVersionsIdsDataSet action)
    {
      var db = _database.InnDatabase;

      // The cast requires Ids to be an IList<string> at run time. The criteria object supplies
      // both the SQL clause on [ID] and its parameters.
      var inCriteria = new ItemCriteria(_errorLookup, "[ID]", (IList<string>)action.Ids);

      var sql =
    @" SELECT [ID] " +
    @" FROM "+ db.GetTableName(action.ItemType.InstanceData) + " WHERE " +
    @"[IS_CURRENT] = @is_current AND " + inCriteria.SqlClause; 
      
      InnovatorDBCommandParameterCollection parms = new InnovatorDBCommandParameterCollection();
      // The criteria's own parameters must be added so the placeholders in SqlClause are bound.
      parms.Add(inCriteria);
      // IS_CURRENT is compared against true, so rows of older versions are left out.
      parms.Add("@is_current", InnovatorDataType.Boolean, 1);

      return db.ExecuteSelectCommand(sql, parms);
    }
  }
}
