/*
 * Executes one queued job. It logs the message, then opens an impersonating server connection for
 * the job's login and database through the action processor. It sends an ApplyAML request that
 * calls the method cjs_RunJob with the job id, and finally logs either success or the faulted
 * response.
 */
using System.Xml;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Aras.Server.Core;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Jobs.BackgroundService.ServerConnectionFactory;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Jobs.BackgroundService.MessageProcessor;

internal class ProcessJobExecutionQueueMessageHandler : IActionHandlerAsync<ProcessJobExecutionQueueMessage>
{
	private const string RunJobTemplate = @"<AML>
			<Item type=""Method"" action=""cjs_RunJob"">
				<job_id>{0}</job_id>
			</Item>
			</AML>";

	private readonly ILogger<ProcessJobExecutionQueueMessageHandler> _logger;
	private readonly IActionProcessor _actionProcessor;

	public ProcessJobExecutionQueueMessageHandler(ILogger<ProcessJobExecutionQueueMessageHandler> logger, IActionProcessor actionProcessor)
	{
		_logger = logger;
		_actionProcessor = actionProcessor;
	}

	public async Task InvokeAsync(ProcessJobExecutionQueueMessage action, CancellationToken cancellationToken)
	{
		LogIncomingMessage(action);

		// Cancellation is checked only here, before the connection is made; the token is not
		// passed to the ApplyAML call.
		cancellationToken.ThrowIfCancellationRequested();

		var queueMessage = action.Message;
		var jobId = queueMessage.PayloadItem.JobId;
		var loginName = queueMessage.PayloadItem.LoginName;

		var connection = await _actionProcessor.ProcessAsync(
			new CreateServerConnection(loginName, queueMessage.DatabaseName, queueMessage.InnovatorServerUrl),
			cancellationToken);

		// Formatting with invariant culture keeps the job_id text independent of the host's
		// locale.
		var applyAml = CreateXml(string.Format(System.Globalization.CultureInfo.InvariantCulture, RunJobTemplate, jobId));
		// This placeholder document is passed to CallAction as the response document and
		// afterwards checked for a SOAP fault.
		var returnMessage = CreateXml("<Empty />");
		connection.CallAction("ApplyAML", applyAml, returnMessage);

		// A fault is logged, not thrown, so InvokeAsync completes normally in both branches.
		if (Soap.HasAnyFault(returnMessage))
		{
			_logger.LogError("Job processing failed while sending ApplyAML request. JobId: {JobId}; Run job response XML: {ResponseXML}.", jobId, returnMessage.OuterXml.SanitizeString());
		}
		else
		{
			_logger.LogInformation("Job successfully processed. JobId: {JobId}.", jobId);
		}
	}

	private static XmlDocument CreateXml(string xmlValue)
	{
		var xml = CreateXmlDocument();
		xml.LoadXml(xmlValue);

		return xml;
	}

	private static XmlDocument CreateXmlDocument()
	{
		return new XmlDocument()
		{
			PreserveWhitespace = true,
		};
	}

	private void LogIncomingMessage(ProcessJobExecutionQueueMessage action)
	{
		_logger.LogInformation(
			"Job processing started. QueueMessageId: {QueueMessageId}; DatabaseName: {DatabaseName}; InnovatorServerUrl: {InnovatorServerUrl}; JobId: {JobId}; LoginName: {LoginName}.",
			action.Message.Id, action.Message.DatabaseName, action.Message.InnovatorServerUrl,
			action.Message.PayloadItem.JobId, action.Message.PayloadItem.LoginName);
	}
}
