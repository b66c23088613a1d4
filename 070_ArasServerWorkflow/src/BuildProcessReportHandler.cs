/*
 * Answers a BuildProcessReport action by gathering a workflow process, its creator's alias, its
 * activities and each activity's assignments, and feeding them to the injected report builder.
 * Data is fetched through the action processor, and the builder is called in report order:
 * opening, process, assignments header, one entry per assignment, then the ending. The built
 * string is loaded into the output document. If a lookup returns null, a SOAP fault is written to
 * the output instead and the method returns early.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;

namespace Aras.Server.Workflow
{
	internal sealed class BuildProcessReportHandler : IActionHandler<BuildProcessReport>
	{
		private readonly IErrorLookup _errorLookup;
		private readonly IActionProcessor _actionProcessor;
		private readonly IWorkflowProcessReportBuilder _reportBuilder;

		/// <summary>
		/// Initializes a new instance of the <see cref="BuildProcessReportHandler"/> class.
		/// </summary>
		/// <param name="errorLookup">The <see name="IErrorLookup"/> instance.</param>
		/// <param name="actionProcessor">The <see name="IActionProcessor"/> instance.</param>
		/// <param name="reportBuilder">The <see name="IWorkflowProcessReportBuilder"/> instance.</param>
		public BuildProcessReportHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor, IWorkflowProcessReportBuilder reportBuilder)
		{
			_errorLookup = errorLookup;
			_actionProcessor = actionProcessor;
			_reportBuilder = reportBuilder;
		}

		public void Invoke(BuildProcessReport action)
		{
			Apply(action.InDom, action.OutDom);
		}
		private void Apply(XmlDocument inDom, XmlDocument outDom)
		{
			// Only outDom is checked up front; inDom goes to Soap.GetNotNullRequestItem together
			// with the error lookup.
			if (outDom == null)
			{
				throw new ArgumentNullException(nameof(outDom));
			}

			// Get the ID of the process instance
			var idProcessInstanceNode = Soap.GetNotNullRequestItem(inDom, _errorLookup).SelectSingleNode("@id");
			// The process id is the request item's id attribute; without it nothing further is
			// fetched.
			if (idProcessInstanceNode == null)
			{
				this.SetError(outDom, "Workflow: BuildProcessReport: SelectSingleNode of @id returned Nothing.");
				return;
			}

			// Get the process instance item
			var wfProcess = _actionProcessor.Process(new GetWorkflowProcess(idProcessInstanceNode.InnerText));
			if (wfProcess == null)
			{
				this.SetError(outDom, "Workflow: BuildProcessReport: Process not found");
				return;
			}

			// Get the creator's alias
			var creatorAlias = _actionProcessor.Process(new GetProcessCreatorAlias(wfProcess.CreatedById));
			if (creatorAlias == null)
			{
				this.SetError(outDom, "Workflow: BuildProcessReport: No Alias for the Creator");
				return;
			}

			// The opening, process section and header are appended before the activities are
			// fetched, so they are placed ahead of every assignment entry.
			_reportBuilder.AppendReportOpening();
			_reportBuilder.AppendProcess(wfProcess, creatorAlias);
			_reportBuilder.AppendActivityAssignmentsHeader();

			// Get the activities and assignments
			var activities = _actionProcessor.Process(new GetActivities(idProcessInstanceNode.InnerText));
			if (activities == null)
			{
				this.SetError(outDom, "Workflow: BuildProcessReport: No Activities found");
				return;
			}

			// Each activity triggers its own GetActivityAssignments call. For example, two
			// activities with three and zero assignments add three entries, all under the first
			// activity.
			foreach (WorkflowActivity activity in activities)
			{
				var assignments = _actionProcessor.Process(new GetActivityAssignments(activity.Id));
				foreach (WorkflowActivityAssignment assignment in assignments)
				{
					_reportBuilder.AppendActivityAssignment(activity, assignment);
				}
			}

			// End the report
			_reportBuilder.AppendReportEnding();

			// Return a WorkflowReport in the outXML
			outDom.LoadXml(_reportBuilder.Build());
		}

		/// <summary>
		/// Pairs the looked-up BuildProcessReport_InternalError text with the specific detail
		/// message under the general server fault code.
		/// </summary>
		private void SetError(XmlDocument outDom, string errorMessage)
		{
			var internalSvrError = _errorLookup.Lookup("BuildProcessReport_InternalError");
			Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, internalSvrError, errorMessage);
		}
	}
}
