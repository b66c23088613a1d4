/*
 * Returns the ids of the activities belonging to a process, one per row of the dataset from
 * GetProcessActivitesDataSet. The projection is deferred, so rows are read only when the caller
 * enumerates the returned sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing.DataAccess;

namespace Aras.Server.Workflow.Process.Closing
{
    internal sealed class GetProcessActivitiesIdsHandler : IActionHandler<GetProcessActivitiesIds, IEnumerable<string>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetProcessActivitiesIdsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<string> Invoke(GetProcessActivitiesIds action)
        {
            return _actionProcessor.Process(new GetProcessActivitesDataSet(action.ProcessId)).Enumerate().Select(row =>
            {
                return row.GetValue<string>("id");
            });
        }
    }
}
