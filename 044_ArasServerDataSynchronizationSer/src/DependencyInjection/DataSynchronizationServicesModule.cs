/*
 * Autofac module that hands its own assembly to RegisterActionHandlers and RegisterItemActions, so
 * the handler and item-action types declared here get registered with the container.
 */
using System.Reflection;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Autofac;
using Module = Autofac.Module;

namespace Aras.Server.DataSynchronizationServices.DependencyInjection
{
    internal sealed class DataSynchronizationServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly assembly = GetType().Assembly;
            builder.RegisterActionHandlers(assembly);
            builder.RegisterItemActions(assembly);
        }
    }
}
