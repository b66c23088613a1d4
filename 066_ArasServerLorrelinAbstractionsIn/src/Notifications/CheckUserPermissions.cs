/*
 * Mediator action pairing a user id with a message id; its handler answers with a bool.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

public sealed record CheckUserPermissions (string UserId, string MessageId) : IAction<bool>;
