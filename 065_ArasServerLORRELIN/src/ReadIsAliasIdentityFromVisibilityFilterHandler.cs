/*
 * Returns the distinct, non-empty RELATED_ID values from the action's data set, reading forward
 * from the set's current row.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.LORRELIN;

internal sealed class ReadIsAliasIdentityFromVisibilityFilterHandler : 
  IActionHandler<ReadIsAliasIdentityFromVisibilityFilter, IEnumerable<string>>
{
  public IEnumerable<string> Invoke(ReadIsAliasIdentityFromVisibilityFilter action)
  {
    IInnovatorDataSet dataSet = action.DataSet;
    List<string> stringList = new List<string>();
    // An empty set skips the loop, and the result is an empty sequence.
    if (dataSet.RowsNumber != 0)
    {
      while (!dataSet.Eof)
      {
        string input = dataSet.GetValue<string>("RELATED_ID") ?? string.Empty;
        if (!string.IsNullOrEmpty(input))
          stringList.Add(input);
        dataSet.MoveNext();
      }
    }
    // Distinct is deferred: duplicates are dropped each time the result is enumerated, keeping
    // first-seen order.
    return (IEnumerable<string>) stringList.Distinct<string>();
  }
}
