/*
 * Holds the session i18n context in a static AsyncLocal, so each async flow sees what it or its
 * callers set.
 */
using System;
using System.Threading;
using Aras.Server.Core;

namespace Aras.Server.Localization;

internal class SessionI18nProvider : ISessionI18nProvider, ISessionI18nSetter
{
    private static readonly AsyncLocal<ISessionI18nContext> Context = new();

    public ISessionI18nContext GetSessionI18nContext()
    {
        return Context.Value;
    }

    public void Set(ISessionI18nContext context)
    {
        // Null is refused, so reads return null only before any Set.
        Context.Value = context ?? throw new ArgumentNullException(nameof(context));
    }
}

internal interface ISessionI18nSetter
{
    void Set(ISessionI18nContext context);
}
