/*
 * Completes an activity automatically. It builds a request document that names the activity, lists
 * the given paths, and sets Complete to 1 with the comment "Auto". It then passes that document to
 * the EvaluateActivity action. Any fault the evaluation writes into responseDom is raised as an
 * exception, so a failed evaluation stops the caller instead of returning normally.
 */
using System.Security;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing;

namespace Aras.Server.Workflow.Process.Closing
{
    internal sealed class EvaluateActivityPathsHandler : IActionHandler<EvaluateActivityPaths>
    {
        private readonly IActionProcessor _actionProcessor;

        public EvaluateActivityPathsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(EvaluateActivityPaths action)
        {
            var responseDom = action.ResponseDom;

            //Prepeare path list.
            string pathsList = "<Paths>";
            foreach (var path in action.Paths)
            {
                // Path names go through SecurityElement.Escape so that characters such as < or &
                // in a name do not break the XML parsed below. For example, "A&B" becomes
                // "A&amp;B".
                pathsList += "<Path id='" + path.Id + "'>" + SecurityElement.Escape(path.Name) + "</Path>";
            }
            pathsList += "</Paths>";

            var context = BaseXml.CreateNewXMLDocument(
                            "<Item>"
                            + "<Activity>" + action.ActivityId + "</Activity>"
                            + "<Variables />"
                            + "<Tasks />"
                            + pathsList
                            + "<DelegateTo />"
                            + "<Comments><![CDATA[Auto]]></Comments>"
                            + "<Authentication />"
                            + "<Complete>1</Complete>"
                            + "</Item>");

            _actionProcessor.Process(new EvaluateActivity(context, responseDom));

            if (Soap.HasAnyFault(responseDom))
            {
                throw new InnovatorServerException(responseDom);
            }
        }
    }
}
