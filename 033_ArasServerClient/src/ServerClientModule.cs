/*
 * Registers this assembly's services with Autofac. The four cache services live once per lifetime
 * scope, while the server info provider, version config and statistics manager are single
 * instances. The module also scans this assembly for cache dependencies, SOAP actions and action
 * handlers, and it scans the assembly that holds PopulateRelationshipsTables for item actions and
 * SOAP actions.
 */
using Aras.Mediator.Autofac;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Autofac;

namespace Aras.Server.Client
{
    internal sealed class ServerClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var asm = GetType().Assembly;
            builder.RegisterCacheDependencies(asm);
            // These lookups share one instance per lifetime scope, together with the scoped cache
            // they read.
            builder.RegisterType<CacheDates>().As<ICacheDates>().InstancePerLifetimeScope();
            builder.RegisterType<CacheForm>().As<ICacheForm>().InstancePerLifetimeScope();
            builder.RegisterType<CacheClientMethods>().As<ICacheClientMethods>().InstancePerLifetimeScope();
            builder.RegisterType<CacheList>().As<ICacheList>().InstancePerLifetimeScope();
            // These three types are built once for the whole container.
            builder.RegisterType<ServerInfoProvider>().As<IServerInfoProvider>().SingleInstance();
            builder.RegisterType<VersionConfig>().As<IVersionConfig>().SingleInstance();
            builder.RegisterType<StatisticsManager>().As<Core.Statistics.IStatisticsManager>().SingleInstance();
            builder.RegisterSoapActions(asm);
            builder.RegisterActionHandlers(asm);

            // The second assembly is found through a type it contains.
            var abstractionsAsm = typeof(PopulateRelationshipsTables).Assembly;
            builder.RegisterItemActions(abstractionsAsm);
            builder.RegisterSoapActions(abstractionsAsm);
        }
    }
}
