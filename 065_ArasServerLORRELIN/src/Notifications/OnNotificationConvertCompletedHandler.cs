/*
 * Reports the end of a notification conversion task by fetching the task with its rule, wrapping
 * it in a ConversionTask model and calling OnConvertCompleted. A null exception gives a success
 * result with an empty list of file results; otherwise the result carries the exception.
 */
using Aras.Mediator;
using Aras.IOM;
using System.Collections.Generic;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Models;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.Lorrelin.Notifications
{
    internal sealed class OnNotificationConvertCompletedHandler(IServerConnection _connection) : IActionHandler<OnNotificationConvertCompleted>
    {
        private readonly IServerConnection _connection = _connection;

        public void Invoke(OnNotificationConvertCompleted action)
        {
            var ctaskId = action.ctaskId;
            var ex = action.ex;
            var innovator = IomFactory.CreateInnovator(_connection);

            var ruleItem = innovator.newItem("ConversionRule", "get");
            var taskItem = innovator.newItem("ConversionTask", "get");
            taskItem.setAttribute("levels", "1");
            taskItem.setProperty("id", ctaskId);
            // Setting rule_id to an empty get item makes the query return the related rule item
            // inside the task.
            taskItem.setPropertyItem("rule_id", ruleItem);
            taskItem = taskItem.apply();
            var task = new ConversionFramework.Models.ConversionTask();
            ((ConversionFramework.Models.DAL.ItemContext)task).Item = taskItem;
            ConversionFramework.Models.ConversionResult conversionResult;

            if (ex == null)
            {
                conversionResult = new ConversionFramework.Models.ConversionResult(new List<FileConversionResult>());
            }
            else
            {
                conversionResult = new ConversionFramework.Models.ConversionResult(ex);
            }

            task.OnConvertCompleted(conversionResult);
        }
    }
}
