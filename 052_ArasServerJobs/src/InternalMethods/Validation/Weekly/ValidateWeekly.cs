/*
 * Immutable mediator action carrying the days of week and the classification as plain strings.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.Weekly;

internal sealed record ValidateWeekly(string DaysOfWeek, string Classification) : IAction;
