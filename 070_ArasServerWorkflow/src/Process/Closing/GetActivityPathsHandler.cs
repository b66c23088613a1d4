/*
 * Reads the paths leaving an activity from the dataset given by GetActivityPathsDataSet and maps
 * each row to an ActivityPathInfo holding its id and name.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing.DataAccess;

namespace Aras.Server.Workflow.Process.Closing
{
    internal sealed class GetActivityPathsHandler : IActionHandler<GetActivityPaths, IEnumerable<ActivityPathInfo>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetActivityPathsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<ActivityPathInfo> Invoke(GetActivityPaths action)
        {
            var rs = _actionProcessor.Process(new GetActivityPathsDataSet(action.ActivityId));

            // An empty dataset gives null rather than an empty sequence, so callers must check for
            // null before enumerating.
            if (rs.Eof)
            {
                return null;
            }

            // The Select is deferred, so rows are read only when the caller enumerates the result.
            return rs.Enumerate().Select(row =>
            {
                return new ActivityPathInfo(rs.GetValue<string>("id"), rs.GetValue<string>("name"));
            });
        }
    }
}
