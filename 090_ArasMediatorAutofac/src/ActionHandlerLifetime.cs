namespace Aras.Mediator.Autofac;

/// <summary>
///     Possible action handlers lifetimes.
/// </summary>
public enum ActionHandlerLifetime
{
    /// <summary>
    ///     Specifies that same instance of action handler is used during single action procession only, so each time action is
    ///     executed a new handler instance is resolved. This is the default lifetime for action handlers registered by
    ///     <see cref="ContainerBuilderActionProcessingExtensions.RegisterActionHandlers" /> method.
    /// </summary>
    PerActionCall = 0,

    /// <summary>
    ///     Specifies that same instance of action handler is used in scope of current lifetime scope.
    /// </summary>
    Scoped = 1,

    /// <summary>
    ///     Specifies that single instance of action handler is used by all action pipelines.
    /// </summary>
    Singleton = 2
}
