/*
 * Runs an email query string as AML and writes the result into the caller's output document. The
 * operating parameter substitution_error_continue controls failures: unless it is exactly "true",
 * errors propagate; otherwise they are logged as warnings and an Item with an error_message is
 * appended to the output.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core.Utils;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Extensions.Logging;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation.Query;

namespace Aras.Server.Workflow.Activities.Emails.Sending.Transformation.Query;

internal sealed class ApplyQueryStringHandler : IActionHandler<ApplyQueryString>
{
    private readonly IInnovatorServerConfig _serverConfig;
    private readonly IApplyAml _applyAml;
    private readonly ITransactionManager _transactionManager;
    private readonly ILogger<WorkflowInternal> _logger;

    public ApplyQueryStringHandler(
        IInnovatorServerConfig serverConfig,
        IApplyAml applyAml,
        ITransactionManager transactionManager,
        ILogger<WorkflowInternal> logger)
    {
        _serverConfig = serverConfig;
        _applyAml = applyAml;
        _transactionManager = transactionManager;
        _logger = logger;
    }

    public void Invoke(ApplyQueryString action)
    {
        var outDom = action.OutDom;
        var innerDom = BaseXml.CreateNewXMLDocument();
        // The parameter is read before the try so the catch can decide whether to rethrow or
        // record the error.
        var passErrors = Conversions.ToString(_serverConfig.GetOperatingParameter("substitution_error_continue", "false"));

        try
        {
            // Wrapping the query in one AML root lets it hold several top-level elements;
            // malformed XML throws here and goes to the catch.
            innerDom.LoadXml("<AML>" + action.QueryString + "</AML>");
            _applyAml.Apply(innerDom, outDom);
            if (Soap.HasNonZeroFault(outDom))
            {
                _transactionManager.RollbackTransactions();
                // This exception is thrown inside the try, so the catch below also handles it:
                // with the parameter set to "true" the transactions are still rolled back, but the
                // call returns with an error item instead of throwing.
                throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, "query_string for email message is incorrect: " + action.OriginalQueryString);
            }
        }
        catch (Exception ex)
        {
            if (!string.Equals(passErrors, "true", StringComparison.Ordinal))
            {
                // A bare throw rethrows with the original stack trace kept.
                throw;
            }
            var nastyDetails = IomeExceptionFormatter.Format(ex, "WorkFlowEmail", "Kernel");
            _logger.LogWarning(ex, "WorkFlowEmail: {NastyDetails}", nastyDetails);
            // The error Item is appended to the node returned by MakeBordersImplementation for
            // outDom, and its text carries both the substituted and the original query strings.
            var temp = Soap.MakeBordersImplementation(outDom);
            var errorNode = outDom.CreateElement("Item");
            temp.AppendChild(errorNode);
            XmlItem.SetItemProperty(errorNode, "error_message", $"********DEBUGGING INFO ONLY*******\r\nError processing {action.QueryString}\r\nFrom {action.OriginalQueryString}\r\n****************************************\r\n{nastyDetails}");
        }
    }
}
