/*
 * Moves a scheduled job item to a new lifecycle state by applying PromoteItem on cjs_Scheduled Job
 * with the action's id and target state. When the apply fails, it throws InnovatorServerException
 * with the server's error text.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Jobs.ScheduledJobPromotion
{
    internal sealed class PromoteScheduledJobItemHandler : IActionHandler<PromoteScheduledJobItem>
    {
        private readonly Innovator _innovator;

        public PromoteScheduledJobItemHandler(IServerConnection serverConnection)
        {
            _innovator = new Innovator(serverConnection);
        }

        public void Invoke(PromoteScheduledJobItem action)
        {
            Item scheduledJobItem = _innovator.newItem("cjs_Scheduled Job");
            scheduledJobItem.setAction("PromoteItem");
            scheduledJobItem.setID(action.ScheduledJobId);
            scheduledJobItem.setProperty("state", action.NewState);

            // apply returns a new item, so the result is reassigned before isError is checked.
            scheduledJobItem = scheduledJobItem.apply();

            if (scheduledJobItem.isError())
            {
                throw new InnovatorServerException(scheduledJobItem.getErrorString());
            }
        }
    }
}
