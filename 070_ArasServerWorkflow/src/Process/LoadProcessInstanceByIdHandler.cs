/*
 * Builds the XML text of a process from its activities and the transitions between them, feeding
 * each one into the injected document builder and returning Build's result.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading;

namespace Aras.Server.Workflow.Process;

internal sealed class LoadProcessInstanceByIdHandler : IActionHandler<LoadProcessInstanceById, string>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly ILoadProcessDocumentBuilder _documentBuilder;

    public LoadProcessInstanceByIdHandler(
        IActionProcessor actionProcessor,
        ILoadProcessDocumentBuilder documentBuilder)
    {
        _actionProcessor = actionProcessor;
        _documentBuilder = documentBuilder;
    }

    /// <returns>Xml document containing the process</returns>
    public string Invoke(LoadProcessInstanceById action)
    {
        // GetActivities returns null when the process has no activity rows; in that case no
        // transitions are fetched and Build runs with nothing appended.
        var activities = _actionProcessor.Process(new GetActivities(action.ProcessId));
        if (activities != null)
        {
            // we need to construct the xml document with all the matching activities
            List<string> actIdList = [];

            foreach (var act in activities)
            {
                actIdList.Add(act.Id);
                _documentBuilder.AppendActivity(act);
            }

            // Transitions are requested only for the ids collected above, so the activity loop
            // must finish before this call.
            var transitions = _actionProcessor.Process(new GetTransitions(action.ProcessId, actIdList.ToArray()));
            foreach (var trans in transitions)
            {
                _documentBuilder.AppendTransition(trans);
            }
        }

        return _documentBuilder.Build();
    }
}
