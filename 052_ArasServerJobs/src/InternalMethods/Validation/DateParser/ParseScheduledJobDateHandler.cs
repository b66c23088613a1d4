/*
 * Parses a scheduled-job date string that must match one fixed day-first, 24-hour pattern under
 * the invariant culture, and returns the DateTime. A parsed Kind other than Unspecified is logged
 * as a warning, and the value is still returned.
 */
using Aras.Mediator;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Jobs.InternalMethods.Validation.DateParser;

internal sealed class ParseScheduledJobDateHandler : IActionHandler<ParseScheduledJobDate, DateTime>
{
    /// <summary>
    /// Day comes before month, hours run 00–23, and day, month and hour fields need two digits.
    /// </summary>
    internal const string ScheduleDateFormat = "dd/MM/yyyy HH:mm:ss";

    private readonly ILogger<ParseScheduledJobDateHandler> _logger;

    public ParseScheduledJobDateHandler(
        ILogger<ParseScheduledJobDateHandler> logger)
    {
        _logger = logger;
    }

    public DateTime Invoke(ParseScheduledJobDate action)
    {
        // The invariant culture keeps '/' and ':' fixed whatever the server culture is. Input that
        // does not match exactly throws FormatException to the caller.
        var dateTime = DateTime.ParseExact(
            s: action.InputDate,
            format: ScheduleDateFormat,
            provider: CultureInfo.InvariantCulture,
            style: DateTimeStyles.None);

        // The pattern has no offset or zone part, so Unspecified is the expected Kind here.
        if(dateTime.Kind is not DateTimeKind.Unspecified)
            _logger.LogWarning(
                message: "Kind of parsed date should be DateTimeKind.Unspecified, but was DateTimeKind.{ActualDateTimeKind}. InputDate:'{InputDate}'.",
                dateTime.Kind.ToString(),
                action.InputDate);

        return dateTime;
    }
}
