/*
 * Registers with Autofac the action handlers found by scanning the assembly that contains this
 * module.
 */
using System.Reflection;
using Autofac;
using Aras.Mediator.Autofac;

namespace Aras.Server.ConflictDetection.DependencyInjection;

internal sealed class ConflictDetectionModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        Assembly assembly = GetType().Assembly;
        builder.RegisterActionHandlers(assembly);
    }
}
