/*
 * Produces the UTC offset of a neutral time as a string in parentheses, such as "(+02:00)". With a
 * corporate time zone set, it has the session's i18n context convert the time to UTC and subtracts
 * that from the neutral time. Without one, it returns "(+00:00)".
 */
using System;
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

internal sealed class GetUtcOffsetFromCorporateTimeZoneHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    : IActionHandler<GetUtcOffsetFromCorporateTimeZone, string>
{
    private readonly IActionProcessor _actionProcessor = actionProcessor;
    private readonly Innovator _innovator = new(serverConnection);

    public string Invoke(GetUtcOffsetFromCorporateTimeZone action)
    {
        var neutalTime = action.NeutalTime;
        if (_actionProcessor.Process(new CorporateTimeExist()))
        {
            var neutralDateTime = DateTime.Parse(neutalTime, CultureInfo.InvariantCulture);
            var utcDateTime = _innovator.getI18NSessionContext().ConvertNeutralToUtcDateTime(neutalTime, CultureInfo.InvariantCulture.DateTimeFormat.FullDateTimePattern);
            // The conversion above and this parse use the same invariant full date-time pattern,
            // so the returned string parses back exactly.
            var utcDateTimeParsed = DateTime.ParseExact(utcDateTime, CultureInfo.InvariantCulture.DateTimeFormat.FullDateTimePattern, CultureInfo.InvariantCulture);
            var utcOffset = neutralDateTime - utcDateTimeParsed;
            // TimeSpan custom formats never print a sign, so one is added as an escaped literal.
            // For example, neutral 10:00 and UTC 12:00 differ by −2 hours, which prints as
            // "(-02:00)".
            var utcOffsetFormat = (utcOffset < TimeSpan.Zero ? @"\-" : @"\+") + @"hh\:mm";
            var result = utcOffset.ToString(utcOffsetFormat, CultureInfo.InvariantCulture);
            return string.Format(CultureInfo.InvariantCulture, "({0})", result);
        }

        return "(+00:00)";
    }
}
