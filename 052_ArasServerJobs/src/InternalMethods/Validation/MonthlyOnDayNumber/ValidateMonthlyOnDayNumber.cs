/*
 * Mediator action pairing a day-number string with a classification string.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.MonthlyOnDayNumber;

internal sealed record ValidateMonthlyOnDayNumber(string OnDayNumber, string Classification) : IAction;
