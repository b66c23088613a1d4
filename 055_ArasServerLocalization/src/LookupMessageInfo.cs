using System;
using System.Collections;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Localization;

/// <summary>
/// One cached error message text, read through the template loader in the session's locale.
/// </summary>
[Serializable]
internal class LookupMessageInfo : ICacheable
{
    internal const string TemplateName = "ErrorLookup";

    internal LookupMessageInfo(string message)
    {
        Message = message;
    }

    public string Message { get; }

    internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(Array.Empty<string>());

    internal static ArrayList GetKey(string name) => new ArrayList(2) { "GetLookupMessage", name };

    /// <summary>
    /// A missing text gives a message of null, logged as a warning.
    /// </summary>
    internal static LookupMessageInfo GetInstance(string name, IDatabase database, ITemplateLoader templateLoader,
        ISessionI18nContext sessionI18NContext, ILoggerFactory loggerFactory)
    {
        var message = templateLoader.GetTemplate(TemplateName, name, sessionI18NContext?.GetLocale());
        if (message == null)
        {
            loggerFactory.CreateLogger<LookupMessageInfo>().LogWarning("No error message text for {Name}", name);
        }
        return new LookupMessageInfo(message);
    }

    public string[] GetGuidsItemDependsOn() => Array.Empty<string>();
}
