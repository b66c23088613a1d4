/*
 * Autofac module that registers the metadata cache services and the RabbitMQ messaging pieces. The
 * cache classes get one instance per lifetime scope, so each scope has its own cache objects. The
 * dependency registry, messenger factory, connection factory provider, invalidation connection
 * factory and server config provider are single instances shared by the whole container.
 */
using Autofac;

namespace Aras.Server.Core
{
    internal class MetadataCacheModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var asm = this.GetType().Assembly;

            // Passes this assembly to RegisterCacheDependencies; CacheDependency attributes such
            // as those on CacheRelationshipType are declared in this assembly.
            CacheDependenciesExtensions.RegisterCacheDependencies(builder, asm);

            builder.RegisterType<CacheRelationshipType>()
                   .As<ICacheRelationshipType>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<CacheItemType>()
                   .As<ICacheItemType>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<CacheDependencies>()
                   .As<ICacheDependencies>()
                   .SingleInstance();

            builder.RegisterType<CacheManager>()
                   .As<ICacheManager>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<CacheInvalidationBrokerFactory>()
                   .As<ICacheInvalidationBrokerFactory>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<BaseCache>()
                   .As<IBaseCache>()
                   .InstancePerLifetimeScope();

            builder.RegisterType<Cache>()
                   .As<ICache>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<RabbitMQBroker.RabbitMQMessengerFactory>()
                   .As<IMessengerFactory>()
                   .SingleInstance();

            builder.RegisterType<RabbitMQBroker.RabbitMQConnectionFactoryProvider>()
                   .As<RabbitMQBroker.IRabbitMQConnectionFactoryProvider>()
                   .SingleInstance();

            // As a single instance, this factory keeps one producer and one consumer RabbitMQ
            // connection for the whole container, and Autofac disposes it with the container.
            builder.RegisterType<RabbitMQBroker.RabbitMQCacheInvalidationConnectionFactory>()
                   .As<RabbitMQBroker.ICacheInvalidationConnectionFactory>()
                   .SingleInstance();

            builder.RegisterType<Configuration.InnovatorServerConfigProvider>()
                   .As<Configuration.IInnovatorServerConfigProvider>()
                   .SingleInstance();
        }
    }
}
