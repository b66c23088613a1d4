/*
 * Promotes each target item to its target state, one at a time, with the identity named by the
 * target's role granted for that promotion.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

namespace Aras.Server.Workflow.Activities.Promotions.Execution
{
	internal sealed class PromoteWorkflowSourceItemsHandler(ISecurityPermissions secPermissions, IActionProcessor actionProcessor) : IActionHandler<PromoteWorkflowSourceItems>
	{
		private readonly ISecurityPermissions _secPermissions = secPermissions;
		private readonly IActionProcessor _actionProcessor = actionProcessor;

		public void Invoke(PromoteWorkflowSourceItems action)
		{
			foreach (var promotion in action.Promotions)
			{
				// The grant is disposed at the end of each iteration, even if the promotion
				// throws, so one role's grant does not carry over to the next item.
				using (_secPermissions.GrantIdentity(promotion.Role))
				{
					_actionProcessor.Process(new PromoteItemByIdList(action.ItemTypeName, promotion.InstanceId, promotion.State, null));
				}
			}
		}
	}
}
