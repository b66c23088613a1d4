/*
 * Positional record implementing IAction so it can be sent through the mediator; it only carries
 * its six values, among them team identities, an activity XmlElement, a dataset and a base sort
 * order.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Process.Instantiation.Assignments
{
    internal sealed record CreateActivityAssignmentCopyForTeam(
        string RelatedIdentityInfoName,
        TeamIdentitiesList TeamIdentities,
        XmlElement Activity,
        IInnovatorDataSet Rs,
        string AssignmentRelatedId,
        int BaseSortOrder) : IAction;
}
