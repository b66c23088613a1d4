/*
 * Runs an automatic workflow activity through to completion with no user input. It promotes the
 * activity to Active and builds an evaluation request that marks it complete with the comment
 * "Auto". It lists only the activity's default outgoing paths in that request, then passes it to
 * the activity evaluation action. A fault in the evaluation result is thrown as
 * InnovatorServerException.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;

namespace Aras.Server.Workflow.Activities.Activation
{
    internal sealed class ActivateAutoActivityHandler : IActionHandler<ActivateAutoActivity>
    {
        private readonly IActionProcessor _actionProcessor;

        public ActivateAutoActivityHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ActivateAutoActivity action)
        {
            var activity = action.Activity;

            // Promotion comes first, so the activity is already Active when it is evaluated below.
            _actionProcessor.Process(new PromoteActivity(activity, "Active"));

            // The template already sets Complete to 1 and leaves Variables, Tasks, DelegateTo and
            // Authentication empty, so only Activity and Paths are filled in afterwards.
            var evalNode = BaseXml.CreateNewXMLDocument("<Item><Activity /><Variables /><Tasks /><Paths /><DelegateTo /><Comments>Auto</Comments><Authentication /><Complete>1</Complete></Item>");
            XmlItem.SetItemProperty(evalNode.DocumentElement, "Activity", activity.Id);
            var pathsNode = evalNode.SelectSingleNode("Item/Paths");
            var paths = _actionProcessor.Process(new GetOutgoingPaths(activity.Id));

            foreach (var path in paths)
            {
                // Non-default paths are skipped, so if no outgoing path is marked default, Paths
                // stays empty.
                if (path.IsDefault)
                {
                    var pathNode = pathsNode.AppendNewNode("Path");
                    pathNode.SetAttribute("id", path.Id);
                    pathNode.InnerText = path.Name;
                }
            }

            var evalResult = BaseXml.CreateNewXMLDocument();
            _actionProcessor.Process(new EvaluateActivity(evalNode, evalResult));

            // Evaluation reports problems through the result document, so the fault check turns
            // them into an exception here.
            if (evalResult.HasAnyFault())
                throw new InnovatorServerException(evalResult);
        }
    }
}
