/*
 * Processes every reminder returned by GetReminders. For each one it runs the send check and then
 * the overdue check. It then writes an "Ok" response under the decoded SOAPACTION header name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Reminders;

namespace Aras.Server.Workflow
{
	internal sealed class ExecuteRemindersHandler : IActionHandler<ExecuteReminders>
	{
		private readonly IInnovatorContext _contextII;
		private readonly ISoapActionNameTransformer _soapActionNameTransformer;
		private readonly IActionProcessor _actionProcessor;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecuteRemindersHandler"/> class.
		/// </summary>
		/// <param name="contextII">The <see name="IInnovatorContext"/> instance.</param>
		/// <param name="soapActionNameTransformer">The <see name="ISoapActionNameTransformer"/> instance.</param>
		/// <param name="actionProcessor">The <see name="IActionProcessor"/> instance.</param>
		public ExecuteRemindersHandler(IInnovatorContext contextII, ISoapActionNameTransformer soapActionNameTransformer, IActionProcessor actionProcessor)
		{
			_contextII = contextII;
			_soapActionNameTransformer = soapActionNameTransformer;
			_actionProcessor = actionProcessor;
		}

		public void Invoke(ExecuteReminders action)
		{
			// An exception from any check ends the loop, so later reminders are skipped and no
			// response is written.
			foreach (var reminder in _actionProcessor.Process(new GetReminders()))
			{
				_actionProcessor.Process(new CheckAndSendReminderIfRequired(reminder));
				_actionProcessor.Process(new CheckAndOverdueReminderIfRequired(reminder));
			}

			// Written only after every reminder has been processed, including when there were
			// none.
			Soap.MakeResponseMessage(action.OutDom, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
		}
	}
}
