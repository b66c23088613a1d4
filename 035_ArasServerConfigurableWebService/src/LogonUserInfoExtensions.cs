/*
 * Lets callers ask whether the logged-on user's API key scope grants system overrides.
 */
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.ConfigurableWebServices;

internal static class LogonUserInfoExtensions
{
    internal static bool HasSysOverridesScope(this ILogonUserInfo logonUserInfo)
    {
        // This is an ordinal, case-sensitive substring test, so "SysOverrides" does not match. A
        // null scope gives false.
        return logonUserInfo.ArasApiKeyScope?.Contains("sysOverrides", StringComparison.Ordinal) ?? false;
    }
}
