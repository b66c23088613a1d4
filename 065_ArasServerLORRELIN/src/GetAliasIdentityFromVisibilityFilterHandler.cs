/*
 * Finds alias identity ids for a visibility filter source id by chaining two mediator actions:
 * identity data is read from the database, then alias identities are read from that data set.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;

namespace Aras.Server.LORRELIN
{
  internal sealed class GetAliasIdentityFromVisibilityFilterHandler: IActionHandler<GetAliasIdentityFromVisibilityFilter, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetAliasIdentityFromVisibilityFilterHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<string> Invoke(GetAliasIdentityFromVisibilityFilter action)
    {
      var sourceId = action.SourceId;
      if (!string.IsNullOrEmpty(sourceId))
      {
        var identityDataSet = _actionProcessor.Process<IInnovatorDataSet>(new GetIdentityDataFromDb(sourceId));
        return _actionProcessor.Process<IEnumerable<string>>(new ReadIsAliasIdentityFromVisibilityFilter(identityDataSet));
      }

      // A null or empty source id skips both lookups and gives an empty list instead of null.
      return new List<string>();
    }
  }
}
