/*
 * Checks that a workflow process is in an expected state and is not locked, throwing on either
 * failure and returning nothing otherwise.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Validation;

namespace Aras.Server.Workflow.Process.Validation;

internal sealed class ValidateProcessHandler : IActionHandler<ValidateProcess>
{
    private readonly IErrorLookup _errorLookup;

    public ValidateProcessHandler(
        IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public void Invoke(ValidateProcess action)
    {
        var process = action.Process;
        var expectedState = action.ExpectedState;
        
        XmlDocument responseDom = BaseXml.CreateNewXMLDocument();
        // The state comparison is ordinal and runs before the lock check, so a locked process in
        // the wrong state reports the state error.
        if (!string.Equals(process.State, expectedState, StringComparison.Ordinal))
        {
            string msgErr = string.Empty;
            // Only "Active" and "Pending" have a looked-up message; any other expected state
            // leaves msgErr empty, while the detail text still names that state.
            if (string.Equals(expectedState, "Active", StringComparison.Ordinal))
            {
                msgErr = _errorLookup.Lookup("EvaluateActivity_WorkflowProcessNotActive");
            }
            else if (string.Equals(expectedState, "Pending", StringComparison.Ordinal))
            {
                msgErr = _errorLookup.Lookup("startWorkflow_ProcessNotPending");
            }

            Soap.SetErrorMessage(
                responseDom,
                FaultCodes.Aras_GeneralServerFault,
                msgErr,
                "Workflow: EvaluateActivity: parent workflow process is not in " + expectedState + " state");
            throw new InnovatorServerException(responseDom);
        }

        // Any non-empty LockedById counts as locked, whoever holds the lock.
        if (!string.IsNullOrEmpty(process.LockedById))
        {
            throw ItemIsLockedException.Create(
                _errorLookup,
                new FailedItemDetails("Workflow Process", CriteriaType.Id, process.Id));
        }
    }
}
