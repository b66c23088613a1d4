/*
 * Handles the create-task notification by reading the task id and its rule's name from the request
 * item and asking the agent client to start the conversion. A failure in the agent call is logged
 * and swallowed, so the caller never sees it.
 */
using System;
using System.ServiceModel;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class SendOnCreateTaskNotificationHandler : IActionHandler<SendOnCreateTaskNotification>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly AgentService.IAgentClient _agentClient;
        private readonly ILogger<SendOnCreateTaskNotificationHandler> _logger;

        public SendOnCreateTaskNotificationHandler(
            IErrorLookup errorLookup,
            AgentService.IAgentClient agentClient,
            ILogger<SendOnCreateTaskNotificationHandler> logger)
        {
            _errorLookup = errorLookup;
            _agentClient = agentClient;
            _logger = logger;
        }

        public void Invoke(SendOnCreateTaskNotification action)
        {
            // Reading the id and rule name happens outside the try, so errors from a missing
            // request item or malformed request XML propagate instead of being logged.
            var requestItem = action.InDom.GetNotNullRequestItem(_errorLookup);
            var id = requestItem.GetNodeElement("id");
            var ruleName = requestItem.SelectSingleNode("rule_id/Item").GetItemProperty("name");

            try
            {
                _agentClient.StartConversion(id, ruleName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Starting of force conversion failed");
            }
        }
    }
}
