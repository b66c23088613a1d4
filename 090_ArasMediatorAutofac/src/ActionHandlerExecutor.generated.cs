/*
 * The four Execute overloads form the last step of the action execution pipeline. Each one rejects
 * a non-null next executor. It then resolves, from the injected lifetime scope, the sync or async
 * handler interface closed over the action type (and the result type, where there is one). Finally
 * it invokes that handler and returns its result or task unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Aras.Mediator.Autofac;

internal class ActionHandlerExecutor : IActionExecutor
{
    private readonly ILifetimeScope _lifetimeScope;

    public ActionHandlerExecutor(ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
    }

    public void Execute<TAction>(TAction action, Action<TAction>? nextExecutor)
        where TAction : IAction
    {
        // The check runs before resolution, so a misplaced executor fails with
        // InvalidPipelineException before any handler instance is created.
        CheckNextExecutorIsNull(nextExecutor);
        // Resolve throws Autofac's ComponentNotRegisteredException when no handler for TAction is
        // registered; the handler's lifetime is whatever its registration chose.
        _lifetimeScope.Resolve<IActionHandler<TAction>>().Invoke(action);
    }

    public TResult Execute<TAction, TResult>(TAction action, Func<TAction, TResult>? nextExecutor)
        where TAction : IAction<TResult>
    {
        CheckNextExecutorIsNull(nextExecutor);
        return _lifetimeScope.Resolve<IActionHandler<TAction, TResult>>().Invoke(action);
    }

    public Task ExecuteAsync<TAction>(
        TAction action,
        Func<TAction, CancellationToken, Task>? nextExecutor,
        CancellationToken cancellationToken)
        where TAction : IAction
    {
        CheckNextExecutorIsNull(nextExecutor);
        return _lifetimeScope.Resolve<IActionHandlerAsync<TAction>>().InvokeAsync(action, cancellationToken);
    }

    public Task<TResult> ExecuteAsync<TAction, TResult>(
        TAction action,
        Func<TAction, CancellationToken, Task<TResult>>? nextExecutor,
        CancellationToken cancellationToken)
        where TAction : IAction<TResult>
    {
        CheckNextExecutorIsNull(nextExecutor);
        return _lifetimeScope.Resolve<IActionHandlerAsync<TAction, TResult>>().InvokeAsync(action, cancellationToken);
    }

    /// <summary>
    /// Takes the delegate as object so that one check serves all four overloads.
    /// </summary>
    private static void CheckNextExecutorIsNull(object? nextExecutor)
    {
        if (nextExecutor is not null)
        {
            throw new InvalidPipelineException(
                "ActionHandlerExecutor should be the last action executor in action execution pipeline");
        }
    }
}
