/*
 * Autofac module that registers the query builder services, each shared within a lifetime scope.
 * It also registers the cache dependencies found in this assembly, and every IInternalMethod type
 * in the assembly as itself.
 */
using Aras.QueryBuilder.Api;
using Aras.QueryBuilder.DataModel;
using Aras.QueryBuilder.GetItemProxy;
using Aras.Server.Core;
using Aras.Server.Core.QueryBuilder;
using Autofac;

#nullable enable
namespace Aras.QueryBuilder.DependencyInjection
{
	internal class QueryBuilderModule: Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterCacheDependencies(GetType().Assembly);

			builder.RegisterType<ServerCoreObjects>()
				.InstancePerLifetimeScope();

			builder.RegisterType<QueryExecutorCreator>()
				.As<IQueryExecutorCreator<QueryBuilderNode>>()
				.InstancePerLifetimeScope();

			// The QueryBuilder constructor needs an IServerConnection, so one must be resolvable
			// from the container.
			builder.RegisterType<Api.QueryBuilder>()
				.As<IQueryBuilder>()
				.InstancePerLifetimeScope();

			builder.RegisterType<PropertyInfoPropertiesProvider>()
				.As<IPropertiesProvider>()
				.InstancePerLifetimeScope();

			builder.RegisterType<QueryDefinitionParser>()
				.As<IQueryDefinitionParser>()
				.InstancePerLifetimeScope();

			// The query builder's server methods (qry_ExecuteQueryDefinition), which the internal
			// methods factory makes by their type.
			builder.RegisterAssemblyTypes(GetType().Assembly)
				.AssignableTo<IInternalMethod>()
				.AsSelf();
		}
	}
}
