/*
 * Autofac module that registers this assembly's cache dependency declarations and binds
 * CacheEffectivityServices as ICacheEffectivityServices, one instance per lifetime scope.
 */
namespace Aras.Server.EffectivityServices
{
	using System.Reflection;
	using Autofac;
	using Aras.Server.Core;

	internal class EffectiviyServicesModule : Autofac.Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			var assembly = GetType().Assembly;
			builder.RegisterCacheDependencies(assembly);
			builder.RegisterType<CacheEffectivityServices>().As<ICacheEffectivityServices>().InstancePerLifetimeScope();
		}
	}
}
