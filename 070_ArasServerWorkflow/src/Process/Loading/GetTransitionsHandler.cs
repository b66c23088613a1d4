/*
 * Turns the path rows for a process's activities into TransitionInfo objects. Invoke is an
 * iterator, so the GetTransitionsDataSet action is dispatched only when enumeration begins. Each
 * step reads the current row and then moves the cursor. Each row's segments text is split into
 * coordinate pairs.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading.DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Workflow.Process.Loading
{
    internal sealed class GetTransitionsHandler : IActionHandler<GetTransitions, IEnumerable<TransitionInfo>>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetTransitionsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public IEnumerable<TransitionInfo> Invoke(GetTransitions action)
        {
            var transitionsDataSet = _actionProcessor.Process(new GetTransitionsDataSet(action.ProcessId, action.ActivityIds));

            // There is no empty check here, unlike the activity handler: no rows gives an empty
            // sequence, not null.
            while (!transitionsDataSet.Eof)
            {
                yield return CreateTransitionInfo(transitionsDataSet);

                transitionsDataSet.MoveNext();
            }
        }

        private static TransitionInfo CreateTransitionInfo(IInnovatorDataSet rs)
        {
            string fromActivity = rs.GetValue<string>("from_activity") ?? string.Empty;
            string toActivity = rs.GetValue<string>("to_activity") ?? string.Empty;
            // Uses the localized label first, then the plain name, then an empty string.
            string actName = rs.GetValue<string>("label") ?? rs.GetValue<string>("name") ?? string.Empty;
            object x = rs["x", "0"];
            object y = rs["y", "0"];
            string segmentsString = rs.GetValue<string>("segments") ?? string.Empty;
            // Segments are stored as x,y pairs separated by '|'. Empty pieces, such as those from
            // a trailing separator or an empty column, are dropped, so '10,20|30,40|' gives two
            // segments. Select is lazy, so the parsing happens each time the sequence is
            // enumerated, not here.
            var segments = segmentsString.Split('|').Where(p => p.Length > 0).Select(ParseTransitionSegment);
            string exitId = rs.GetValue<string>("id");
            // A missing authentication value defaults to the text 'none'.
            string authentication = rs.GetValue<string>("authentication") ?? "none";

            return new TransitionInfo(fromActivity, toActivity, actName, x, y, exitId, authentication, segments);
        }

        private static TransitionSegment ParseTransitionSegment(string coordsString)
        {
            // The first two comma-separated parts become x and y, and both stay as strings.
            string[] coords = coordsString.Split(',');

            return new TransitionSegment(coords[0], coords[1]);
        }
    }
}
