using Aras.DerivedRelationships.Cache;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Autofac;

namespace Aras.DerivedRelationships.DependencyInjection;

/// <summary>
/// Registers the derived relationships in the server: the families' caches, the action handlers,
/// and the change tracker that the request's change tracking and the SOAP action processor ask
/// for, made once per request by the tracker creator.
/// </summary>
internal class DerivedRelationshipsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterCacheDependencies(GetType().Assembly);
        builder.RegisterActionHandlers(GetType().Assembly);

        builder.RegisterType<CacheRelationshipFamily>().As<ICacheRelationshipFamily>().InstancePerLifetimeScope();
        builder.RegisterType<RelationshipFamilyEventHandlerCache>().As<ICacheRelationshipFamilyEventHandler>().InstancePerLifetimeScope();
        builder.RegisterType<QueryItemCache>().As<ICacheQueryItem>().InstancePerLifetimeScope();
        builder.RegisterType<FamilyElementQueryItemCache>().As<ICacheFamilyElementQueryItem>().InstancePerLifetimeScope();
        builder.RegisterType<FamilyElementCache>().As<ICacheFamilyElement>().InstancePerLifetimeScope();

        builder.RegisterType<ChangeTrackerCreator>().As<IDerivedRelationshipsChangeTrackerCreator>().InstancePerLifetimeScope();
        builder.Register(context => context.Resolve<IDerivedRelationshipsChangeTrackerCreator>().CreateChangeTracker())
            .As<IDerivedRelationshipsChangeTracker>()
            .As<Server.Core.Abstractions.Internal.IDerivedRelationshipsChangeTracker>()
            .InstancePerLifetimeScope();
    }
}
