/*
 * Fetches the ReplicationTxn named by the request's ID and returns it only if its status is
 * exactly Pending. The query selects the vaults, the file, the status and the replication type
 * from the transaction's rule. A server error or any other status is raised as a
 * ReplicationException, so callers get either a pending transaction or an exception.
 */
using System;
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Handler for action <see cref="GetPendingReplicationTransaction"/>.
/// </summary>
internal sealed class GetPendingReplicationTransactionHandler : IActionHandler<GetPendingReplicationTransaction, IOM.Item>
{
    private readonly IOM.Innovator _innovator;
    private readonly ILogger<GetPendingReplicationTransactionHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetPendingReplicationTransactionHandler"/> class.
    /// </summary>
    /// <param name="iomConnection">Provides means to access Innovator server.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    public GetPendingReplicationTransactionHandler(IOM.IServerConnection iomConnection, ILoggerFactory loggerFactory)
    {
        // One Innovator wrapper is built per handler over the injected connection and reused by
        // each Invoke.
        _innovator = new IOM.Innovator(iomConnection);
        _logger = loggerFactory.CreateLogger<GetPendingReplicationTransactionHandler>();
    }

    // <inheritdoc>
    public IOM.Item Invoke(GetPendingReplicationTransaction action)
    {
        _logger.LogInformation("Checking transaction status");
        string txnId = action.Request.getID();
        var txn = _innovator.newItem("ReplicationTxn", "get");
        txn.setAttribute("select", "from_vault, to_vault, file_id, replication_status, replication_rule(replication_type)");
        txn.setID(txnId);
        txn = txn.apply();
        if (txn.isError())
            throw new ReplicationException(txn.getErrorString());

        var status = txn.getProperty("replication_status");
        // The comparison is ordinal, so 'pending' or a missing status (null) also fails; the
        // message reports the ID and the actual status.
        if (!string.Equals(status, "Pending", StringComparison.Ordinal))
            throw new ReplicationException(string.Format(CultureInfo.InvariantCulture,
                "Replication transaction with id='{0}' has status '{1}' instead of expected status 'Pending'",
                txnId, status));
        return txn;
    }
}
