/*
 * Expands a map of item type id to item ids into one flat list of ids to select. Versionable types
 * are narrowed to current-version ids, while other types pass their ids through unchanged.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Items
{
  internal sealed class GetItemsToSelectHandler : IActionHandler<GetItemsToSelect, List<string>>
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly IActionProcessor _actionProcessor;

    public GetItemsToSelectHandler(ICacheItemType cacheItemType, IActionProcessor actionProcessor)
    {
      _cacheItemType = cacheItemType;
      _actionProcessor = actionProcessor;
    }

    public List<string> Invoke(GetItemsToSelect action)
    {
      var idenList = new List<string>();
      foreach (var itemTypeIdItemId in action.ItemTypeIdItemId)
      {
        var itemTypeId = itemTypeIdItemId.Key;
        // Each entry costs a cache lookup by type id to decide whether versions apply.
        var itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);
        if (itemTypeInfo.IsVersionable)
        {
          // For a versionable type, only ids whose row is the current version survive the version
          // lookup.
          var versionsIdens = _actionProcessor.Process(new GetCurrentItemsVersionsIds(itemTypeInfo, itemTypeIdItemId.Value));
          idenList.AddRange(versionsIdens);
        }
        else
        {
          idenList.AddRange(itemTypeIdItemId.Value);
        }
      }
      // Ids are concatenated in entry order, and duplicates are kept.
      return idenList;
    }
  }
}
