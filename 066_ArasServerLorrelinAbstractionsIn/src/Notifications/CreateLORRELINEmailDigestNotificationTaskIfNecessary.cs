/*
 * Mediator action with no result, whose only payload is the CheckExistence flag.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

public sealed record CreateLORRELINEmailDigestNotificationTaskIfNecessary (
    bool CheckExistence
) : IAction;
