/*
 * Formats a neutral time string with the pattern MMMM dd, yyyy HH:mm. When no corporate time zone
 * is set, the session's i18n context converts the time to UTC. Otherwise the neutral time is
 * formatted as it is.
 */
using System;
using System.Globalization;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

internal sealed class ConvertTimeFromNeutralToLorrelinFormatHandler(IServerConnection serverConnection, IActionProcessor actionProcessor)
    : IActionHandler<ConvertTimeFromNeutralToLorrelinFormat, string>
{
    private readonly Innovator _innovator = new(serverConnection);
    private readonly IActionProcessor _actionProcessor = actionProcessor;

    public string Invoke(ConvertTimeFromNeutralToLorrelinFormat action)
    {
        var neutalTime = action.NeutalTime;
        // Because parsing happens here first, an unparsable input throws before either branch
        // runs, even on the branch that never uses the parsed value.
        var neutralDateTime = DateTime.Parse(neutalTime, CultureInfo.InvariantCulture);

        if (!_actionProcessor.Process(new CorporateTimeExist()))
        {
            return _innovator.getI18NSessionContext().ConvertNeutralToUtcDateTime(neutalTime, "MMMM dd, yyyy HH:mm");
        }

        return neutralDateTime.ToString("MMMM dd, yyyy HH:mm", CultureInfo.InvariantCulture);
    }
}
