/*
 * Registers the enterprise search and file type caches with Autofac, one instance per lifetime
 * scope, then passes this module's own assembly to the cache dependency and SOAP action
 * registration extensions.
 */
using System.Reflection;
using Autofac;
using Aras.Server.Core;

namespace Aras.Server.EnterpriseSearch.DependencyInjection
{
    internal sealed class ArasServerEnterpriseSearchModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly extensionAssembly = GetType().Assembly;

            builder.RegisterType<CacheEnterpriseSearch>().As<ICacheEnterpriseSearch>().InstancePerLifetimeScope();
            builder.RegisterType<CacheFileType>().As<ICacheFileType>().InstancePerLifetimeScope();

            builder.RegisterCacheDependencies(extensionAssembly);
            builder.RegisterSoapActions(extensionAssembly);
        }
    }
}
