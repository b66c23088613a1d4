/*
 * Turns the raw activity rows of a process into ActivityInfo objects. Invoke dispatches a
 * GetActivitiesDataSet action through the action processor and returns null when no rows come
 * back. Otherwise it returns a lazy sequence that reads one row per item and fills in defaults for
 * missing columns.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Process.Loading
{
    internal sealed class GetActivitiesHandler : IActionHandler<GetActivities, IEnumerable<ActivityInfo>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetActivitiesHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<ActivityInfo> Invoke(GetActivities action)
        {
            var activitiesDataSet = _actionProcessor.Process(new GetActivitiesDataSet(action.ProcessId));

            // This check runs eagerly, so a process with no activities gives the caller null, not
            // an empty sequence.
            if (activitiesDataSet.Eof)
            {
                return null;
            }

            return GetActivitiesEnumerator(activitiesDataSet);
        }

        /// <summary>
        /// This is kept apart from Invoke because an iterator method would defer the Eof check
        /// until enumeration starts. The sequence moves the data set's own cursor forward, so
        /// enumerating it a second time yields nothing.
        /// </summary>
        private static IEnumerable<ActivityInfo> GetActivitiesEnumerator(IInnovatorDataSet rs)
        {
            while (!rs.Eof)
            {
                yield return CreateActivityInfo(rs);

                rs.MoveNext();
            }
        }

        private static ActivityInfo CreateActivityInfo(IInnovatorDataSet rs)
        {
            string id = rs.GetValue<string>("aid");
            string state = rs.GetValue<string>("state");
            string label = rs.GetValue<string>("label");
            string name = rs.GetValue<string>("name");
            // The two-argument indexer supplies a fallback value: x falls back to 20, y to 10 and
            // priority to 2. Icon and message fall back to empty strings.
            object x = rs["x", "20"];
            object y = rs["y", "10"];
            string icon = rs.GetValue<string>("icon") ?? string.Empty;
            string message = rs.GetValue<string>("msg") ?? string.Empty;
            string priority = rs["pri", "2"]?.ToString();
            string aDate = rs["a_date", string.Empty]?.ToString();
            string cDate = rs["c_date", string.Empty]?.ToString();

            return new ActivityInfo(id, state, name, label, x, y, icon, message, priority, aDate, cDate);
        }
    }
}
