using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemPromotion;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;
using System.Linq;

namespace Aras.Server.Workflow.Activities.Promotions
{
	internal sealed class ExecuteActivityPromotionsHandler(IErrorLookup errorLookup, ICacheItemType cacheItemType,
		IActionProcessor actionProcessor) : IActionHandler<ExecuteActivityPromotions>
	{
		private readonly IErrorLookup _errorLookup = errorLookup;
		private readonly ICacheItemType _cacheItemType = cacheItemType;
		private readonly IActionProcessor _actionProcessor = actionProcessor;

		/// <summary>
		/// Executes the «Activity Promotions» associated with the current <see cref="WorkflowProcessActivity"/>.
		/// </summary>
		/// <param name="action">The action.</param>
		public void Invoke(ExecuteActivityPromotions action)
		{
			ExecuteActivityPromotions(action.WorkflowProcess, action.WorkflowEventArgs, action.IgnoreActivityState);
		}

		/// <summary>
		/// Executes the «Activity Promotions» associated with the current <see cref="WorkflowProcessActivity"/>.
		/// </summary>
		private void ExecuteActivityPromotions(WorkflowProcess workflowProcess, IWorkflowEventArgsImplementation workflowEventArgs, bool ignoreActivityState)
		{
			var activity = workflowEventArgs.Activity;

			var xmlResult = BaseXml.CreateNewXMLDocument();

			// check activity status
			if (!ignoreActivityState)
			{
				// OnActivate and OnAssign events skip the state check, since the activity may not be
				// "Active" yet when they fire; every other event requires State to equal "Active"
				// exactly, compared ordinally and so case-sensitively.
				if (workflowEventArgs.EventType != WorkflowEvent.OnActivate &&
					workflowEventArgs.EventType != WorkflowEvent.OnAssign &&
					!string.Equals(activity.State, "Active", System.StringComparison.Ordinal))
				{
					var strMsg = _errorLookup.Lookup("ExecuteActivityMethods_ActivityNotActive");
					Soap.SetErrorMessage(xmlResult, FaultCodes.Aras_GeneralServerFault, strMsg, "Workflow: ExecuteActivityMethods: " + strMsg);
					// The fault is written into xmlResult before throwing, so the exception
					// carries a SOAP fault document rather than a bare message.
					throw new InnovatorServerException(xmlResult);
				}
			}

			// A null result means the data set had no rows; this handler treats that the same as
			// an empty array and does nothing.
			var activityPromotionInfo = _actionProcessor.Process(new GetAllProcessVersions(workflowProcess.Id));
			if (activityPromotionInfo == null)
			{
				return;
			}

			var promotionProcessInfo = activityPromotionInfo.ToArray();

			if (promotionProcessInfo.Length == 0)
			{
				return;
			}

			// Only the first row's source type is used, so every version returned is assumed to
			// share one item type; rows of another type would be queried under this one.
			var promotionSourceType = promotionProcessInfo[0].SourceType;
			if (string.IsNullOrEmpty(promotionSourceType))
			{
				return;
			}

			var itemType = _cacheItemType.GetItemType(CriteriaType.Id, promotionSourceType);

			// Each process version contributes its source id, so several versions of one item can
			// all become promotion candidates.
			var vItemsIds = promotionProcessInfo.Select(p => p.SourceId).ToArray();

			var promotions = _actionProcessor.Process(new GetPromotionTargets(itemType, vItemsIds, activity.Id, promotionSourceType, workflowEventArgs.EventName));

			// Promotion runs only after all targets are read, so promoting one item cannot change
			// which rows the target query returns.
			_actionProcessor.Process(new PromoteWorkflowSourceItems(promotions, itemType.Name));
		}
	}
}
