/*
 * Registers the conversion services with Autofac: three sender, processor and client types map to
 * their interfaces with the default per-dependency lifetime, action handlers are registered from
 * this assembly, and the connection factory is shared within each lifetime scope.
 */
using System.Reflection;

using Aras.Mediator.Autofac;
using Aras.Server.Conversion.Activities;
using Aras.Server.Conversion.Activities.StandardConverter;

using Autofac;

namespace Aras.Server.Conversion.DependencyInjection
{
    internal sealed class ConversionModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly conversionAssembly = GetType().Assembly;

            builder.RegisterType<ConversionServerSender>().As<IConversionServerSender>();
            builder.RegisterType<HandleConversionResultProcessor>().As<IHandleConversionResultProcessor>();
            builder.RegisterType<Activities.AgentService.AgentClient>().As<Activities.AgentService.IAgentClient>();
            
            // The assembly passed here is the one that contains this module.
            builder.RegisterActionHandlers(conversionAssembly);
            builder.RegisterType<UtcHttpServerConnectionFactory>().As<IUtcHttpServerConnectionFactory>().InstancePerLifetimeScope();
        }
    }
}
