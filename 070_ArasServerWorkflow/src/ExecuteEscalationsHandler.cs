/*
 * Runs every escalation returned by GetEscalations. For each one it first escalates the activity,
 * then disables the escalated activity assignment. It then writes an "Ok" response under the
 * decoded SOAPACTION header name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;

namespace Aras.Server.Workflow
{
	internal sealed class ExecuteEscalationsHandler : IActionHandler<ExecuteEscalations>
	{
		private readonly IInnovatorContext _contextII;
		private readonly ISoapActionNameTransformer _soapActionNameTransformer;
		private readonly IActionProcessor _actionProcessor;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecuteEscalationsHandler"/> class.
		/// </summary>
		/// <param name="contextII">The <see name="IInnovatorContext"/> instance.</param>
		/// <param name="soapActionNameTransformer">The <see name="ISoapActionNameTransformer"/> instance.</param>
		/// <param name="actionProcessor">The <see name="IActionProcessor"/> instance.</param>
		public ExecuteEscalationsHandler(
			IInnovatorContext contextII,
			ISoapActionNameTransformer soapActionNameTransformer,
			IActionProcessor actionProcessor)
		{
			_contextII = contextII;
			_soapActionNameTransformer = soapActionNameTransformer;
			_actionProcessor = actionProcessor;
		}

		public void Invoke(ExecuteEscalations action)
		{
			var escalations = _actionProcessor.Process(new GetEscalations());
			// Each escalation is fully handled before the next one starts. An exception stops the
			// loop, so later escalations are skipped and no response is written.
			foreach (var escalation in escalations)
			{
				_actionProcessor.Process(new GetAndEscalateActivity(escalation));
				_actionProcessor.Process(new DisableEscalatedActivityAssignment(escalation));
			}

			// Written only after the loop completes, even when there were no escalations.
			Soap.MakeResponseMessage(action.OutDom, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
		}
	}
}
