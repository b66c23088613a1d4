/*
 * Runs the clean-up that follows queue processing: it discards hanging transactions and then logs
 * completed ones, each dispatched through the action processor. When the current database
 * connection uses snapshot isolation, both steps run on a cloned connection; the finally block
 * closes that clone and puts action.OriginalConnection back. A ReplicationException is logged and
 * written as a SOAP fault into action.OutDom, with the earlier queue result XML quoted in the
 * message. Other exceptions propagate after the same restore.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed class ProcessCompletedAndHangedTxnsHanlder : IActionHandler<ProcessCompletedAndHangedTxns>
  {
    private readonly IDatabase _database;
    private readonly ILogger<ProcessCompletedAndHangedTxnsHanlder> _logger;
    private readonly IActionProcessor _actionProcessor;

    public ProcessCompletedAndHangedTxnsHanlder(IDatabase database, ILoggerFactory loggerFactory, IActionProcessor actionProcessor)
    {
      _database = database;
      _logger = loggerFactory.CreateLogger<ProcessCompletedAndHangedTxnsHanlder>();
      _actionProcessor = actionProcessor;
    }

    public void Invoke(ProcessCompletedAndHangedTxns action)
    {
      bool fShareConnToPreventConcurrency = _database.InnDatabase.IsolationLevel == System.Data.IsolationLevel.Snapshot;
      try
      {
        if (fShareConnToPreventConcurrency)
        {
          _database.InnDatabase = _database.GetDatabaseOrThrowException(DatabaseGetType.Clone);
        }

        _actionProcessor.Process(new DiscardHangingTxns());
        _actionProcessor.Process(new LogCompletedTxns());
      }
      catch (ReplicationException ex)
      {
        _logger.LogError(ex, ex.Message);
        string errorMessage =
          $"Replication queue processing finished with the following result:\\n{action.OutResultElement.OuterXml}\\nbut subsequent processing of remaining replication transactions failed with the error: {ex.Message}";
        Soap.SetErrorMessage(action.OutDom, ReplicationException.FaultCodeValue, errorMessage);
      }
      finally
      {
        if (fShareConnToPreventConcurrency)
        {
          _database.InnDatabase.CloseConnection();
          // The restore uses the connection passed in by the caller, not whatever InnDatabase held
          // on entry.
          _database.InnDatabase = action.OriginalConnection;
        }
      }
    }
  }
}
