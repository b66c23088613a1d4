/*
 * Copies one activity assignment to members of a team by issuing a CreateActivityAssignmentCopy
 * action for each qualifying team identity. The activity and dataset are passed on unchanged.
 */
using System;
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.Assignments;

namespace Aras.Server.Workflow.Process.Instantiation.Assignments
{
    internal sealed class CreateActivityAssignmentCopyForTeamHandler : IActionHandler<CreateActivityAssignmentCopyForTeam>
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateActivityAssignmentCopyForTeamHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateActivityAssignmentCopyForTeam action)
        {
            var teamIdentitiesList = action.TeamIdentities;
            var isTeamRelation = string.Equals(action.RelatedIdentityInfoName, "Team", StringComparison.Ordinal);

            for (var i = 0; i < teamIdentitiesList.Count; i++)
            {
                var roleInfo = teamIdentitiesList[i];
                // When the assignment's related identity is named "Team", every team identity gets
                // a copy. Otherwise only identities whose TeamRole equals the assignment's related
                // id get one.
                var isCopyNeeded = isTeamRelation
                    || string.Equals(roleInfo.TeamRole, action.AssignmentRelatedId, StringComparison.Ordinal);

                if (isCopyNeeded)
                {
                    // Sort orders are spaced 128 apart by list position. With BaseSortOrder 256,
                    // entries at index 0 and 2 get 256 and 512, and a skipped entry at index 1
                    // still uses up its slot.
                    _actionProcessor.Process(
                        new CreateActivityAssignmentCopy(
                            action.Activity,
                            roleInfo.RelatedId,
                            action.BaseSortOrder + (i * 128),
                            action.Rs));
                }
            }
        }
    }
}
