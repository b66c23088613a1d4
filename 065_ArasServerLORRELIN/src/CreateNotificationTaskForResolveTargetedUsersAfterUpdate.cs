/*
 * Mediator action with no result, pairing a secure message item with a sequence of target users
 * that may be evaluated lazily.
 */
namespace Aras.Server.LORRELIN
{
    using Aras.IOM;
    using System.Collections.Generic;

    internal sealed record CreateNotificationTaskForResolveTargetedUsersAfterUpdate(
        Item SecureMessage,
        IEnumerable<TargetUser> TargetUsers) : Aras.Mediator.IAction;
}
