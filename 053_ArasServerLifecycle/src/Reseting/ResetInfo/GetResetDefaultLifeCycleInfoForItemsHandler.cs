/*
 * Resolves the reset target for groups of items that share a current state and classification.
 * Each group is resolved once, through one of two reset-type actions. The resulting info is stored
 * twice: keyed by the group's id list for batch updates, and keyed by each single item id for
 * lookup per item.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo;
using Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo.ResetTypes;

namespace Aras.Server.Lifecycle.Reseting.ResetInfo;

[ActionHandler]
internal sealed class GetResetDefaultLifeCycleInfoForItemsHandler
  : IActionHandler<GetResetDefaultLifeCycleInfoForItems, ItemsResetDefaultLifeCycleInfo>
{
  private readonly IActionProcessor _actionProcessor;

  public GetResetDefaultLifeCycleInfoForItemsHandler(IActionProcessor actionProcessor)
  {
    _actionProcessor = actionProcessor;
  }

  public ItemsResetDefaultLifeCycleInfo Invoke(GetResetDefaultLifeCycleInfoForItems action)
  {
    var itemTypeInfo = action.ItemTypeInfo;
    var resetType = action.ResetType;
    var itemsToProcess = action.ItemsToProcess;
    // List keys compare by reference, so two groups with equal id contents still get separate
    // entries.
    var resultByListOfIds = new Dictionary<List<string>, ResetDefaultLifecycleInfo>();
    var resultByItemId = new Dictionary<string, ResetDefaultLifecycleInfo>();
    // Each key pair holds the current state id first and the classification second; the
    // classification is used only by the default-map reset.
    foreach (var (keyPair, idSet) in itemsToProcess)
    {
      var ids = idSet.ToList();
      var currentStateId = keyPair.Item1;
      ResetDefaultLifecycleInfo infoByKeyPair;
      if (resetType == ResetDefaultLifecycleInfo.LifecycleResetType.ToStartStateOfCurrentMap)
      {
        infoByKeyPair = _actionProcessor
          .Process(new GetResetLifecycleInfoToStartStateOfCurrentMap(currentStateId));
      }
      else
      {
        var classification = keyPair.Item2;
        infoByKeyPair = _actionProcessor
          .Process(new GetResetLifecycleInfoToStartStateOfDefaultMap(itemTypeInfo, classification, currentStateId));
      }

      resultByListOfIds.Add(ids, infoByKeyPair);
      // Dictionary.Add throws on a repeated key, so an id that appears in two groups makes this
      // call fail; each id must belong to exactly one key pair.
      ids.ForEach(id => resultByItemId.Add(id, infoByKeyPair));
    }

    return new ItemsResetDefaultLifeCycleInfo(
      resultByItemId,
      resultByListOfIds);
  }
}
