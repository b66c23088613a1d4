/*
 * Reads the id, current state and classification of the given items directly from the item type's
 * instance table. An ItemCriteria built from the item produces both the WHERE clause on the id
 * column and the command parameters. Because of that, the clause text and the parameter collection
 * must come from the same criteria object.
 */
using System;
using System.Runtime.CompilerServices;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.DataAccess;

namespace Aras.Server.Lifecycle.Reseting.DataAccess;

[ActionHandler]
internal sealed class QueryItemCurrentStateAndClassificationFromDbHandler
  : IActionHandler<QueryItemCurrentStateAndClassificationFromDb, IInnovatorDataSet>
{
  private readonly IDatabase _db;
  private readonly IErrorLookup _errorLookup;

  public QueryItemCurrentStateAndClassificationFromDbHandler(IDatabase db, IErrorLookup errorLookup)
  {
    _db = db;
    _errorLookup = errorLookup;
  }

  public IInnovatorDataSet Invoke(QueryItemCurrentStateAndClassificationFromDb action)
  {
    var itemType = action.ItemType;
    var item = action.Item;
    var db = _db.InnDatabase;
    // The criteria targets [i].[ID], which matches the alias i given to the table in the query
    // below.
    var itemCriteria = new ItemCriteria(_errorLookup, "[i].[ID]", item);

    // The table name is quoted through the database, and the WHERE text comes from the criteria,
    // whose values are bound by the parameter collection built next.
    var sqlCommandText = FormattableString.Invariant(FormattableStringFactory.Create(
      @"SELECT i.id id, i.current_state current_state, i.classification classification
FROM {0} i
WHERE {1}",
      db.QuoteName(itemType.InstanceData),
      itemCriteria.SqlClause));

    var innovatorDBCommandParameterCollection = new InnovatorDBCommandParameterCollection(itemCriteria);
    return db.ExecuteSelectCommand(sqlCommandText, innovatorDBCommandParameterCollection);
  }
}
