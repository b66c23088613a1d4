/*
 * Decides the fate of one replication transaction, running each step as an action through the
 * action processor in a fixed order. It fetches the file, loads its Located list, checks staleness
 * in the source and target vaults, checks for pending transactions and runs the custom method.
 * Only then does it mark the transaction Pending and submit it. A return of 1 means the
 * transaction was discarded or submitted; 0 means this handler did neither.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;
using System;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class ProcessTxnHandler : IActionHandler<ProcessTxn, int>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly ILogger<ProcessTxnHandler> _logger;
    private readonly ISessionI18nProvider _sessionI18NProvider;

    public ProcessTxnHandler(
        IActionProcessor actionProcessor,
        ILoggerFactory loggerFactory,
        ISessionI18nProvider sessionI18NProvider
    )
    {
        _actionProcessor = actionProcessor;
        _logger = loggerFactory.CreateLogger<ProcessTxnHandler>();
        _sessionI18NProvider = sessionI18NProvider;
    }

    public int Invoke(ProcessTxn action)
    {
        Item txn = action.Txn;
        Item rfile = action.RFile;

        // The level check skips the log call entirely when Information logging is off.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Processing replication transaction with id: {Id}", txn.getID());
        }

        _sessionI18NProvider.GetSessionI18nContext();

        try
        {
            // The fetched file replaces whatever RFile the action carried. A lookup failing with
            // InnovatorServerException discards the transaction as file-not-found.
            rfile = _actionProcessor.Process(new GetFile(txn.getProperty("file_id")));
        }
        catch (InnovatorServerException)
        {
            _actionProcessor.Process(new UpdateTxn(txn, "Discarded", "The replicated file was not found", null));
            return 1;
        }

        string rfileId = rfile.getID();

        // The Located list is fetched once and shared by both staleness checks below.
        Item allLocated = _actionProcessor.Process(new GetAllLocated(rfileId));

        if (_actionProcessor.Process(new IsFileStaleInVault(rfileId, txn.getPropertyItem("from_vault").getID(), allLocated)))
        {
            _actionProcessor.Process(new UpdateTxn(txn, "Discarded", "The replicated file is stale in the source vault", null));
            return 1;
        }

        // Replication goes ahead only when the file is stale in the target vault, because an
        // up-to-date target has nothing to copy.
        if (!_actionProcessor.Process(new IsFileStaleInVault(rfileId, txn.getPropertyItem("to_vault").getID(), allLocated)))
        {
            _actionProcessor.Process(new UpdateTxn(txn, "Discarded", "The replicated file is up-to-date in the target vault", null));
            return 1;
        }

        if (_actionProcessor.Process(new HasPendingTxn(txn)))
        {
            return 0;
        }

        if (!_actionProcessor.Process(new CallCustomMethod(txn)))
        {
            return 0;
        }

        // The Pending status, timestamp and counter increment all happen before the request is
        // sent to the vault server.
        string date = _actionProcessor.Process(new GetDateTimeStringForAml(DateTime.UtcNow));

        _actionProcessor.Process(new UpdateTxn(txn, "Pending", null, date));

        action.TxnCounter.Increment();

        _actionProcessor.Process(new SubmitTxnToVaultServer(txn, rfile, action.QueueParameters));

        return 1;
    }
}
