/*
 * Checks a parsed Windows domain and user name against three optional, case-insensitive regular
 * expressions from the current plugin options, and throws InvalidOperationException at the first
 * rule that rejects them. The domain rule runs first, then the allowed-users rule, then the
 * denied-users rule, so a user who matches both user patterns is still rejected.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class DomainUserValidator : IDomainUserValidator
{
    private readonly IOptionsMonitor<PluginOptions> _pluginOptions;

    public DomainUserValidator(IOptionsMonitor<PluginOptions> pluginOptions)
    {
        _pluginOptions = pluginOptions;
    }

    public void Validate(string domainName, string userName)
    {
        // Options are read through CurrentValue on every call, so edited settings apply to the
        // next validation. A null or empty pattern turns its rule off.
        var allowedDomainNames = _pluginOptions.CurrentValue.AllowedDomainNames;

        if (!string.IsNullOrEmpty(allowedDomainNames))
        {
            var domainNameRegex = new Regex(allowedDomainNames, RegexOptions.IgnoreCase);

            // IsMatch is unanchored unless the pattern anchors itself, so the pattern CORP also
            // matches the domain MYCORP.
            if (!domainNameRegex.IsMatch(domainName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Access from domain '{0}' is denied.", domainName));
            }
        }

        var allowedDomainUsers = _pluginOptions.CurrentValue.AllowedDomainUsers;

        if (!string.IsNullOrEmpty(allowedDomainUsers))
        {
            var allowedDomainUsersRegex = new Regex(allowedDomainUsers, RegexOptions.IgnoreCase);

            if (!allowedDomainUsersRegex.IsMatch(userName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Access for user '{0}' is denied by 'allowed users' rule.", userName));
            }
        }

        var deniedDomainUsers = _pluginOptions.CurrentValue.DeniedDomainUsers;

        if (!string.IsNullOrEmpty(deniedDomainUsers))
        {
            var deniedDomainUsersRegex = new Regex(deniedDomainUsers, RegexOptions.IgnoreCase);

            if (deniedDomainUsersRegex.IsMatch(userName))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Access for user '{0}' is denied by 'denied users' rule.", userName));
            }
        }
    }
}
