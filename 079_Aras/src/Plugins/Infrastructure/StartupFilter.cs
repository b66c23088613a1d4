using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using System;

namespace Aras.Plugins.Infrastructure
{
  /// <summary>
  ///   Adapt a lambda to an IStartupFilter
  /// </summary>
  public class StartupFilter : IStartupFilter
  {
    /// <summary>
    /// Receives the next configure step and must return an action that calls it, or setup
    /// registered after this filter never runs.
    /// </summary>
    private readonly Func<Action<IApplicationBuilder>, Action<IApplicationBuilder>> _configueAction;

    /// <summary>
    ///   Construct a StartupConfiguration with a lambda expression
    /// </summary>
    /// <param name="configueAction">
    ///   The lambda Acion to call in Configure interface implementation
    /// </param>
    [CLSCompliant(false)]
    public StartupFilter(Func<Action<IApplicationBuilder>, Action<IApplicationBuilder>> configueAction)
        => _configueAction = configueAction;
    /// <summary>
    ///   Implementation of the IStartupFilter interface
    /// </summary>
    /// <param name="next">
    ///   The next webhost pipeline entry starter
    /// </param>
    [CLSCompliant(false)]
    public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => _configueAction(next);
  }
}
