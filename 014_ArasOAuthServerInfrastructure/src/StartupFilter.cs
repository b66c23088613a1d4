using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace Aras.OAuth.Server.Infrastructure;

/// <summary>
/// An <see cref="IStartupFilter"/> that runs plugin filter actions before the startup class' Configure 
/// middleware components.
/// </summary>
public class StartupFilter : IStartupFilter
{
    private readonly Func<Action<IApplicationBuilder>, Action<IApplicationBuilder>> _configueAction;

    /// <summary>
    /// Initializes a new <see cref="StartupFilter"/>.
    /// </summary>
    /// <param name="configueAction">The action to run before all middlewares configured in Startup.Configure.</param>
    [CLSCompliant(false)]
    public StartupFilter(Func<Action<IApplicationBuilder>, Action<IApplicationBuilder>> configueAction)
    {
        // Not checked for null; a null action fails only when Configure runs.
        _configueAction = configueAction;
    }

    /// <summary>
    /// Wraps the next configure callback with the configured action.
    /// </summary>
    /// <param name="next">The next configure call in the Startup process.</param>
    /// <returns>The configure callback to use during startup.</returns>
    [CLSCompliant(false)]
    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next)
    {
        // The action receives next and must call it inside the delegate it returns, or
        // Startup.Configure middleware is never registered.
        return _configueAction.Invoke(next);
    }
}
