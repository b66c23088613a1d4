using System;
using System.Xml;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Replication.ActionHandlers
{
  /// <summary>Runs one queue pass and then the cleanup of finished and hanging jobs.</summary>
  internal sealed record Process(bool IsManual, XmlDocument OutDom, ProcessTxnCounter TxnCounter, ReplicationQueueParameters ReplicationQueueParameters) : IAction;

  /// <summary>Reads max_batch, max_pending and vault_timeout from the request item.</summary>
  internal sealed record GetQueueParameters(XmlDocument InDom) : IAction<ReplicationQueueParameters>;

  /// <summary>NotStarted jobs due for this pass, or null when there are none.</summary>
  internal sealed record GetTransactionsForProcessing(bool IsManual) : IAction<Item>;

  /// <summary>Appends the pass summary to the result element.</summary>
  internal sealed record BuildResponse(Item Txns, int FailedTxns, XmlNode OutResultElement, int ProcessedTransactionsCount) : IAction;

  /// <summary>Counts the jobs' files locked by users other than the current one.</summary>
  internal sealed record HowManyLockedByOthers(Item WaitingTxns) : IAction<int>;

  /// <summary>The File with its filename and locked_by_id.</summary>
  internal sealed record GetFile(string Id) : IAction<Item>;

  /// <summary>Every Located of the file with its file_version and vault.</summary>
  internal sealed record GetAllLocated(string FileId) : IAction<Item>;

  /// <summary>True when the vault holds no copy of the file, or an older one than the newest copy.</summary>
  internal sealed record IsFileStaleInVault(string FileId, string VaultId, Item AllLocated) : IAction<bool>;

  /// <summary>The vault holding the newest copy of the file.</summary>
  internal sealed record GetFirstNotStaleVault(string FileId, Item AllLocated) : IAction<string>;

  /// <summary>True when the same file already has a Pending job to the same vault.</summary>
  internal sealed record HasPendingTxn(Item Txn) : IAction<bool>;

  /// <summary>False when the rule's do_replicate method declines the job.</summary>
  internal sealed record CallCustomMethod(Item Txn) : IAction<bool>;

  /// <summary>The UTC time as an AML date string.</summary>
  internal sealed record GetDateTimeStringForAml(DateTime Dtutc) : IAction<string>;

  /// <summary>Sets the job's status, error message and, when given, start time.</summary>
  internal sealed record UpdateTxn(Item Txn, string Status, string ErrorMsg, string StartTime = null) : IAction;

  /// <summary>Sends the job to the target vault server.</summary>
  internal sealed record SubmitTxnToVaultServer(Item Txn, Item RFile, ReplicationQueueParameters QueueParameters) : IAction;

  /// <summary>True once the job's start_time plus the "HHMM" timeout has passed.</summary>
  internal sealed record IsTxnHanging(Item Txn, string Timeout) : IAction<bool>;

  /// <summary>Waits until the job the vault reports on is stored as Pending.</summary>
  internal sealed record WaitForTxnToBeAvailableForChange(Item Request) : IAction;

  /// <summary>The stored job the vault reports on; it must be Pending.</summary>
  internal sealed record GetPendingReplicationTransaction(Item Request) : IAction<Item>;

  /// <summary>Records the copy in the target vault (and drops the source one on a move).</summary>
  internal sealed record UpdateFileLocated(Item Transaction, Item File) : IAction;

  /// <summary>Sets FILE_VERSION of the Located.</summary>
  internal sealed record ChangeFileVersionOnLocated(Item Located, string NewFileVersion) : IAction;

  /// <summary>Locks the item; answers 0 on success.</summary>
  internal sealed record LockItem(Item Item, bool IgnorePermissions) : IAction<int>;

  /// <summary>Unlocks the item; answers true on success.</summary>
  internal sealed record UnlockItem(Item Item, int LockStatus) : IAction<bool>;

  /// <summary>The limits of one queue pass.</summary>
  internal sealed record ReplicationQueueParameters(int MaxBatch, int MaxPending, int VaultTimeout);

  /// <summary>Counts the jobs submitted to vault servers during one request.</summary>
  internal sealed class ProcessTxnCounter
  {
    private int _count;

    public void Increment() => Interlocked.Increment(ref _count);

    public int GetCount() => Volatile.Read(ref _count);
  }
}
