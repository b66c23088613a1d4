/*
 * Registers the sequence service and wires up this assembly's SOAP actions and their handlers in
 * the Autofac container, so that a GetNextSequence request reaches the sequence logic.
 */
namespace Aras.Server.Sequence.DependencyInjection
{
    using Autofac;

    using Core;
    using Core.Abstractions.Internal;

    using Mediator.Autofac;

    using SoapActions;

    using ISequence = Core.Abstractions.Internal.ISequence;

    internal sealed class SequenceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var assembly = GetType().Assembly;

            // One Sequence instance is shared within each lifetime scope and is handed to every
            // ISequence consumer in that scope.
            builder.RegisterType<Sequence>()
                .As<ISequence>()
                .InstancePerLifetimeScope();

            builder.RegisterSoapActions(assembly);
            builder.RegisterActionHandlers(assembly);
        }
    }
}
