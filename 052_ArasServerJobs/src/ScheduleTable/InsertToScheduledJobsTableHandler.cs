/*
 * Reads a job id and two integer fields from the request item of an incoming SOAP document. It
 * forwards them as an InsertRowToScheduledJobsTable action to the action processor.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.ScheduleTable
{
    /// <summary> Handler for inserting to scheduled jobs table action. </summary>
    internal sealed class InsertToScheduledJobsTableHandler : IActionHandler<InsertToScheduledJobsTable>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public InsertToScheduledJobsTableHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        /// <inheritdoc/>
        public void Invoke(InsertToScheduledJobsTable action)
        {
            XmlElement requestItem = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

            // Each GetRequiredItemParameter call throws ArgumentNullException when the property is
            // absent, so a missing id, day or time stops the handler before any parsing.
            string jobId = XmlElementParameterGetter.GetRequiredItemParameter(requestItem, "id");
            string executeOnDayIntString = XmlElementParameterGetter.GetRequiredItemParameter(requestItem, "executeOnDayInt");
            string executeOnTimeIntString = XmlElementParameterGetter.GetRequiredItemParameter(requestItem, "executeOnTimeInt");

            // Both strings must parse as int. If either fails, for example "9:30", nothing is
            // processed and no error is raised. With "3" and "930", the row gets ExecuteOnDay 3
            // and ExecuteOnTime 930.
            if (int.TryParse(executeOnDayIntString, out int executeOnDayInt)
                && int.TryParse(executeOnTimeIntString, out int executeOnTimeInt))
            {
                _actionProcessor.Process(new InsertRowToScheduledJobsTable(
                    JobId: jobId,
                    ExecuteOnDay: executeOnDayInt,
                    ExecuteOnTime: executeOnTimeInt));
            }
        }
    }
}
