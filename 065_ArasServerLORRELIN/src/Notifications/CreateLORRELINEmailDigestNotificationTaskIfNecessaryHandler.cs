/*
 * Creates a conversion task for the fixed email digest rule, and can first skip that when a task
 * for the rule is still not started, in progress or failed. The rule item is loaded with one level
 * of related items and wrapped in a ConversionRule model. That model goes to
 * InnovatorConversionManager, whose callback sets the OnConvert handler's user data.
 */
using System;
using System.Linq;

using Aras.ConversionFramework.Management;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Aras.IOM;

namespace Aras.Server.Lorrelin.Notifications
{
    internal sealed class CreateLORRELINEmailDigestNotificationTaskIfNecessaryHandler(IServerConnection connection) : IActionHandler<CreateLORRELINEmailDigestNotificationTaskIfNecessary>
    {
        private readonly IServerConnection _connection = connection;

        private const string LORRELINEmailDigestNotificationRuleId = "43C6AC18D7D048728AA73EC68FC086E4";

        public void Invoke(CreateLORRELINEmailDigestNotificationTaskIfNecessary action)
        {
            var checkExistence = action.CheckExistence;
            var innovator = IomFactory.CreateInnovator(_connection);

            if (checkExistence)
            {
                Item existingTaskRequest = innovator.newItem("ConversionTask", "get");
                existingTaskRequest.setAttribute("select", "id");
                existingTaskRequest.setProperty("rule_id", LORRELINEmailDigestNotificationRuleId);
                // The value is an SQL-style list used with the in condition, so a task in any of
                // the three statuses matches.
                existingTaskRequest.setProperty("status", @"'NotStarted', 'InProgress', 'Failed'");
                existingTaskRequest.setPropertyCondition("status", "in");
                existingTaskRequest = existingTaskRequest.apply();

                // An error with code 0 means no matching task was found, so creation goes ahead;
                // any other error is thrown.
                if (existingTaskRequest.isError())
                {
                    if (existingTaskRequest.getErrorCode() != "0")
                    {
                        throw new InnovatorServerException(existingTaskRequest.dom);
                    }
                }
                else
                {
                    // At least one open or failed task already exists, so none is created.
                    return;
                }
            }

            Item ruleItemGet = innovator.newItem("ConversionRule", "get");
            ruleItemGet.setID(LORRELINEmailDigestNotificationRuleId);
            // Levels 1 returns the rule together with one level of related items.
            ruleItemGet.setAttribute("levels", "1");
            ruleItemGet = ruleItemGet.apply();

            if (ruleItemGet.isError())
            {
                throw new InnovatorServerException(ruleItemGet.dom);
            }

            // The ItemContext cast exposes the Item setter that binds the model to the fetched
            // rule.
            var rule = new ConversionFramework.Models.ConversionRule();
            ((ConversionFramework.Models.DAL.ItemContext)rule).Item = ruleItemGet;

            var conversionManager = new InnovatorConversionManager(innovator.getConnection());

            _ = conversionManager.CreateConversionTask(rule, task =>
            {
                // Single throws unless the task has exactly one OnConvert event handler, the one whose
                // user data names the method that the conversion runs.
                var handler = task.ConversionTaskEventHandlers.Single(eventHandler => eventHandler.EventType == ConversionFramework.Models.ConversionTaskEventType.OnConvert);
                // Marks that handler so the conversion runs VCN_CreateSendEmailDigest.
                handler.UserData = "VCN_CreateSendEmailDigest";
            });
        }
    }
}
