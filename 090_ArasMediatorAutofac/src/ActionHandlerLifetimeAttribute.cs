using System;

namespace Aras.Mediator.Autofac;

/// <summary>
///     Specifies the lifetime of an Action Handler when registered in Autofac container using
///     <see cref="ContainerBuilderActionProcessingExtensions.RegisterActionHandlers" /> method.
///     By default Action Handlers registered with "per Action Call" lifetime. However, it is possible to set one of three
///     possible lifetimes: <see cref="ActionHandlerLifetime.PerActionCall" />, <see cref="ActionHandlerLifetime.Scoped" />,
///     or <see cref="ActionHandlerLifetime.Singleton" />.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ActionHandlerLifetimeAttribute : Attribute
{
    /// <summary>
    /// Read during handler registration; a handler class without this attribute gets PerActionCall.
    /// </summary>
    public ActionHandlerLifetime Lifetime { get; }

    /// <summary>
    /// Inherited is false, so a derived handler class does not take the lifetime of its base class.
    /// </summary>
    public ActionHandlerLifetimeAttribute(ActionHandlerLifetime lifetime)
    {
        Lifetime = lifetime;
    }
}
