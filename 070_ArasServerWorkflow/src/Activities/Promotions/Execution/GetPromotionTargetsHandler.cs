/*
 * Runs the promotion-targets query through the action processor and maps each row to a
 * PromotionTarget of instance id, role and target state.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Promotions.Execution
{
	internal sealed class GetPromotionTargetsHandler(IActionProcessor actionProcessor) :
		IActionHandler<GetPromotionTargets, IEnumerable<PromotionTarget>>
	{
		private readonly IActionProcessor _actionProcessor = actionProcessor;
		public IEnumerable<PromotionTarget> Invoke(GetPromotionTargets action)
		{
			// With no Eof check, an empty result gives an empty sequence rather than null; the
			// mapping is deferred until the sequence is enumerated.
			return _actionProcessor.Process(new GetPromotionTargetsDataSet(action.ItemType, action.Ids, action.ActivityId, action.TypeId, action. EventName))
				.Enumerate().Select(promotionDataSet =>
				{
					// Columns are read by the aliases the query sets: id, role and target_state.
					var instanceId = promotionDataSet.GetValue<string>("id");
					var role = promotionDataSet.GetValue<string>("role");
					var targetState = promotionDataSet.GetValue<string>("target_state");
					return new PromotionTarget(instanceId, role, targetState);
				});
		}
	}
}
