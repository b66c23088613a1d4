/*
 * Keeps three identity ids fixed at construction; each parameter named with an Id suffix fills the
 * property without that suffix.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Identities;

public class SpecialIdentities
{
    public SpecialIdentities(string creatorId, string managerId, string ownerId)
    {
        Creator = creatorId;
        Manager = managerId;
        Owner = ownerId;
    }

    public string Creator { get; }

    public string Manager { get; }

    public string Owner { get; }
}
