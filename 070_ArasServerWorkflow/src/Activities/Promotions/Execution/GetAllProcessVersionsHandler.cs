/*
 * Maps the process-versions data set of a workflow process into PromotionProcessInfo values of
 * source type and source id.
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
	internal sealed class GetAllProcessVersionsHandler(IActionProcessor actionProcessor) :
		IActionHandler<GetAllProcessVersions, IEnumerable<PromotionProcessInfo>>
	{
		private readonly IActionProcessor _actionProcessor = actionProcessor;
		public IEnumerable<PromotionProcessInfo> Invoke(GetAllProcessVersions action)
		{
			var rs = _actionProcessor.Process(new GetAllProcessVersionsDataSet(action.WorkflowProcessId));

			// An empty result returns null; the promotions handler treats null as nothing to
			// promote.
			if (rs.Eof)
			{
				return null;
			}

			// A null source_id becomes an empty string, while source_type is passed on as read.
			return rs.Enumerate().Select(rs => new PromotionProcessInfo(
				rs.GetValue<string>("source_type"), rs.GetValue<string>("source_id") ?? string.Empty));
		}
	}
}
