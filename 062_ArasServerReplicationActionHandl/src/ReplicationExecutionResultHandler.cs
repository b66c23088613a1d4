/*
 * Handles a vault's report that it finished a replication transaction. It copies the incoming AML
 * into an Item, logs it and requires a replication license; without one it writes a fault into the
 * output document and stops. Otherwise it prepares the response envelope and runs the update
 * through ReplicationSync.Run. The update waits until the transaction can be changed and loads it
 * and its file, records the location when the status is Completed, and stores the reported status
 * and error message.
 */
using System;

using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

using Microsoft.Extensions.Logging;

using Aras.Server.Replication.Licensing;

namespace Aras.Server.Replication.ActionHandlers
{
    internal sealed class ReplicationExecutionResultHandler : IActionHandler<ReplicationExecutionResult>
    {
        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;
        private readonly ILogger<ReplicationExecutionResultHandler> _logger;
        private readonly IActionProcessor _actionProcessor;

        public ReplicationExecutionResultHandler(
          IServerConnection iomConnection,
          IErrorLookup errorLookup,
          ILoggerFactory loggerFactory,
          IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _logger = loggerFactory.CreateLogger<ReplicationExecutionResultHandler>();
            _actionProcessor = actionProcessor;
            _innovator = new Innovator(iomConnection);
        }

        public void Invoke(ReplicationExecutionResult action)
        {
            var request = _innovator.newItem();
            request.loadAML(action.InDom.DocumentElement.OuterXml);
            _logger.LogInformation("Vault finished replication txn : {@request}", request.dom);
            try
            {
                _actionProcessor.Process(new ConsumeAndCacheReplicationLicense());
            }
            catch (InnovatorServerException)
            {
                _logger.LogWarning("Vault replication is supported only with a valid subscription");
                Soap.SetErrorMessage(action.OutDom, ReplicationException.FaultCodeValue, _errorLookup.Lookup("NoValidSubscription"));
                // Returning here leaves the transaction unchanged, and the fault is the whole
                // response.
                return;
            }

            Soap.MakeBordersImplementation(action.OutDom);
            ReplicationSync.Run(() => DoProcess(request));
        }

        private void DoProcess(Item request)
        {
            // This wait comes first so the pending transaction is read only once it is available
            // for change.
            _actionProcessor.Process(new WaitForTxnToBeAvailableForChange(request));
            var replicationTxn = _actionProcessor.Process(new GetPendingReplicationTransaction(request));
            var sourceVault = _actionProcessor.Process(new GetFile(replicationTxn.getProperty("file_id")));
            var replicationStatus = request.getProperty("replication_status");
            // Only an exact, case-sensitive "Completed" updates the file's Located data. Any other
            // status still reaches UpdateTxn below.
            if (string.Equals("Completed", replicationStatus, StringComparison.Ordinal))
            {
                _actionProcessor.Process(new UpdateFileLocated(replicationTxn, sourceVault));
            }

            _actionProcessor.Process(new UpdateTxn(
                request,
                replicationStatus,
                request.getProperty("error_msg", null),
                null));
        }
    }
}
