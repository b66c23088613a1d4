/*
 * Renders a UTC DateTime as an AML date string of the form yyyy-MM-ddTHH:mm:ss. When the session
 * has a time zone, it passes that string through the Innovator's I18N session context to get the
 * neutral form.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using System.Globalization;

namespace Aras.Server.Replication.ActionHandlers;

internal sealed class GetDateTimeStringForAmlHandler : IActionHandler<GetDateTimeStringForAml, string>
{
    private readonly Innovator _innovator;
    private readonly ISessionI18nContext _sessionI18NContext;

    public GetDateTimeStringForAmlHandler(IServerConnection serverConnection, ISessionI18nContext sessionI18NContext)
    {
        _innovator = new Innovator(serverConnection);
        _sessionI18NContext = sessionI18NContext;
    }

    public string Invoke(GetDateTimeStringForAml action)
    {
        // The string is built field by field with zero padding and the invariant culture, so
        // fractional seconds are dropped and digits are never localized. For example, month 3 and
        // hour 9 come out as -03- and T09.
        string result = string.Format(
            CultureInfo.InvariantCulture,
            "{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}",
            action.Dtutc.Year, action.Dtutc.Month, action.Dtutc.Day,
            action.Dtutc.Hour, action.Dtutc.Minute, action.Dtutc.Second
        );

        if (_sessionI18NContext.GetTimeZone() != null)
        {
            result = _innovator.getI18NSessionContext().ConvertUtcDateTimeToNeutral(result, "yyyy-MM-ddTHH:mm:ss");
        }

        return result;
    }
}
