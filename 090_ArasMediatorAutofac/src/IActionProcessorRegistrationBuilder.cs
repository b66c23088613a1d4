/*
 * Fluent hook for adding extra action executors after RegisterActionProcessor.
 */
namespace Aras.Mediator.Autofac;

public interface IActionProcessorRegistrationBuilder
{
    IActionProcessorRegistrationBuilder WithExecutor<T>() where T : IActionExecutor;
}
