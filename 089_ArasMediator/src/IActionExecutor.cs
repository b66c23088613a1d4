/*
 * Defines one link of the processing chain in four forms matching ActionProcessor's pipelines;
 * each method receives the action and a delegate for the next executor, which is null for the
 * innermost one.
 */
namespace Aras.Mediator;

public interface IActionExecutor
{
    void Execute<TAction>(TAction action, Action<TAction> nextExecutor) where TAction : IAction;
    TResult Execute<TAction, TResult>(TAction action, Func<TAction, TResult> nextExecutor) where TAction : IAction<TResult>;
    Task ExecuteAsync<TAction>(TAction action, Func<TAction, CancellationToken, Task> nextExecutor, CancellationToken cancellationToken) where TAction : IAction;
    Task<TResult> ExecuteAsync<TAction, TResult>(TAction action, Func<TAction, CancellationToken, Task<TResult>> nextExecutor, CancellationToken cancellationToken) where TAction : IAction<TResult>;
}
