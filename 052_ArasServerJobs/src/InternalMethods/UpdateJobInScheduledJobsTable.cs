/*
 * Rebuilds a scheduled job's row in the scheduled-jobs table after an update. The existing row for
 * the job's id is deleted first. The request item is then sent again as
 * cjs_CalculateNextExecutionTime, and a non-empty result is inserted as the new row. An error item
 * throws.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.ScheduleTable;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class UpdateJobInScheduledJobsTable : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;
        private readonly Innovator _innovator;

        public UpdateJobInScheduledJobsTable(IErrorLookup errorLookup, IActionProcessor actionProcessor, IServerConnection serverConnection)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
            _innovator = new Innovator(serverConnection);
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string scheduledJobId = XmlElementParameterGetter.GetRequiredItemParameter(itemNode, "id");

            // The old row is removed before the calculation, so a schedule whose new settings
            // yield no next time is left with no row at all.
            _actionProcessor.Process(new DeleteRowFromScheduledJobsTable(scheduledJobId));

            Item calculateItem = _innovator.newItem();
            // The request's own document and node are reused, so the calculation sees the updated
            // properties as sent.
            calculateItem.dom = inDom;
            calculateItem.node = itemNode;

            calculateItem.setAction("cjs_CalculateNextExecutionTime");

            Item calculationResult = calculateItem.apply();

            if (calculationResult.isError())
            {
                throw new InnovatorServerException(calculationResult.getErrorString());
            }

            if (!string.IsNullOrEmpty(calculationResult.getResult()))
            {
                _actionProcessor.Process(new InsertToScheduledJobsTable(calculationResult.dom));
            }
        }
    }
}
