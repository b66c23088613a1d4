/*
 * Resolves a message name to its text through the shared base cache. The factory passed to
 * CacheDriverNotNull builds a LookupMessageInfo for the name from the database, the template
 * loader, the current session i18n context and the logger factory. The entry is stored under a key
 * derived from the name. When no usable text is found, the name itself is returned.
 */
using System.Collections;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Localization;

internal interface ICacheErrorLookup
{
    string GetLookupMessage(string name);
}
[CacheDependency(CacheSegmentType.EntireCache, typeof(LookupMessageInfo), "GetItemTypeDependencies")]
internal class CacheErrorLookup : ICacheErrorLookup
{
    private readonly IBaseCache _baseCache;
    private readonly IDatabase _database;
    private readonly ITemplateLoader _templateLoader;
    private readonly ISessionI18nProvider _sessionI18NProvider;
    private readonly ILoggerFactory _loggerFactory;

    public CacheErrorLookup(IBaseCache baseCache, IDatabase database, ITemplateLoader templateLoader, ISessionI18nProvider sessionI18NProvider, ILoggerFactory loggerFactory)
    {
        _baseCache = baseCache;
        _database = database;
        _templateLoader = templateLoader;
        _sessionI18NProvider = sessionI18NProvider;
        _loggerFactory = loggerFactory;
    }

    public string GetLookupMessage(string name)
    {
        // A null or empty name returns null, not the name, unlike the fallback below.
        if (string.IsNullOrEmpty(name)) return null;
        var info = _baseCache.CacheDriverNotNull(LookupMessageInfo.GetKey(name),
            (ArrayList list)  => LookupMessageInfo.GetInstance(name, _database, _templateLoader, _sessionI18NProvider.GetSessionI18nContext(), _loggerFactory));
        var result = string.Empty;
        if (info != null)
        {
            result = info.Message;
        }
        // A missing entry or an empty message both yield the name, so a non-empty name always
        // produces printable text.
        if (string.IsNullOrEmpty(result))
        {
            return name;
        }
        return result;
    }
}
