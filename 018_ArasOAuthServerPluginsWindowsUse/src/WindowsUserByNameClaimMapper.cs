/*
 * Maps an externally authenticated Windows identity to a user name. It accepts only identities
 * whose authentication type equals the configured one, then reads the name claim, parses it into
 * domain and user, and validates both. It stores the user name with the context's database as the
 * result. Parser and validator failures come out as exceptions, not as a false result.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.Extensions.Options;
using static System.FormattableString;

namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class WindowsUserByNameClaimMapper : IExternalUserMapper
{
    private readonly IOptionsMonitor<PluginOptions> _pluginOptions;
    private readonly IWindowsAccountNameParser _windowsAccountNameParser;
    private readonly IDomainUserValidator _domainUserValidator;

    public WindowsUserByNameClaimMapper(IOptionsMonitor<PluginOptions> pluginOptions, IWindowsAccountNameParser windowsAccountNameParser, IDomainUserValidator domainUserValidator)
    {
        _pluginOptions = pluginOptions;
        _windowsAccountNameParser = windowsAccountNameParser;
        _domainUserValidator = domainUserValidator;
    }

    public Task<bool> TryMapExternalUserAsync(ExternalUserMappingContext context)
    {
        // Clearing the result first means a declined or failed mapping leaves no stale result in
        // the context.
        context.ExternalUserMappingResult = null;

        var externalUser = context.ExternalUser;

        // This comparison is ordinal and case-sensitive. With the default options, only the type
        // WindowsRemote is accepted.
        if (externalUser.Identity.AuthenticationType != _pluginOptions.CurrentValue.AuthenticationType)
        {
            return Task.FromResult(false);
        }

        var claimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name";

        var nameClaim = externalUser.Claims.FirstOrDefault(claim => claim.Type == claimType);

        if (nameClaim == null)
        {
            throw new InvalidOperationException(Invariant($"Cannot find '{claimType}' claim."));
        }

        var accountName = nameClaim.Value;

        var parsingResult = _windowsAccountNameParser.Parse(accountName);

        _domainUserValidator.Validate(parsingResult.DomainName, parsingResult.UserName);

        // Only the user part is kept; the domain is used only for validation.
        context.ExternalUserMappingResult = new ExternalUserMappingResult()
        {
            Database = context.Database,
            UserName = parsingResult.UserName
        };

        return Task.FromResult(true);
    }
}
