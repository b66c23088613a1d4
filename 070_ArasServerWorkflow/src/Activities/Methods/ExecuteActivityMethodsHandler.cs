/*
 * Runs the methods linked to a workflow activity for the event named in the event arguments. The
 * method ids come from another action through the action processor. The activity item is then
 * fetched into one XML document and copied into a second. Each method receives both documents, and
 * the first document is checked for faults. A fault after the fetch or after any method throws and
 * stops the run.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution;

namespace Aras.Server.Workflow.Activities.Methods
{
	internal sealed class ExecuteActivityMethodsHandler(IGetItem getItem, IErrorLookup errorLookup, IMethodEvaluator methodEvaluator, IActionProcessor actionProcessor) : IActionHandler<ExecuteActivityMethods>
	{
		private readonly IGetItem _getItem = getItem;
		private readonly IErrorLookup _errorLookup = errorLookup;
		private readonly IMethodEvaluator _methodEvaluator = methodEvaluator;
		private readonly IActionProcessor _actionProcessor = actionProcessor;
		public void Invoke(ExecuteActivityMethods action) {
			ExecuteActivityMethods(action.WorkflowEventArgs.Activity, action.WorkflowEventArgs);
		}

		/// <summary>
		/// Executes the «Activity Method» associated with the current <see cref="WorkflowProcessActivity"/>.
		/// </summary>
		private void ExecuteActivityMethods(WorkflowProcessActivity activity, IWorkflowEventArgsImplementation workflowEventArgs)
		{
			var methodIds = _actionProcessor.Process(new GetActivityMethodsIds(activity.Id, workflowEventArgs.EventName));

			// The ids handler returns null rather than an empty sequence when no method is linked,
			// so in that case nothing is fetched.
			if (methodIds == null)
			{
				return;
			}

			var workflowInfoDoc = BaseXml.CreateNewXMLDocument();

			_getItem.GetSingleItem("Activity", activity.Id, null, workflowInfoDoc);

			//checking for faults if any fault throw exception
			if (Soap.HasAnyFault(workflowInfoDoc))
			{
				throw new InnovatorServerException(workflowInfoDoc);
			}

			var itemToEval = BaseXml.CreateNewXMLDocument();

			BaseXml.CopyXmlDocument(itemToEval, workflowInfoDoc);

			var itemNode = Soap.GetNotNullResponseItem(itemToEval, _errorLookup);
			var eventType = workflowEventArgs.EventType;

			// The event's required properties go onto the copy's item only, once and before the
			// loop, so every method receives them.
			workflowEventArgs.AddRequiredPropertiesToItem(itemNode);

			foreach (var methodId in methodIds)
			{
				_methodEvaluator.ExecuteMethodById(methodId, itemToEval, workflowInfoDoc, eventType.ToEventSpecificData(), workflowEventArgs);

				// Methods run in the order of the ids; the first fault throws, and the remaining
				// methods do not run.
				if (Soap.HasAnyFault(workflowInfoDoc))
				{
					throw new InnovatorServerException(workflowInfoDoc);
				}
			}
		}
	}
}
