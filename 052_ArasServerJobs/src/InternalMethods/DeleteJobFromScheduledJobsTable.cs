/*
 * Removes a scheduled job's row from the scheduled jobs table. Main reads the id from the request
 * item and dispatches a DeleteRowFromScheduledJobsTable action with it. Nothing is written to
 * outDom, so the response carries no result item.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.ScheduleTable;
using Aras.Veracode;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class DeleteJobFromScheduledJobsTable : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public DeleteJobFromScheduledJobsTable(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var requestItem = inDom.GetNotNullRequestItem(_errorLookup);

            string scheduledJobId = XmlElementParameterGetter.GetRequiredItemParameter(requestItem, "id");

            _actionProcessor.Process(new DeleteRowFromScheduledJobsTable(scheduledJobId));
        }
    }
}
