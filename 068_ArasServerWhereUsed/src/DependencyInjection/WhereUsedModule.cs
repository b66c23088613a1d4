/*
 * Registers the where-used services with Autofac: action handlers and cache dependencies are
 * scanned from this module's own assembly, SOAP and item actions from the assembly holding
 * GetAffectedItems, and QueryDataInfoFactory serves IQueryDataInfoFactory.
 */
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.GetItem.QueryDataInfo;
using Aras.Server.WhereUsed.Abstractions.Internal;
using Autofac;

namespace Aras.Server.WhereUsed.DependencyInjection
{
    internal sealed class WhereUsedModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var implementationAssembly = GetType().Assembly;
            // Any type in the abstractions assembly would do here; only its Assembly is used.
            var whereUsedAbstractionsAssembly = typeof(GetAffectedItems).Assembly;

            builder.RegisterActionHandlers(implementationAssembly);
            builder.RegisterCacheDependencies(implementationAssembly);
            builder.RegisterSoapActions(whereUsedAbstractionsAssembly);
            builder.RegisterItemActions(whereUsedAbstractionsAssembly);
            builder.RegisterType<QueryDataInfoFactory>().As<IQueryDataInfoFactory>();
        }
    }
}
