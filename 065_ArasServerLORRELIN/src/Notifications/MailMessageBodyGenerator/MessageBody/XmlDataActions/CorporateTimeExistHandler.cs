/*
 * Reports whether the cached server variable CorporateTimeZone holds a usable zone name. It
 * returns false when the variable is missing, empty, or equal to the placeholder
 * UNDEFINED_TIMEZONE_NAME, and true otherwise.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

internal sealed class CorporateTimeExistHandler(ICacheInnovatorVariables cacheInnovatorVariables) : IActionHandler<CorporateTimeExist, bool>
{
    private const string UndefinedTimeZone = "UNDEFINED_TIMEZONE_NAME";

    public bool Invoke(CorporateTimeExist action)
    {
        var corporateTimeZoneInfo = cacheInnovatorVariables.GetVarInfo("CorporateTimeZone", null);

        return corporateTimeZoneInfo is not null && !string.IsNullOrEmpty(corporateTimeZoneInfo.Value) && corporateTimeZoneInfo.Value != UndefinedTimeZone;
    }
}
