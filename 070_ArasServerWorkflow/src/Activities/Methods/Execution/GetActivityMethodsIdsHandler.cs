/*
 * Turns the data set of methods linked to an activity and event into a sequence of their
 * related_id values.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Methods.Execution
{
	internal sealed class GetActivityMethodsIdsHandler(IActionProcessor actionProcessor) : IActionHandler<GetActivityMethodsIds, IEnumerable<string>>
	{
		private readonly IActionProcessor _actionProcessor = actionProcessor;
		public IEnumerable<string> Invoke(GetActivityMethodsIds action)
		{
			var rs = _actionProcessor.Process(new GetActivityMethodsIdsDataSet(action.ActivityId, action.EventName));

			// An empty result returns null rather than an empty sequence, and the caller tests for
			// null.
			if (rs.Eof)
			{
				return null;
			}

			// The Select is deferred, so the values are read only when the caller enumerates the
			// sequence.
			var result = rs.Enumerate()
				.Select(rs => rs.GetValue<string>("related_id"));

			return result;
		}
	}
}
