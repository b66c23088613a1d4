/*
 * Registers the localization services with Autofac. Most services live per lifetime scope. The
 * template loader and the session provider are single instances, so every scope shares one
 * provider whose context is held per async flow.
 */
using System.Reflection;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Autofac;

namespace Aras.Server.Localization.DependencyInjection;

internal sealed class LocalizationModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        var assembly = GetType().Assembly;

        builder.RegisterCacheDependencies(assembly);

        builder.RegisterType<CorporateTimeZoneProvider>().As<ICorporateTimeZoneProvider>()
            .InstancePerLifetimeScope();

        builder.RegisterType<SessionI18nContextInitializer>().As<ISessionI18nContextInitializer>()
            .InstancePerLifetimeScope();

        builder.RegisterType<ErrorLookupInternal>().As<IErrorLookup>().InstancePerLifetimeScope();

        builder.RegisterType<I18NHelper>().As<II18NHelper>().InstancePerLifetimeScope();
        builder.RegisterType<CacheErrorLookup>().As<ICacheErrorLookup>().InstancePerLifetimeScope();
        // Templates are read from the i18n folder under the application base directory.
        builder.Register(_ => new XmlTemplateLoader(System.IO.Path.Combine(System.AppContext.BaseDirectory, "i18n")))
            .As<ITemplateLoader>().SingleInstance();
        // This registration has no caching, so each resolve asks the provider and gets the context
        // last set on the current async flow.
        builder.Register(c => c.Resolve<ISessionI18nProvider>().GetSessionI18nContext()).As<ISessionI18nContext>();
        builder.RegisterType<SessionI18nProvider>().AsImplementedInterfaces().SingleInstance();
    }
}
