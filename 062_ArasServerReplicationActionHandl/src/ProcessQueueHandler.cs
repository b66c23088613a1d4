/*
 * Processes one batch of the replication queue. It fetches the transactions due for processing,
 * counts those already Pending, and works through them one at a time. Each one runs in its own
 * transaction on a freshly cloned database connection, which is closed after commit or rollback. A
 * transaction that fails while still Pending is marked Failed in a second, separate transaction.
 * Finally it fetches the queue again and builds the response into the caller's result element.
 */
using System;
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.DBClasses.Interfaces;
using Microsoft.Extensions.Logging;
using IIOM = Aras.IOM;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed class ProcessQueueHandler : IActionHandler<ProcessQueue>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly IDatabase _database;
    private readonly ILogger<ProcessQueueHandler> _logger;
    private readonly ITransactionManager _transactionManager;
    private readonly IIOM.Innovator _innovator;

    public ProcessQueueHandler(IActionProcessor actionProcessor,
      IDatabase database,
      ILoggerFactory loggerFactory,
      ITransactionManager transactionManager,
      IIOM.IServerConnection serverConnection)
    {
      _actionProcessor = actionProcessor;
      _database = database;
      _logger = loggerFactory.CreateLogger<ProcessQueueHandler>();
      _transactionManager = transactionManager;
      _innovator = new IIOM.Innovator(serverConnection);
    }

    public void Invoke(ProcessQueue action)
    {
      bool fManual = action.IsManual;
      XmlElement outResultElement = action.OutResultElement;
      var txnCounter = action.TxnCounter;
      var queueParameters = action.QueueParameters;

      // A null result means nothing to process; an empty response with zero failures is built.
      IIOM.Item queueItem = _actionProcessor.Process<IIOM.Item>(new GetTransactionsForProcessing(fManual));
      if (queueItem == null)
      {
        _actionProcessor.Process(new BuildResponse(queueItem, 0, outResultElement, txnCounter.GetCount()));
        return;
      }

      int queueItemsCount = queueItem.getItemCount();
      int currentPending = 0;
      var getPendingTxnCmd = _innovator.newItem("ReplicationTxn", "get");
      getPendingTxnCmd.setAttribute("select", "id");
      getPendingTxnCmd.setProperty("replication_status", "Pending");
      var pendingResult = getPendingTxnCmd.apply();
      // An error with code "0" is not thrown and leaves currentPending at 0; any other error code
      // aborts the cycle.
      if (pendingResult.isError())
      {
        if (!string.Equals(pendingResult.getErrorCode(), "0", StringComparison.Ordinal))
        {
          throw new ReplicationException(String.Format(
            CultureInfo.InvariantCulture,
            "QueueProcessingCycle: Failed to execute the following AML: '{0}'",
            getPendingTxnCmd));
        }
      }
      else
      {
        currentPending = pendingResult.getItemCount();
      }
      int cSucceeded = 0;
      IIOM.Item txnItem = null;

      // Number of pending tasks that could be processed in this cycle
      int toProcess = Math.Min(queueParameters.MaxPending - currentPending, Math.Min(queueItemsCount, queueParameters.MaxBatch));

      _logger.LogInformation("Processing {TransactionCount} transactions", toProcess);

      int processed = 0;
      for (int i = 0; i < queueItemsCount; i++)
      // note: total amount of processed txns cannot exceed toProcess items
      {
        IIOM.Item fileItem = null;

        try
        {
          txnItem = queueItem.getItemByIndex(i);

          // A fresh clone is made for each queued item; ProcessHandler restores the original
          // connection after the whole loop.
          _database.InnDatabase = _database.GetDatabaseOrThrowException(DatabaseGetType.Clone);
          _transactionManager.BeginTransaction();

          // The count returned for each item is added to processed. The check after each attempt
          // ends the loop once processed reaches toProcess, so with toProcess 3 the loop stops
          // after the attempt that brings processed to 3.
          processed += _actionProcessor.Process<int>(new ProcessTxn(
            txnItem, fileItem, txnCounter, queueParameters));

          _transactionManager.CommitTransaction();

          // transactionManager.InnovatorDatabase is a new connection.
          // We close it because we return the original conneciton in finally block.
          _transactionManager.InnovatorDatabase.CloseConnection();
        }
        catch (Exception ex)
        {
          // Read before the rollback; only a transaction whose status is still Pending is marked
          // Failed below.
          string txnStatus = txnItem.getProperty("replication_status");

          _transactionManager.RollbackTransaction();

          // transactionManager.InnovatorDatabase is a new connection.
          // We close it because we return the original conneciton in finally block.
          _transactionManager.InnovatorDatabase.CloseConnection();

          string detailedError = "Error ";
          if (fileItem != null)
          {
            detailedError += "processing replication transaction for file with ID=" + fileItem.getID();
          }
          detailedError += ": " + ex.Message;

          if (string.Equals(txnStatus, "Pending", StringComparison.Ordinal))
          {
            try
            {
              // The failure mark needs a new clone and transaction because the first one was
              // rolled back. If marking fails, it is rolled back too and the original error is
              // still logged below.
              _database.InnDatabase = _database.GetDatabaseOrThrowException(DatabaseGetType.Clone);
              _transactionManager.BeginTransaction();
              _actionProcessor.Process(new UpdateTxn(txnItem, "Failed", detailedError, null));
              // cSucceeded counts the jobs marked Failed here (once the mark is made, before its
              // commit); BuildResponse takes it as the failed count.
              cSucceeded++;
              _transactionManager.CommitTransaction();
            }
            catch (Exception)
            {
              _transactionManager.RollbackTransaction();
            }
            finally
            {
              _transactionManager.InnovatorDatabase.CloseConnection();
            }
          }

          _logger.LogError(ex, detailedError);
        }

        // if maximum number of transactions were processed
        if (processed > toProcess - 1)
          break;
      }

      // The queue is read again after the loop so the response reflects what is left to process.
      queueItem = _actionProcessor.Process<IIOM.Item>(new GetTransactionsForProcessing(fManual));
      _actionProcessor.Process(new BuildResponse(queueItem, cSucceeded, outResultElement, txnCounter.GetCount()));
    }
  }
}
