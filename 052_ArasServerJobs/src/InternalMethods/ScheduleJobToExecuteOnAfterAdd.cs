/*
 * After a scheduled job is added, its incoming request item is sent again as
 * cjs_CalculateNextExecutionTime. When that returns a next time, the result is inserted into the
 * scheduled-jobs table. An empty result adds no row, and an error item throws.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.ScheduleTable;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class ScheduleJobToExecuteOnAfterAdd : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly Innovator _innovator;
        private readonly IActionProcessor _actionProcessor;

        public ScheduleJobToExecuteOnAfterAdd(IErrorLookup errorLookup, IServerConnection serverConnection, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _innovator = new Innovator(serverConnection);
            _actionProcessor = actionProcessor;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            Item calculateItem = _innovator.newItem();
            // The item reuses the request's own document and node, so the calculation sees the new
            // job's properties exactly as sent. The setAction below changes that node in inDom.
            calculateItem.dom = inDom;
            calculateItem.node = itemNode;

            calculateItem.setAction("cjs_CalculateNextExecutionTime");

            Item calculationResult = calculateItem.apply();

            if (calculationResult.isError())
            {
                throw new InnovatorServerException(calculationResult.getErrorString());
            }

            // An empty result means there is no upcoming firing, so nothing is inserted.
            if (!string.IsNullOrEmpty(calculationResult.getResult()))
            {
                _actionProcessor.Process(new InsertToScheduledJobsTable(calculationResult.dom));
            }
        }
    }
}
