/*
 * Turns the current-version data set for an item type into a sequence of id strings.
 */
using System.Collections.Generic;
using System.Linq;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Items.Versions
{
  internal sealed class GetCurrentItemsVersionsIdsHandler : IActionHandler<GetCurrentItemsVersionsIds, IEnumerable<string>>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetCurrentItemsVersionsIdsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public IEnumerable<string> Invoke(GetCurrentItemsVersionsIds action)
    {
      // The id column of each row is projected through a deferred Select, so values are read when
      // the caller enumerates.
      return _actionProcessor.Process(new GetCurrentItemsVersionsIdsDataSet(action.ItemType, action.Ids))
        .Enumerate().Select(rs => rs.GetValue<string>("id"));
    }
  }
}
