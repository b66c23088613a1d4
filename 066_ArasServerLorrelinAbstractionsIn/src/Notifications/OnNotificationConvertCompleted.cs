/*
 * Mediator action with no result, carrying a ctask id together with an Exception.
 */
using System;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

public sealed record OnNotificationConvertCompleted (string ctaskId, Exception ex) : IAction;
