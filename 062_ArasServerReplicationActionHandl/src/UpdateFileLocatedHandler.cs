/*
 * Makes a file present in a replication transaction's target vault by adding or updating its
 * Located relationship there, copying file_version from the source vault's Located. An existing
 * target Located is locked first through the action processor. Adding the Located, changing the
 * version, unlocking and, for Move rules, deleting the source Located all run under an
 * Administrators identity grant. Writing the version, locking and unlocking are delegated to other
 * actions, and failures to lock, add, unlock or delete raise a ReplicationException.
 */
using System;
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Replication.ActionHandlers;

/// <summary>
/// Handler for action <see cref="UpdateFileLocated"/>.
/// </summary>
internal sealed class UpdateFileLocatedHandler : IActionHandler<UpdateFileLocated>
{
    private readonly IOM.Innovator _innovator;
    private readonly ILogger<UpdateFileLocatedHandler> _logger;
    private readonly ISecurityPermissions _secPermissions;
    private readonly IActionProcessor _actionProcessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateFileLocatedHandler"/> class.
    /// </summary>
    /// <param name="iomConnection">Provides means to access Aras Innovator server.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <param name="secPermissions">Provides means to set/unset impersonation.</param>
    /// <param name="actionProcessor">Provides means to invoke action handlers.</param>
    public UpdateFileLocatedHandler(IOM.IServerConnection iomConnection, ILoggerFactory loggerFactory,
        ISecurityPermissions secPermissions, IActionProcessor actionProcessor)
    {
        _logger = loggerFactory.CreateLogger<UpdateFileLocatedHandler>();
        _secPermissions = secPermissions;
        _actionProcessor = actionProcessor;
        _innovator = new IOM.Innovator(iomConnection);
    }

    // <inheritdoc>
    public void Invoke(UpdateFileLocated action)
    {
        _logger.LogInformation("Updating 'Located' of the file");
        var fromVault = action.Transaction.getPropertyItem("from_vault");
        var toVault = action.Transaction.getPropertyItem("to_vault");
        IOM.Item sourceLoc = null;
        IOM.Item targetLoc = null;
        var loclocs = _innovator.newItem("Located", "get");
        loclocs.setAttribute("select", "file_version, related_id(id)");
        loclocs.setProperty("source_id", action.File.getID());
        loclocs = loclocs.apply();
        // Scans the file's Located rows and takes the one whose related vault matches from_vault
        // as the source and the one matching to_vault as the target. If several rows match, the
        // last one wins; if both vault IDs are equal, only sourceLoc is set, because that test
        // comes first.
        for (int i = 0; i < loclocs.getItemCount(); i++)
        {
            var locloc = loclocs.getItemByIndex(i);
            string relId = locloc.getRelatedItemID();
            if (string.Equals(relId, fromVault.getID(), StringComparison.Ordinal))
                sourceLoc = locloc;
            else if (string.Equals(relId, toVault.getID(), StringComparison.Ordinal))
                targetLoc = locloc;
        }

        // amlAdd stays null when a target Located exists; a non-null value tells the block below
        // to add one.
        string amlAdd = null;
        if (targetLoc == null)
        {
            _logger.LogDebug("Add 'Located' to the target vault");
            amlAdd = string.Format(CultureInfo.InvariantCulture,
                "<Item type='Located' action='add' doGetItem='0'><source_id>{0}</source_id><related_id>{1}</related_id></Item>",
                action.File.getID(), toVault.getID());
        }
        else
        {
            // A nonzero result from LockItem counts as failure, and the method stops before
            // anything is changed.
            _logger.LogDebug("Update 'Located' to the target vault");
            // Lock Located of the target vault
            if (_actionProcessor.Process<int>(new LockItem(targetLoc, true)) != 0)
                throw new ReplicationException(string.Format(CultureInfo.InvariantCulture,
                    "Failed to lock 'Located' with id='{0}'", targetLoc.getID()));
        }

        // The grant is disposed on leaving the block, including when an exception is thrown, so
        // the elevated identity covers only these steps.
        using (_secPermissions.GrantIdentity(SysIdentities.Administrators))
        {
            if (amlAdd != null)
            {
                var addItem = _innovator.newItem();
                addItem.loadAML(amlAdd);
                addItem = addItem.apply();
                if (addItem.isError())
                    throw new ReplicationException(addItem);
                // The add result replaces targetLoc, so the version change and the unlock below
                // act on the new Located.
                targetLoc = addItem;
            }

            // Update file version
            string fileVersion = sourceLoc.getProperty("file_version");
            // The source's file_version is carried to the target through the
            // ChangeFileVersionOnLocated action, whose handler writes it with a direct SQL update.
            _actionProcessor.Process(new ChangeFileVersionOnLocated(targetLoc, fileVersion));

            // Release lock
            if (!_actionProcessor.Process<bool>(new UnlockItem(targetLoc, -1)))
                throw new ReplicationException(string.Format(CultureInfo.InvariantCulture,
                    "Failed to unlock 'Located' with id='{0}'", targetLoc.getID()));

            // Delete Located from source vault if move
            if (string.Equals(action.Transaction.getPropertyItem("replication_rule").getProperty("replication_type"), "Move", StringComparison.Ordinal))
            {
                // Only the Move replication type removes the source Located, taking the file out
                // of the source vault; other types keep both rows.
                _logger.LogDebug("Remove source 'Located'");
                var delLoc = _innovator.newItem("Located", "delete");
                delLoc.setID(sourceLoc.getID());
                delLoc = delLoc.apply();
                if (delLoc.isError())
                    throw new ReplicationException(delLoc);
            }
        }
    }
}
