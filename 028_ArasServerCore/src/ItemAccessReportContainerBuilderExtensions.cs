/*
 * Configures the Autofac container for the item access report: the generator, the section-builder
 * factory, the concrete section builders, and the SQL queries and SQL generator used for
 * derived-relationship DAC data. Several constructors take more than one parameter of the same
 * interface type. Those parameters are bound by name to a specific concrete builder resolved from
 * the container. The concrete builders are registered as themselves rather than as the interface,
 * which lets each named binding pick its exact type.
 */
using Autofac;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
  internal static class ItemAccessReportContainerBuilderExtensions
  {
    internal static void RegisterItemAccessReportDependencies(this ContainerBuilder containerBuilder)
    {
      //ItemAccessReportSectionBuilders
      containerBuilder.RegisterType<ItemAccessReportSectionBuilderFactory>()
        .As<IItemAccessReportSectionBuilderFactory>()
        .WithParameter((pi, ctx) => pi.Name == "itemSectionBuilder", (pi, ctx) => ctx.Resolve<ItemSectionBuilder>())
        .WithParameter((pi, ctx) => pi.Name == "activePermissionSectionBuilder", (pi, ctx) => ctx.Resolve<ActivePermissionSectionBuilder>())
        .WithParameter((pi, ctx) => pi.Name == "activeMacPolicySectionBuilder", (pi, ctx) => ctx.Resolve<ActiveMacPolicySectionBuilder>())
        .WithParameter((pi, ctx) => pi.Name == "activeDacPermissionsSectionBuilder", (pi, ctx) => ctx.Resolve<ActiveDacPermissionsBuilder>())
        .WithParameter((pi, ctx) => pi.Name == "itemMethodSectionBuilder", (pi, ctx) => ctx.Resolve<ItemMethodSectionBuilder>())
        .WithParameter((pi, ctx) => pi.Name == "srcAccessInEffectSectionBuilder", (pi, ctx) => ctx.Resolve<SrcAccessInEffectSectionBuilder>());
      
      // Its constructor receives the active-permission builder through the same name-based
      // binding.
      containerBuilder.RegisterType<ActiveDacPermissionsBuilder>()
        .WithParameter((pi, ctx) => pi.Name == "activePermissionSectionBuilder", (pi, ctx) => ctx.Resolve<ActivePermissionSectionBuilder>());

      containerBuilder.RegisterType<ActivePermissionSectionBuilder>()
      .WithParameter((pi, ctx) => pi.Name == "regularAccessSectionBuilder", (pi, ctx) => ctx.Resolve<RegularAccessSectionBuilder>())
      .WithParameter((pi, ctx) => pi.Name == "teamAccessSectionBuilder", (pi, ctx) => ctx.Resolve<TeamAccessSectionBuilder>());

      //ItemAccessReportGenerator
      containerBuilder.RegisterType<ItemAccessReportGenerator>()
        .As<IItemAccessReportGenerator>();

      // These self registrations are what the name-based bindings above resolve. With Autofac's
      // default lifetime, each resolve yields a new instance, so builders injected into different
      // consumers do not share their stored section state.
      containerBuilder.RegisterType<ItemSectionBuilder>();
      containerBuilder.RegisterType<ActiveMacPolicySectionBuilder>();
      containerBuilder.RegisterType<SrcAccessInEffectSectionBuilder>();
      containerBuilder.RegisterType<RegularAccessSectionBuilder>();
      containerBuilder.RegisterType<TeamAccessSectionBuilder>();

      //SqlGetPersistentActiveDacUniDrInfoByDestinationIdQuery
      containerBuilder.RegisterType<SqlGetPersistentActiveDacUniDrInfoByDestinationIdQuery>()
        .As<IQuery<GetPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>>>();
      
      //SqlGetNonPersistentActiveDacUniDrInfoByDestinationIdQuery
      containerBuilder.RegisterType<SqlGetNonPersistentActiveDacUniDrInfoByDestinationIdQuery>()
        .As<IQuery<GetNonPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>>>();

      //NonPersistingDerivedRelationshipSqlGenerator
      containerBuilder.RegisterType<NonPersistingDerivedRelationshipSqlGenerator>()
        .As<INonPersistingDerivedRelationshipSqlGenerator>();

      //SqlGetAppliedDacPermissionInfoQuery
      containerBuilder.RegisterType<SqlGetAppliedDacPermissionInfoQuery>()
        .As<IQuery<GetAppliedDacPermissionInfoContext, IEnumerable<AppliedDacPermissionInfo>>>();

      containerBuilder.RegisterType<ItemMethodSectionBuilder>();

    }
  }
}
