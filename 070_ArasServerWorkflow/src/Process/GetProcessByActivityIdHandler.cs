/*
 * Finds the workflow process that owns a given activity. It loads a data set keyed by the activity
 * id and parses the current row into a WorkflowProcess. It then validates that process against the
 * state "Active" before returning it. A null or empty activity id returns null without any
 * database work, and an activity with no owning process raises a server exception.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Process.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.Process.Validation;
using Aras.Workflow;

using System;
using System.Xml;

namespace Aras.Server.Workflow.Process
{
    internal sealed class GetProcessByActivityIdHandler : IActionHandler<GetProcessByActivityId, WorkflowProcess>
    {
        private readonly IDatabase _db;
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public GetProcessByActivityIdHandler(
            IDatabase db,
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor)
        {
            _db = db;
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public WorkflowProcess Invoke(GetProcessByActivityId action)
        {
            WorkflowProcess result = null;

            // A null or empty id falls through and returns the initial null.
            if (String.IsNullOrEmpty(action.ActivityId) == false)
            {
                XmlDocument xmlErrors = BaseXml.CreateNewXMLDocument();

                IInnovatorDataSet rs = _actionProcessor.Process<IInnovatorDataSet>(
                    new GetProcessByActivityIdDataSet(action.ActivityId));

                // Eof right after the query means no row matched, so a fault built from the
                // "FailGetWorkflowProcess" message is thrown instead of parsing.
                if (rs.Eof)
                {
                    string sMsg = _errorLookup.Lookup("FailGetWorkflowProcess");
                    Soap.SetErrorMessage(
                        xmlErrors,
                        FaultCodes.Aras_GeneralServerFault,
                        sMsg,
                        "WorkflowProcess.CreateByActivityId: parent workflow process not found");
                    throw new InnovatorServerException(xmlErrors);
                }

                // Parsing reads the row the data set is currently on, which is the first row
                // returned.
                result = WorkflowProcessHelper.ParseProcessFromDataSet(rs);

                // The process is checked against "Active" only after parsing succeeds, so callers
                // get either a validated process or an exception.
                _actionProcessor.Process(new ValidateProcess(result, "Active"));
            }

            return result;
        }
    }
}
