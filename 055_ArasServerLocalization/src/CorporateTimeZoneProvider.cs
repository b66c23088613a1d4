/*
 * Reads the CorporateTimeZone variable and reports it only if DateTimeConverter recognises the
 * zone; otherwise it returns the sentinel UNDEFINED_TIMEZONE_NAME, meaning there is no usable
 * zone. The overload that takes a default replaces that sentinel with the caller's value.
 */
using System;
using Aras.I18NUtils;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Localization;

internal class CorporateTimeZoneProvider : ICorporateTimeZoneProvider
{
    private readonly IInnovatorVariables _innovatorVariables;

    public CorporateTimeZoneProvider(IInnovatorVariables innovatorVariables)
    {
        _innovatorVariables = innovatorVariables;
    }

    public string GetCorporateTimeZone(string defaultValue)
    {
        var corporateTimeZoneName = GetCorporateTimeZone();
        // This is an ordinal match on the sentinel, and both an unset zone and an unknown zone
        // arrive here as that sentinel.
        if (string.Equals(corporateTimeZoneName, "UNDEFINED_TIMEZONE_NAME",
                StringComparison.Ordinal))
        {
            corporateTimeZoneName = defaultValue;
        }

        return corporateTimeZoneName;
    }

    public string GetCorporateTimeZone()
    {
        var corporateTimeZoneName =
            _innovatorVariables.GetVariableValue("CorporateTimeZone",
                "UNDEFINED_TIMEZONE_NAME");
        if (string.Equals(corporateTimeZoneName, "UNDEFINED_TIMEZONE_NAME",
                StringComparison.Ordinal))
        {
            return corporateTimeZoneName;
        }
        // A configured name that is not recognised is treated the same as an unset one.
        if (!DateTimeConverter.HasTimeZone(corporateTimeZoneName))
        {
            corporateTimeZoneName = "UNDEFINED_TIMEZONE_NAME";
        }

        return corporateTimeZoneName;
    }
}
