/*
 * Registers the access control services with Autofac. It first adds the MAC and
 * access-control-cache registrations, then maps concrete classes to their interfaces and query
 * types. These include the fetch-permissions pipeline, user identity and index loading, the MAC
 * policy/user cache and the X-class, X-property and item-property queries. Query services are
 * registered as closed IQuery<TContext, TResult> types, so a consumer resolves them only by
 * requesting exactly the same context and result type.
 */
using Autofac;
using Aras.Server.Core.AccessControl.Cache;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl
{
    internal static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Extension entry point; the calls below add to the given builder and build nothing
        /// themselves.
        /// </summary>
        internal static void RegisterAccessControlDependencies(this Autofac.ContainerBuilder containerBuilder)
        {
            // Runs before the registrations below; in Autofac a later registration of the same
            // service becomes the default, so any overlapping service added by these helpers is
            // overridden here.
            containerBuilder.RegisterMacDependencies();
            containerBuilder.RegisterAccessControlCacheDependencies();

            // The result type must match exactly, here List<DerivedRelationshipInfo>; a consumer
            // asking for another collection interface would not resolve this registration.
            containerBuilder.RegisterType<SqlDerivedRelationshipInfoUnderDomainAccessControlQuery>()
            .As<IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, System.Collections.Generic.List<DerivedRelationshipInfo>>>();

            // Registers the nested factory rather than the builder, so consumers create builders
            // through the factory interface.
            containerBuilder.RegisterType<RevertedSecuredFunctionSqlBuilder.RevertedSecuredFunctionSqlBuilderFactory>()
                .As<RevertedSecuredFunctionSqlBuilder.IRevertedSecuredFunctionSqlBuilderFactory>();

            containerBuilder.RegisterType<FetchPermissions.FetchPermissions>()
                    .As<FetchPermissions.IFetchPermissions>();

            containerBuilder.RegisterType<FetchPermissions.FetchPermissionsInternalFactory>()
                  .As<FetchPermissions.IFetchPermissionsInternalFactory>();

            containerBuilder.RegisterType<FetchPermissions.ItemTypeItemIdByFileIdSqlBuilder>()
                   .As<FetchPermissions.IItemTypeItemIdByFileIdSqlBuilder>();

            containerBuilder.RegisterType<FetchPermissions.ItemTypeItemIdByFileRepresentationIdSqlBuilder>()
                   .As<FetchPermissions.IItemTypeItemIdByFileRepresentationIdSqlBuilder>();

            // The registrations from here on give no lifetime, so Autofac's default applies and
            // each resolve creates a new instance.
            containerBuilder.RegisterType<SecurityPermissionsWrapper>().As<ISecurityPermissionsWrapper>();

            containerBuilder.RegisterType<UserIdentityLoader>().As<IUserIdentityLoader>();
            containerBuilder.RegisterType<UserIndexLoader>().As<IUserIndexLoader>();
            containerBuilder.RegisterType<UserIndexProvider>().As<IUserIndexProvider>();
            containerBuilder.RegisterType<UserIdentityProvider>().As<IUserIdentityProvider>();
            containerBuilder.RegisterType<UserIdentityCache>().As<IUserIdentityCache>();

            // Each resolve gives a fresh cache object with an empty field. The snapshot itself is
            // shared through IAccessControlCache, so a new instance reuses an already stored
            // snapshot.
            containerBuilder.RegisterType<ActiveMacPoliciesWithUsersCache>()
                .As<IActiveMacPoliciesWithUsersCache>();

            containerBuilder.RegisterType<FetchPermissions.Mac.MacHandler>()
               .As<FetchPermissions.Mac.IMacHandler>();

            // The closed query types registered from here on must match the constructor parameters
            // that request them type for type, including IDictionary versus IReadOnlyDictionary in
            // the result.
            containerBuilder.RegisterType<FetchPermissions.Mac.XClassifications.FetchXClassClassifications>()
                .As<IQuery<
                    FetchPermissions.Mac.XClassifications.XClassClassificationsByItemIdQueryContext,
                    System.Collections.Generic.IDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, bool>>
                    >>();

            containerBuilder.RegisterType<FetchPermissions.Mac.XClassifications.FetchXClassClassificationsSqlGenerator>()
                .As< FetchPermissions.Mac.XClassifications.IFetchXClassClassificationsSqlGenerator>();

            containerBuilder.RegisterType<FetchPermissions.Mac.XDefined.FetchXPropertyDefined>()
                .As<IQuery<FetchPermissions.Mac.XDefined.XPropertyDefinedByItemIdQueryContext,
                    System.Collections.Generic.IDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, bool>>
                    >>();

            containerBuilder.RegisterType<FetchPermissions.Mac.XDefined.FetchXPropertyDefinedSqlGenerator>()
                .As<FetchPermissions.Mac.XDefined.IFetchXPropertyDefinedSqlGenerator>();

            // ActiveMacPoliciesWithUsersCache requests IQuery<XCurrentUserQueryContext,
            // IDictionary<string, MacCurrentUser>>, and that request resolves to this
            // registration.
            containerBuilder.RegisterType<FetchPermissions.Mac.XCurrentUser.XCurrentUserDataQuery>()
                .As<IQuery<FetchPermissions.Mac.XCurrentUser.XCurrentUserQueryContext,
                    System.Collections.Generic.IDictionary<string, MacCurrentUser>
                    >>();

            containerBuilder.RegisterType<FetchPermissions.SrcAccess.ItemsSourceTypeQuery>()
                .As<IQuery<FetchPermissions.SrcAccess.ItemsSourceTypeQueryContext, System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.ISet<string>>>>();

            containerBuilder.RegisterType<FetchPermissions.Mac.ItemProperties.MacCurrentItemPropertiesQuery>()
                .As<IQuery<FetchPermissions.Mac.ItemProperties.MacCurrentItemPropertiesQueryContext,
                    System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, object>>
                    >>();

            containerBuilder.RegisterType<FetchPermissions.Mac.XProperty.FetchXPropertiesByItemId>()
                .As<IQuery<FetchPermissions.Mac.XProperty.XPropertiesByItemIdQueryContext,
                    System.Collections.Generic.IDictionary<string, System.Collections.Generic.IReadOnlyDictionary<string, object>>
                    >>();

            containerBuilder.RegisterType<FetchPermissions.Mac.XProperty.XPropertiesSqlGenerator>()
                .As<FetchPermissions.Mac.XProperty.IXPropertiesSqlGenerator>();

            // The GetUsersWithAccessToItems classes are registered AsSelf, so they resolve only by
            // their concrete type, with a new instance on each resolve.
            containerBuilder.RegisterType<PermissionsImplementation.GetUsersWithAccessToItems.Query>()
               .AsSelf()
               .InstancePerDependency();

            containerBuilder.RegisterType<PermissionsImplementation.GetUsersWithAccessToItems.Validate>()
               .AsSelf()
               .InstancePerDependency();

            containerBuilder.RegisterType<PermissionsImplementation.GetUsersWithAccessToItems.ValidateCacheSettings>()
               .AsSelf()
               .InstancePerDependency();
        }
    }
}
