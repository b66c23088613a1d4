/*
 * Records a finished replication transaction in the log and then removes it from the queue. It
 * formats an add AML for a ReplicationTxnLog item from the transaction's properties and applies
 * it, then applies a delete for the ReplicationTxn with the same id. Both calls run under the
 * Administrators identity. The log add comes first, so a failed add throws before the transaction
 * is deleted.
 */
using System;
using System.Globalization;
using System.Security;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;

namespace Aras.Server.Replication.ActionHandlers
{
  internal sealed class LogTxnHandler : IActionHandler<LogTxn>
  {
    private readonly Innovator _innovator;
    private readonly ISecurityPermissions _securityPermissions;

    public LogTxnHandler(ISecurityPermissions securityPermissions, IServerConnection serverConnection)
    {
      _securityPermissions = securityPermissions;
      _innovator = new Innovator(serverConnection);
    }

    public void Invoke(LogTxn action)
    {
      var txn = action.Txn;
      // Placeholders {0} to {9} match the argument order of the string.Format call below.
      // Item-valued properties (vaults, user, rule) fill in their ids, while plain text properties
      // go through SecurityElement.Escape so characters such as < and & become XML entities.
      const string AMLLogTxn = "<Item type='ReplicationTxnLog' action='add'>" +
        "\t<from_vault>{0}</from_vault>" +
        "\t<to_vault>{1}</to_vault>" +
        "\t<file_id>{2}</file_id>" +
        "\t<user_id>{3}</user_id>" +
        "\t<replication_status>{4}</replication_status>" +
        "\t<start_time>{5}</start_time>" +
        "\t<end_time>{6}</end_time>" +
        "\t<error_msg>{7}</error_msg>" +
        "\t<replication_rule>{8}</replication_rule>" +
        "<execution_attempt>{9}</execution_attempt>" +
        "</Item>";
      var AMLTxnDelete = $"<Item type='ReplicationTxn' id='{txn.getID()}' action='delete'/>";
      // error_msg defaults to an empty string, so a transaction without an error still gets an
      // empty error_msg element.
      string amlLogTxn = string.Format(CultureInfo.InvariantCulture, AMLLogTxn,
        txn.getPropertyItem("from_vault").getID(), txn.getPropertyItem("to_vault").getID(),
        SecurityElement.Escape(txn.getProperty("file_id")), txn.getPropertyItem("user_id").getID(),
        SecurityElement.Escape(txn.getProperty("replication_status")), SecurityElement.Escape(txn.getProperty("start_time")),
        SecurityElement.Escape(txn.getProperty("end_time")), SecurityElement.Escape(txn.getProperty("error_msg", string.Empty)),
        txn.getPropertyItem("replication_rule").getID(), SecurityElement.Escape(txn.getProperty("execution_attempt")));

      // Elevate permissions
      using (_securityPermissions.GrantIdentity(SysIdentities.Administrators))
      {
        var logTxnQuery = _innovator.newItem();
        logTxnQuery.loadAML(amlLogTxn);
        var logTxnResult = logTxnQuery.apply();
        if (logTxnResult.isError())
        {
          throw new ReplicationException(String.Format(CultureInfo.InvariantCulture, "Failed to execute AML:\\n\\n'{0}'\\n\\nError: {1}",
            amlLogTxn, logTxnResult.getErrorString()));
        }
        // Reached only after the log item was added without error.
        var deleteTxnQuery = _innovator.newItem();
        deleteTxnQuery.loadAML(AMLTxnDelete);
        var deleteTxnResult = deleteTxnQuery.apply();
        if (deleteTxnResult.isError())
        {
          throw new ReplicationException(String.Format(CultureInfo.InvariantCulture, "Failed to delete replication txn with id='{0}'", txn.getID()));
        }
      }
    }
  }
}
