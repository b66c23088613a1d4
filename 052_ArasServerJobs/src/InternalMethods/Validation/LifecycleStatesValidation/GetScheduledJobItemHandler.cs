/*
 * Loads a stored scheduled job item by id through the IOM and turns server errors into an
 * InnovatorServerException.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Jobs.InternalMethods.Validation.LifecycleStatesValidation;

[GenerateMediatorMetadata]
internal sealed class GetScheduledJobItemHandler : IActionHandler<GetScheduledJobItem, Item>
{
    private readonly Innovator _innovator;

    public GetScheduledJobItemHandler(IServerConnection connection)
    {
        _innovator = new Innovator(connection);
    }

    public Item Invoke(GetScheduledJobItem action)
    {
        var scheduledJobItem = _innovator.newItem("cjs_Scheduled Job", "get");
        scheduledJobItem.setID(action.Id);
        scheduledJobItem = scheduledJobItem.apply();
        
        // An empty result, such as no job with that id, is not thrown here; that error item is
        // returned for the caller to handle.
        if (scheduledJobItem.isError() && !scheduledJobItem.isEmpty())
        {
            throw new InnovatorServerException(scheduledJobItem.getErrorString());
        }

        return scheduledJobItem;
    }
}
