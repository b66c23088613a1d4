/*
 * Fluent helper returned by RegisterActionProcessor: each WithExecutor call adds another
 * IActionExecutor registration to the same container builder and returns itself for chaining.
 */
using Autofac;

namespace Aras.Mediator.Autofac;

internal sealed class ActionProcessorRegistrationBuilder : IActionProcessorRegistrationBuilder
{
    private readonly ContainerBuilder _containerBuilder;

    internal ActionProcessorRegistrationBuilder(ContainerBuilder containerBuilder)
    {
        _containerBuilder = containerBuilder;
    }

    public IActionProcessorRegistrationBuilder WithExecutor<T>() where T : IActionExecutor
    {
        _containerBuilder.RegisterType<T>().As<IActionExecutor>();
        return this;
    }
}
