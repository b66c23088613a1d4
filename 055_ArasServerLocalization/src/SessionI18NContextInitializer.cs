/*
 * Builds or accepts the i18n context for the current session and hands it to the setter. In this
 * module the setter is SessionI18nProvider, which keeps the context per async flow.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Localization;

internal class SessionI18nContextInitializer : ISessionI18nContextInitializer
{
    private readonly ISessionI18nSetter _contextSetter;
    private readonly ICacheI18NHelper _cacheHelper;
    private readonly IInnovatorContext _innovatorContext;
    private readonly IInnovatorVariables _innovatorVariables;
    private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;

    public SessionI18nContextInitializer(
        IInnovatorContext innovatorContext,
        ICacheI18NHelper cacheHelper,
        IInnovatorVariables innovatorVariables,
        ICorporateTimeZoneProvider corporateTimeZoneProvider,
        ISessionI18nSetter contextSetter)
    {
        _cacheHelper = cacheHelper;
        _innovatorContext = innovatorContext;
        _innovatorVariables = innovatorVariables;
        _corporateTimeZoneProvider = corporateTimeZoneProvider;
        _contextSetter = contextSetter;
    }

    public void Initialize()
    {
        // Each call creates a fresh I18nSessionContext from the injected session, language cache,
        // variables and corporate time zone provider.
        var context = new I18nSessionContext(
            _innovatorContext,
            _cacheHelper,
            _innovatorVariables,
            _corporateTimeZoneProvider);

        _contextSetter.Set(context);
    }

    public void Initialize(ISessionI18nContext context)
    {
        // When the setter is SessionI18nProvider, a null context makes it throw
        // ArgumentNullException.
        _contextSetter.Set(context);
    }
}
