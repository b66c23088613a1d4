/*
 * Cancels a workflow process named in a SOAP request. It reads a non-empty item id from the
 * request, resolves the process, and hands it to CloseOrCancelProcess with the state "Cancelled".
 * It then writes an "Ok" response under the decoded SOAPACTION header name.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow
{
	internal sealed class CancelWorkflowHandler : IActionHandler<CancelWorkflow>
	{
		private readonly IErrorLookup _errorLookup;
		private readonly IInnovatorContext _contextII;
		private readonly ISoapActionNameTransformer _soapActionNameTransformer;
		private readonly IActionProcessor _actionProcessor;

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelWorkflowHandler"/> class.
		/// </summary>
		/// <param name="errorLookup">The <see name="IErrorLookup"/> instance.</param>
		/// <param name="contextII">The <see name="IInnovatorContext"/> instance.</param>
		/// <param name="soapActionNameTransformer">The <see name="ISoapActionNameTransformer"/> instance.</param>
		/// <param name="actionProcessor">The <see name="IActionProcessor"/> instance.</param>
		public CancelWorkflowHandler(
			IErrorLookup errorLookup,
			IInnovatorContext contextII,
			ISoapActionNameTransformer soapActionNameTransformer,
			IActionProcessor actionProcessor)
		{
			_errorLookup = errorLookup;
			_contextII = contextII;
			_soapActionNameTransformer = soapActionNameTransformer;
			_actionProcessor = actionProcessor;
		}

		public void Invoke(CancelWorkflow action)
		{
			// Both helpers receive the error lookup; the id must be present and non-empty before
			// any process lookup takes place.
			var processId = XmlItem.GetNotEmptyId(Soap.GetNotNullRequestItem(action.InDom, _errorLookup), _errorLookup);
			var process = _actionProcessor.Process(new GetProcessByProcessId(processId));
			// The resolved process is passed on without a null check, so any outcome of the lookup
			// is left to CloseOrCancelProcess.
			_actionProcessor.Process(new CloseOrCancelProcess(process, "Cancelled"));

			// Written last, so an exception from either earlier step leaves no "Ok" response.
			Soap.MakeResponseMessage(action.OutDom, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
		}
	}
}
