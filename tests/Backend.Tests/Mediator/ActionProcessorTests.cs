/*
 * Checks mediator wiring on Autofac. Registering the processor and the handlers found in this
 * assembly lets Process route Add to AddHandler and return its sum. An action with no registered
 * handler fails at resolution with an exception that names the action.
 */
using System;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Autofac;
using Autofac.Core.Registration;
using Xunit;

namespace Backend.Tests.Mediator;

public sealed record Add(int Left, int Right) : IAction<int>;

public sealed record Unhandled : IAction;

public sealed class AddHandler : IActionHandler<Add, int>
{
    /// <summary>
    /// Add(2, 3) returns 2 + 3 = 5.
    /// </summary>
    public int Invoke(Add action) => action.Left + action.Right;
}

public class ActionProcessorTests
{
    private static IActionProcessor BuildProcessor()
    {
        var builder = new ContainerBuilder();
        builder.RegisterActionProcessor();
        builder.RegisterActionHandlers(typeof(ActionProcessorTests).Assembly);
        // Each test builds a fresh container, so no registration or resolved instance is shared
        // between tests.
        return builder.Build().Resolve<IActionProcessor>();
    }

    [Fact]
    public void ActionReachesItsHandlerAndReturnsItsResult()
    {
        Assert.Equal(5, BuildProcessor().Process(new Add(2, 3)));
    }

    [Fact]
    public void ActionWithNoHandlerFailsToResolveOne()
    {
        // No handler for Unhandled exists in the scanned assembly, so resolution fails and the
        // message names the action type.
        var error = Assert.Throws<ComponentNotRegisteredException>(() => BuildProcessor().Process(new Unhandled()));
        Assert.Contains(nameof(Unhandled), error.Message);
    }
}
