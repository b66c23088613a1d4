/*
 * Finds the item a workflow process is attached to and returns that item's type name, type id and
 * item id.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.DataAccess;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Activation
{
  [ActionHandler]
  internal sealed class GetProcessSourceInfoHandler
    : IActionHandler<GetProcessSourceInfo, ProcessSourceInfo>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly ICacheItemType _cacheItemType;

    public GetProcessSourceInfoHandler(IActionProcessor actionProcessor, ICacheItemType cacheItemType)
    {
      _actionProcessor = actionProcessor;
      _cacheItemType = cacheItemType;
    }

    public ProcessSourceInfo Invoke(GetProcessSourceInfo action)
    {
      IInnovatorDataSet sourceInfoDs = _actionProcessor.Process(new GetProcessSourceInfoDataSet(action.ProcessId));
      // Only the current row is read, and its itemtypeid is resolved through the item type cache
      // to get both the type name and the type id.
      if (!sourceInfoDs.Eof)
      {
        ItemTypeInfo itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, sourceInfoDs.GetValue<string>("itemtypeid"));
        return new ProcessSourceInfo(itemTypeInfo.Name, itemTypeInfo.Id, sourceInfoDs.GetValue<string>("itemid"));
      }
      // No row means the process has no source item, and this is raised as a server fault rather
      // than returned as null.
      throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, "Source item for Workflow Process not found");
    }
  }
}
