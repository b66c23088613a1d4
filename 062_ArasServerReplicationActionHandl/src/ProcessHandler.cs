/*
 * Entry point for a replication run. It consumes a replication license, then, under a lock,
 * processes the queue and follows up with the handling of completed and hanging transactions. A
 * license failure is rethrown as a subscription error before any queue work starts.
 */
using System;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Replication.Licensing;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed class ProcessHandler : IActionHandler<Process>
  {
    /// <summary>
    /// Static, so every ProcessHandler instance shares it and only one queue run proceeds at a time
    /// within the process.
    /// </summary>
    private static readonly object LockObj = new Object();

    private readonly IActionProcessor _actionProcessor;
    private readonly Innovator _innovator;
    private readonly IDatabase _database;
    private readonly ILogger<ProcessHandler> _logger;

    public ProcessHandler(IActionProcessor actionProcessor, IServerConnection serverConnection, IDatabase database, ILoggerFactory loggerFactory)
    {
      _actionProcessor = actionProcessor;
      _innovator = new Innovator(serverConnection);
      _database = database;
      _logger = loggerFactory.CreateLogger<ProcessHandler>();
    }

    public void Invoke(Process action)
    {
      var dom = action.OutDom;

      try
      {
        _actionProcessor.Process(new ConsumeAndCacheReplicationLicense());
      }
      catch (InnovatorServerException ex)
      {
        throw new InnovatorServerException("Vault replication is supported only with a valid subscription", ex);
      }

      lock (LockObj)
      {
        XmlElement outResultElement = Soap.MakeBordersImplementation(dom);
        // Saved because queue processing assigns cloned connections to InnDatabase; the finally
        // block puts this one back even when processing throws.
        InnovatorDatabase originalConnection = _database.InnDatabase;
        try
        {
          _actionProcessor.Process(new ProcessQueue(
            action.IsManual,
            outResultElement,
            action.TxnCounter,
            action.ReplicationQueueParameters
          ));
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, ex.Message);
          Soap.SetErrorMessage(dom, ReplicationException.FaultCodeValue, ex.Message);
          // The fault is written into the response DOM before rethrowing, and the follow-up step
          // below is then skipped.
          throw;
        }
        finally
        {
          _database.InnDatabase = originalConnection;
        }

        ReplicationSync.Run(() =>
        {
          _actionProcessor.Process(new ProcessCompletedAndHangedTxns(
            originalConnection, outResultElement, dom));
        });
      }
    }
  }
}
