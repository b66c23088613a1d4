/*
 * Mediator action carrying a raw date string, answered with a parsed DateTime.
 */
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.DateParser;

internal sealed record ParseScheduledJobDate(string InputDate) : IAction<DateTime>;
