/*
 * Closes or cancels a workflow process, with every step sent through the action processor. The
 * process is first validated against the state "Active". Each of its activities is then promoted
 * to the requested state. If the process hangs under a parent activity, that activity's paths are
 * looked up and evaluated. Last, the process itself is promoted and an "Ok" response is written
 * into the same XML document that collects errors.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Process.Closing;
using Aras.Server.Workflow.Abstractions.Internal.Process.Validation;

using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Workflow.Process
{
    internal sealed class CloseOrCancelProcessHandler : IActionHandler<CloseOrCancelProcess>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;
        private readonly IInnovatorContext _contextII;
        private readonly Core.SoapActions.ISoapActionNameTransformer _soapActionNameTransformer;


        public CloseOrCancelProcessHandler(
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor,
            IInnovatorContext contextII,
            Core.SoapActions.ISoapActionNameTransformer soapActionNameTransformer)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
            _contextII = contextII;
            _soapActionNameTransformer = soapActionNameTransformer;
        }

        public void Invoke(CloseOrCancelProcess action)
        {
            WorkflowProcess process = action.Process;
            XmlDocument rsErrors = BaseXml.CreateNewXMLDocument();

            // Validation against "Active" comes first, before any activity or the process is
            // promoted.
            _actionProcessor.Process(new ValidateProcess(process, "Active"));

            IEnumerable<string> activitiesIds = _actionProcessor.Process<IEnumerable<string>>(
                new GetProcessActivitiesIds(process.Id));

            // Each activity is promoted to the same target state that the process will get at the
            // end.
            foreach (string activityId in activitiesIds)
            {
                _actionProcessor.Process(
                    new PromoteActivity(activityId, action.ToState));
            }

            // A non-empty SubOf is passed as the id for the path lookup and evaluation; a process
            // with empty SubOf skips this block.
            if (String.IsNullOrEmpty(process.SubOf) == false)
            {
                IEnumerable<ActivityPathInfo> validPaths = _actionProcessor.Process<IEnumerable<ActivityPathInfo>>(
                    new GetActivityPaths(process.SubOf));

                // Only a null result is treated as an error here. An empty path list still goes on
                // to evaluation.
                if (validPaths == null)
                {
                    string sMsg = _errorLookup.Lookup("cancelWorkflow_InternalError");
                    Soap.SetErrorMessage(
                        rsErrors,
                        FaultCodes.Aras_GeneralServerFault,
                        sMsg,
                        "Workflow: cancelWorkflow: Executing the Auto - no Paths found");
                    throw new InnovatorServerException(rsErrors);
                }

                // The same rsErrors document is handed to path evaluation, so it can add to what
                // the final response is built from.
                _actionProcessor.Process(
                    new EvaluateActivityPaths(process.SubOf, validPaths, rsErrors));
            }

            // The process is promoted only after all of its activities and the parent paths have
            // been handled.
            _actionProcessor.Process(new PromoteProcess(process, action.ToState));

            // The response element name is taken from the decoded SOAPACTION header and passed
            // through the name transformer.
            Soap.MakeResponseMessage(rsErrors, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
        }
    }
}
