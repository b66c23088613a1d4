/*
 * Decides whether a replication transaction may go ahead by running the custom method that its
 * rule holds as do_replicate. The method receives a File item carrying the transaction's file_id
 * and writes its answer into an output document, which is read back as AML. Only an exact result
 * of "1" lets the transaction through. Any other result, an error item or an exception marks the
 * transaction Discarded through an UpdateTxn action on the action processor and returns false.
 * Transactions whose rule has no such method return true and are left untouched.
 */
using System.Globalization;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class CallCustomMethodHandler : IActionHandler<CallCustomMethod, bool>
{
    private readonly Innovator _innovator;
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogger<CallCustomMethodHandler> _logger;

    public CallCustomMethodHandler(
        IServerConnection serverConnection,
        IMethodEvaluator methodEvaluator,
        IActionProcessor actionProcessor,
        ILoggerFactory loggerFactory)
    {
        _innovator = new Innovator(serverConnection);
        _methodEvaluator = methodEvaluator;
        _actionProcessor = actionProcessor;
        _logger = loggerFactory.CreateLogger<CallCustomMethodHandler>();
    }

    public bool Invoke(CallCustomMethod action)
    {
        Item txn = action.Txn;
        Item ruleChild = txn.getPropertyItem("replication_rule")
                            .getPropertyItem("do_replicate");
        // Check if a custom method is available to be executed
        if (ruleChild is not null)
        {
            Item file = _innovator.newItem("File");
            file.setID(txn.getProperty("file_id"));
            // The output document starts with a bare <empty/> root, so it already holds valid XML
            // before the method writes its answer into it.
            XmlDocument outDom = BaseXml.CreateNewXMLDocument();
            outDom.LoadXml("<empty/>");

            // When the method has no keyed_name, the name falls back to a form like "(ID=...)".
            // The name is sanitized before it is used in any log line or reason text.
            string methodName = ruleChild.getAttribute("keyed_name", null)
                ?? $"(ID={ruleChild.getID()})";
            methodName = VeracodeHelper.SanitizeString(methodName);
            _logger.LogInformation("Calling custom method {MethodName}", methodName);
            string errorDetails;
            // This value stays "0" unless the method returns a non-error result, so the error path
            // and the exception path both end in the discard branch below.
            string result = "0";
            try
            {
                _methodEvaluator.ExecuteMethodById(ruleChild.getID(),
                    file.dom, outDom);
                Item resultItem = _innovator.newItem();
                resultItem.loadAML(outDom.OuterXml);
                if (resultItem.isError())
                {
                    errorDetails = string.Format(CultureInfo.InvariantCulture,
                                "Error executing the custom method '{0}': {1}",
                                methodName, resultItem.getErrorString());
                    _logger.LogError("Error executing the custom method {MethodName}: {ErrorString}",
                        methodName, VeracodeHelper.SanitizeString(resultItem.getErrorString()));
                }
                else
                {
                    result = resultItem.getResult();
                    errorDetails = string.Format(CultureInfo.InvariantCulture,
                               "Finished custom method '{0}' with result: {1}",
                               methodName, result);
                    _logger.LogInformation("Finished custom method {MethodName} with result: {Result}",
                        methodName, VeracodeHelper.SanitizeString(result));
                }
            }
            catch (Exception ex)
            {
                errorDetails = string.Format(CultureInfo.InvariantCulture,
                                "Exception executing the custom method '{0}': {1}",
                                methodName, ex.Message);
                _logger.LogError(ex, "Exception executing the custom method {MethodName}",
                    methodName);
            }
            // The comparison is ordinal, so only "1" continues. Results such as "0", "true", " 1"
            // or an empty string all discard the transaction, and the errorDetails from whichever
            // path ran goes into the reason.
            if (!string.Equals(result, "1", StringComparison.Ordinal))
            { // Discard if result is not 1
                string detailingReason = string.Format(CultureInfo.InvariantCulture,
                                                      "Discarded based on the custom method '{0}' result: {1} (Original error: {2})",
                                                      methodName, result, errorDetails);
                _actionProcessor.Process(new UpdateTxn(txn, "Discarded", detailingReason));
                return false;
            }
        }

        return true;
    }
}
