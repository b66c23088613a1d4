/*
 * Repoints one activity assignment from a placeholder identity (Creator, Owner or Manager) to a
 * concrete identity id taken from the action. The assignment's identity name selects which
 * SpecialIdentities id is used. A single UPDATE then rewrites related_id on the
 * ACTIVITY_ASSIGNMENT row with that assignment's id.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;
using Aras.Server.Workflow.Abstractions.Internal.Identities;

namespace Aras.Server.Workflow.Activities.Activation.Identities;

internal sealed class UpdateAssignmentForSpecialIdentityHandler : IActionHandler<UpdateAssignmentForSpecialIdentity>
{
    private readonly IDatabase _db;

    public UpdateAssignmentForSpecialIdentityHandler(IDatabase db)
    {
        _db = db;
    }

    public void Invoke(UpdateAssignmentForSpecialIdentity action)
    {
        var assignment = action.Assignment;
        var specialIdentitiesIds = action.specialIdentitiesIds;
        var name = assignment.IdentityName;
        InnovatorDatabase innDb = _db.InnDatabase;
        string sql = 
            $" UPDATE {innDb.GetTableName("ACTIVITY_ASSIGNMENT")} " +
            $" SET related_id = @related_id " + 
            $" WHERE id = @id ";

        var parms = new InnovatorDBCommandParameterCollection();

        // For example, an assignment named Owner whose Owner id is empty resolves to the Creator
        // id.
        var relatedId = GetRelatedId(name, specialIdentitiesIds);

        // When no id resolves, the related_id parameter is not added to the collection.
        if (relatedId != null)
        {
            parms.Add(@"@related_id", InnovatorDataType.Item, relatedId);
        }

        parms.Add("@id", InnovatorDataType.Item, assignment.Id);

        innDb.ExecuteSQL(sql, parms);
    }

    /// <summary>
    /// Names are compared ordinally, so case must match exactly. Owner and Manager fall back to
    /// Creator when their own id is an empty string, and any other name yields null.
    /// </summary>
    private static string? GetRelatedId(string identityName, SpecialIdentities specialIdentitiesIds)
    {
        if (string.Equals(identityName, "Creator", StringComparison.Ordinal))
        {
            return specialIdentitiesIds.Creator;
        }

        if (string.Equals(identityName, "Owner", StringComparison.Ordinal))
        {
            return specialIdentitiesIds.Owner.Length > 0 ? specialIdentitiesIds.Owner : specialIdentitiesIds.Creator;
        }

        if (string.Equals(identityName, "Manager", StringComparison.Ordinal))
        {
            return specialIdentitiesIds.Manager.Length > 0 ? specialIdentitiesIds.Manager : specialIdentitiesIds.Creator;
        }

        return null;
    }
}
