/*
 * Registers the InBasket module's Autofac services by passing the assembly holding
 * GetAssignedTasks to RegisterSoapActions and this module's own assembly to
 * RegisterActionHandlers.
 */
using Autofac;
using Aras.Mediator.Autofac;
using Aras.Server.Core;

namespace Aras.Server.InBasket.DependencyInjection
{
    internal sealed class InBasketModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            RegisterAbstractions(builder);
            RegisterImplementations(builder);
        }

        private void RegisterImplementations(ContainerBuilder builder)
        {
            // GetType() resolves to InBasketModule, so the handlers scanned are those in this same
            // assembly.
            var thisAssembly = GetType().Assembly;

            builder.RegisterActionHandlers(thisAssembly);
        }

        private static void RegisterAbstractions(ContainerBuilder builder)
        {
            var contractsAssembly = typeof(Abstractions.Internal.GetAssignedTasks).Assembly;
            builder.RegisterSoapActions(contractsAssembly);
        }
    }
}
