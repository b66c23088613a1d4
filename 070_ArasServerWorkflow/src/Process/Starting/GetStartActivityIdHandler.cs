/*
 * Finds the id of a process's Start activity and requires exactly one such row.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Starting;
using Aras.Server.Workflow.Abstractions.Internal.Process.Starting.DataAccess;

namespace Aras.Server.Workflow.Process.Starting;

internal sealed class GetStartActivityIdHandler : IActionHandler<GetStartActivityId, string>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IErrorLookup _errorLookup;

    public GetStartActivityIdHandler(
        IActionProcessor actionProcessor,
        IErrorLookup errorLookup)
    {
        _actionProcessor = actionProcessor;
        _errorLookup = errorLookup;
    }

    public string Invoke(GetStartActivityId action)
    {
        var ds = _actionProcessor.Process(new GetStartActivityDataSet(action.ProcessId));

        // No rows means there is no Start-type activity; the fault gets a looked-up message and is
        // thrown together with its response document.
        if (ds.Eof)
        {
            var responseDom = BaseXml.CreateNewXMLDocument();
            string msgErr = _errorLookup.Lookup("startWorkflow_NoStart");
            Soap.SetErrorMessage(
                responseDom,
                FaultCodes.Aras_GeneralServerFault,
                msgErr,
                "Workflow: startWorkflow: There is no Start-type activity in the workflow.");
            throw new InnovatorServerException(responseDom);
        }

        // Eof is tested first, so at least one row exists here; two or more Start activity rows
        // throw with a fixed message.
        if (ds.RowsNumber > 1)
        {
            throw new InnovatorServerException(
                FaultCodes.Aras_GeneralServerFault,
                "Workflow: startWorkflow: Only one start activity allowed!");
        }

        // With exactly one row, its id column is returned.
        return ds.GetValue<string>("id");
    }
}
