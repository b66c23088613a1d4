/*
 * Registers the mandatory access control services in an Autofac container: policy queries,
 * condition parsing, expression visitors and SQL generators for item attributes. Most types are
 * registered against a single interface. Where a constructor needs an Innovator, a parser or a SQL
 * generator, WithParameter builds a fresh one at resolve time from the container's server
 * connection and caches. No lifetime is set, so Autofac's default of a new instance per dependency
 * applies.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl;
using Aras.Server.Core.AccessControl.FetchPermissions;
using Aras.Server.Core.AccessControl.FetchPermissions.Mac.ItemAttributes;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Mandatory.Validation;
using Aras.Server.Core.InternalMethods.AccessControl.Mandatory;
using Autofac;

namespace Aras.Server.Core
{
  internal static class MacContainerBuilderExtensions
  {
    internal static void RegisterMacDependencies(this ContainerBuilder containerBuilder)
    {
      containerBuilder.RegisterType<AttrDefinitionQueryDepthLimitProvider>()
        .As<IAttrDefinitionQueryDepthLimitProvider>();

      containerBuilder.RegisterType<ItemAttributeDefinitionDrImplementationQueryValidator>()
        .As<IItemAttributeDefinitionDrImplementationQueryValidator>();

      // Registered as its own type, so consumers ask for AttributeDefinitionValidation directly.
      // Its IImplementationQueryParser parameter gets a new parser over a new Innovator, with a
      // MacPolicyPropertiesProvider built from the property, extended-property and permission
      // caches.
      containerBuilder.RegisterType<AttributeDefinitionValidation>()
        .WithParameter((pi, ctx) => pi.ParameterType == typeof(IImplementationQueryParser),
          (pi, ctx) => new ImplementationQueryParser(
            new Innovator(ctx.Resolve<IServerConnection>()),
            new MacPolicyPropertiesProvider(
              ctx.Resolve<ICacheProperties>(),
              ctx.Resolve<IXProperties>(),
              ctx.Resolve<ICachePermissions>()))
        );

      // Backs the IQuery keyed by FindMacPoliciesByStateContext, which
      // ActiveMacPolicySectionBuilder takes in its constructor.
      containerBuilder.RegisterType<SqlFindMacPoliciesByStateQuery>()
        .As<IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>>>();

      containerBuilder.RegisterType<SqlFindActiveMacPoliciesWithDiscoverAndGetConditionsQuery>()
        .As<IQuery<
          FindActiveMacPoliciesWithDiscoverAndGetConditionsContext,
          IReadOnlyCollection<MacPolicy>>>();

      containerBuilder.RegisterType<ItemPropertiesExpressionVisitorCreator>()
        .As<IItemPropertiesExpressionVisitorCreator>();

      containerBuilder.RegisterType<MacPolicyPropertiesCollector>()
        .As<IMacPolicyPropertiesCollector>();

      containerBuilder.RegisterType<MacCsharpExpressionVisitorCreator>()
        .As<IMacCsharpExpressionVisitorCreator>();

      containerBuilder.RegisterType<MacPolicyLambdasCollector>()
        .As<IMacPolicyLambdasCollector>();

      // Only the Innovator parameter is supplied here. Any other constructor parameters are
      // resolved from the container as usual.
      containerBuilder.RegisterType<MacConditionParser>()
        .As<IMacConditionParser>()
        .WithParameter((pi, ctx) => pi.ParameterType == typeof(Innovator), (pi, ctx) => new Innovator(ctx.Resolve<IServerConnection>()));

      containerBuilder.RegisterType<MacCurrentUserPropertiesQuery>()
        .As<IQuery<MacCurrentUserPropertiesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>>();

      // Three constructor parameters are matched by exact type. They are a
      // DerivedRelationshipSqlGenerator built from the item-type, property and error caches, an
      // Innovator, and a QueryDefinitionParser with EnableQueryItemsXPathOnQueryItemProcessing
      // turned on. That parser's provider is built the same way as the one for
      // AttributeDefinitionValidation, but as a separate instance.
      containerBuilder.RegisterType<UserIdItemIdItemAttributeSqlGenerator>()
        .As<IUserIdItemIdItemAttributeSqlGenerator>()
        .WithParameter((pi, ctx) => pi.ParameterType == typeof(DerivedRelationshipSqlGenerator),
          (pi, ctx) => new DerivedRelationshipSqlGenerator(ctx.Resolve<ICacheItemType>(), ctx.Resolve<ICacheProperties>(), ctx.Resolve<IErrorLookup>()))
        .WithParameter((pi, ctx) => pi.ParameterType == typeof(Innovator),
          (pi, ctx) => new Innovator(ctx.Resolve<IServerConnection>()))
        .WithParameter((pi, ctx) => pi.ParameterType == typeof(QueryDefinitionParser),
          (pi, ctx) => new QueryDefinitionParser(new MacPolicyPropertiesProvider(
            ctx.Resolve<ICacheProperties>(),
            ctx.Resolve<IXProperties>(),
            ctx.Resolve<ICachePermissions>())) {EnableQueryItemsXPathOnQueryItemProcessing = true});

      containerBuilder.RegisterType<MacCurrentUserItemAttributesQuery>()
        .As<IQuery<MacCurrentUserItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>>();

      containerBuilder.RegisterType<MacCurrentItemAttributesQuery>()
        .As<IQuery<MacCurrentItemAttributesQueryContext, IReadOnlyDictionary<string, IReadOnlyDictionary<string, object>>>>();
      
      containerBuilder.RegisterType<SqlHasUserVisibilityPolicyAccessQuery>()
        .As<IQuery<HasUserVisibilityPolicyAccessContext, IDictionary<string, ISet<string>>>>();

      // Registered only as its concrete type, so it can be resolved by class but not through an
      // interface.
      containerBuilder.RegisterType<ValidateCSharpSupportedMacConditionEntitiesVisitor>();

      containerBuilder.RegisterType<XPropertyExpressionHandler>()
        .As<IXPropertyExpressionHandler>();

      containerBuilder.RegisterType<ExpressionTypeConverter>()
        .As<IExpressionTypeConverter>();

      containerBuilder.RegisterType<CSharpMethodCallExpressionGenerator>()
        .As<ICSharpMethodCallExpressionGenerator>();

      containerBuilder.RegisterType<QueryItemToItemTypeConverter>()
        .As<IQueryItemToItemTypeConverter>();
    }
  }
}
