/*
 * Reads every property column of a template relationship table for all rows whose source_id is one
 * of the given ids, sorted by SORT_ORDER. ItemCriteria supplies both the WHERE clause and its
 * parameters, so the ids go in as parameters while the table and column names come from metadata.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Common;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Common;

internal sealed class GetTemplateItemsToCopyDataSetHandler : IActionHandler<GetTemplateItemsToCopyDataSet, IInnovatorDataSet>
{
  private readonly ICacheProperties _cacheProperties;
  private readonly IDatabase _database;
  private readonly IErrorLookup _errorLookup;

  public GetTemplateItemsToCopyDataSetHandler(ICacheProperties cacheProperties,
    IDatabase database,
    IErrorLookup errorLookup)
  {
    _cacheProperties = cacheProperties;
    _database = database;
    _errorLookup = errorLookup;
  }

  public IInnovatorDataSet Invoke(GetTemplateItemsToCopyDataSet action)
  {
    string propertyNamesForSelectAll = action.TemplateRelationship.GetPropertyNamesForSelectAll(_cacheProperties);
    var itemCriteria = new ItemCriteria(_errorLookup, "source_id", (IList<string>)action.Ids);
    var parameters = new InnovatorDBCommandParameterCollection(itemCriteria);
    // Ordering is by SORT_ORDER alone, so rows of different source ids are interleaved rather than
    // grouped.
    string sqlCommand = " SELECT " + propertyNamesForSelectAll + " FROM " + _database.InnDatabase.GetTableName(action.TemplateRelationship) + " WHERE " + itemCriteria.SqlClause + " ORDER BY [SORT_ORDER]";

    return _database.InnDatabase.ExecuteSelectCommand(sqlCommand, parameters);
  }
}
