/*
 * Immutable mediator action carrying the start date and its time zone as plain strings.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.StartScheduleOn;

internal sealed record ValidateStartScheduledOn(string InputDate, string TimeZone) : IAction;
