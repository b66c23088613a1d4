/*
 * Immutable record holding an alias list, a message id and a creator id, typed as IAction with a
 * list of TargetUser as its result.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetTargetUsers(IList<string> Aliases, string MessageId, string MessageCreatorId)
    : IAction<IList<TargetUser>>;
