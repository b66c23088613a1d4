/*
 * Loads one Activity Assignment by id. The item type is looked up by name in the item type cache,
 * only the columns in ActivityAssignment.PropertiesToSelect are read from the database, and the
 * record is mapped through ActivityAssignmentHelper.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Workflow;

namespace Aras.Server.Workflow.Assignments;

internal sealed class GetActivityAssignmentByIdHandler : IActionHandler<GetActivityAssignmentById, ActivityAssignment>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly IGetItem _getItem;
  public GetActivityAssignmentByIdHandler(ICacheItemType cacheItemType,
    IGetItem getItem)
  {
    _cacheItemType = cacheItemType;
    _getItem = getItem;
  }

  public ActivityAssignment Invoke(GetActivityAssignmentById action)
  {
    ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Assignment");
    return ActivityAssignmentHelper.ParseFromDataSetRecord(_getItem.GetItemInfoFromDatabaseById(itemTypeInfo, ActivityAssignment.PropertiesToSelect, action.Id));
  }
}
