/*
 * Registers the license manager, its caching wrapper and the action handlers of this assembly with
 * Autofac, the license services once per lifetime scope. Resolving ILorrelinLicenseManager gives
 * the cached wrapper around the plain manager, while ILorrelinLicenseManagerWithCache can also be
 * resolved directly.
 */
using Autofac;
using Aras.Mediator.Autofac;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.DependencyInjection
{
    class LorrelinModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LorrelinLicenseManager>()
                .As<ILorrelinLicenseManager>()
                .InstancePerLifetimeScope();
            // Wraps every resolved ILorrelinLicenseManager with the caching decorator.
            builder.RegisterDecorator<LorrelinLicenseManagerWithCache, ILorrelinLicenseManager>();
            builder.RegisterType<LorrelinLicenseManagerWithCache>()
                .As<ILorrelinLicenseManagerWithCache>()
                .InstancePerLifetimeScope();

            // The module's own assembly is scanned, so handlers defined next to this module are
            // picked up by RegisterActionHandlers.
            var assembly = GetType().Assembly;
            builder.RegisterActionHandlers(assembly);
        }
    }
}
