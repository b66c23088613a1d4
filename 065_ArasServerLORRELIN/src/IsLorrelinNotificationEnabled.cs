/*
 * Parameterless action that asks whether LORRELIN notifications are enabled and is answered with a
 * bool.
 */
using System;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record IsLorrelinNotificationEnabled : IAction<bool>, IEquatable<IsLorrelinNotificationEnabled>
{
}
