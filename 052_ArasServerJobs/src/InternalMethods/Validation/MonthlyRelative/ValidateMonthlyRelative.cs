/*
 * Mediator action carrying day-of-month, day-of-week and classification strings together.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.MonthlyRelative;

internal sealed record ValidateMonthlyRelative(string DayOfMonth, string DayOfWeek, string Classification) : IAction;
