/*
 * Declares handlers for a single action type, sync or async, with or without a result; the
 * IAction<TResult> constraint ties the result type to the action.
 */
namespace Aras.Mediator;

public interface IActionHandlerAsync<TAction> where TAction : IAction
{
    Task InvokeAsync(TAction action, CancellationToken cancellationToken);
}

public interface IActionHandlerAsync<TAction, TResult> where TAction : IAction<TResult>
{
    Task<TResult> InvokeAsync(TAction action, CancellationToken cancellationToken);
}

public interface IActionHandler<TAction> where TAction : IAction
{
    void Invoke(TAction action);
}

public interface IActionHandler<TAction, TResult> where TAction : IAction<TResult>
{
    TResult Invoke(TAction action);
}
