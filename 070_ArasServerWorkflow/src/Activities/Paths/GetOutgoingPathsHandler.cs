/*
 * Reads the outgoing paths of an activity through the data-set action and parses each record into
 * a WorkflowProcessPath.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths.DataAccess;
using Aras.Server.Workflow.Common;
using Aras.Workflow;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Paths
{
	internal sealed class GetOutgoingPathsHandler(IActionProcessor actionProcessor) : IActionHandler<GetOutgoingPaths, WorkflowProcessPath[]>
	{
		private readonly IActionProcessor _actionProcessor = actionProcessor;
		public WorkflowProcessPath[] Invoke(GetOutgoingPaths action)
		{
			// The result stays null, not an empty array, when the data set is empty, so callers
			// must check for null.
			WorkflowProcessPath[] result = null;
			var rs = _actionProcessor.Process(new GetOutgoingPathsDataSet(action.ActivityId));

			if (!rs.Eof)
			{
				// ToArray reads every record right away, before the method returns.
				result = rs.Enumerate().Select(rs => WorkflowProcessPathHelper.ParseFromDataSetRecord(rs)).ToArray();
			}
			return result;
		}
	}
}
