/*
 * Runs actions through a chain of IActionExecutor instances, in sync and async forms, with or
 * without a result. Each Process call looks up a cached generic pipeline by the action's runtime
 * type, creating it by reflection on first use. That pipeline folds the executor list into nested
 * delegates and calls the outermost one with the action cast to its concrete type. The caches are
 * static, so every ActionProcessor instance shares them. The executor list belongs to each
 * instance and must be non-empty at construction.
 */
using System.Collections.Concurrent;

namespace Aras.Mediator;

internal sealed class ActionProcessor : IActionProcessor
{
    /// <summary>
    /// Keyed by concrete action type and filled lazily by GetOrAdd, whose factory may run more than
    /// once under contention, though only one pipeline is kept.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, IActionExecutionPipeline> _actionPipelines = [];
    /// <summary>
    /// Values are IActionExecutionPipeline&lt;TResult&gt; for varying TResult, so they are stored
    /// as object and cast back in the result-returning Process methods.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, object> _funcPipelines = [];

    private readonly IEnumerable<IActionExecutor> _actionExecutors;

    public ActionProcessor(IEnumerable<IActionExecutor> actionExecutors)
    {
        _actionExecutors = GetValidatedExecutors(actionExecutors);
    }

    public void Process(IAction action)
    {
        // A null action throws here, before any executor runs.
        var actionType = action.GetType();
        var caller = _actionPipelines.GetOrAdd(actionType, PreparePipeline);
        caller.Invoke(_actionExecutors, action);
    }

    public TResult Process<TResult>(IAction<TResult> action)
    {
        var actionType = action.GetType();
        var caller = (IActionExecutionPipeline<TResult>)_funcPipelines.GetOrAdd(actionType, PreparePipeline<TResult>);
        return caller.Invoke(_actionExecutors, action);
    }

    public Task ProcessAsync(IAction action, CancellationToken cancellationToken = default)
    {
        var actionType = action.GetType();
        var caller = _actionPipelines.GetOrAdd(actionType, PreparePipeline);
        return caller.InvokeAsync(_actionExecutors, action, cancellationToken);
    }

    public Task<TResult> ProcessAsync<TResult>(IAction<TResult> action, CancellationToken cancellationToken = default)
    {
        var actionType = action.GetType();
        var caller = (IActionExecutionPipeline<TResult>)_funcPipelines.GetOrAdd(actionType, PreparePipeline<TResult>);
        return caller.InvokeAsync(_actionExecutors, action, cancellationToken);
    }

    /// <summary>
    /// Closes the generic pipeline over the runtime type so executors receive TAction as the
    /// concrete class: an action of type X yields ActionExecutionPipeline&lt;X&gt;.
    /// </summary>
    private static IActionExecutionPipeline PreparePipeline(Type actionType)
        => (IActionExecutionPipeline)(Activator.CreateInstance(typeof(ActionExecutionPipeline<>).MakeGenericType(actionType)) ?? throw new InvalidOperationException("Action caller cannot be null"));

    private static IActionExecutionPipeline<TResult> PreparePipeline<TResult>(Type actionType)
        => (IActionExecutionPipeline<TResult>)(Activator.CreateInstance(typeof(ActionExecutionPipeline<,>).MakeGenericType(actionType, typeof(TResult))) ?? throw new InvalidOperationException("Action caller cannot be null"));

    private static IEnumerable<IActionExecutor> GetValidatedExecutors(IEnumerable<IActionExecutor>? actionExecutors)
    {
        var executors = actionExecutors ?? throw new ArgumentNullException(nameof(actionExecutors));
        // An empty list is rejected because Aggregate over no executors would return its null
        // seed, and invoking that would throw.
        return executors.Any() ? executors : throw new ArgumentException("Collection cannot be empty", nameof(actionExecutors));
    }

    #region Nested types
    private interface IActionExecutionPipeline
    {
        void Invoke(IEnumerable<IActionExecutor> actionExecutors, IAction action);
        Task InvokeAsync(IEnumerable<IActionExecutor> actionExecutors, IAction action, CancellationToken cancellationToken);
    }

    private interface IActionExecutionPipeline<TResult>
    {
        TResult Invoke(IEnumerable<IActionExecutor> actionExecutors, IAction<TResult> action);
        Task<TResult> InvokeAsync(IEnumerable<IActionExecutor> actionExecutors, IAction<TResult> action, CancellationToken cancellationToken);
    }

    private class ActionExecutionPipeline<TAction> : IActionExecutionPipeline where TAction : IAction
    {
        public void Invoke(IEnumerable<IActionExecutor> actionExecutors, IAction action)
        {
            // Folding with a null seed nests the delegates in reverse. For executors [A, B, C], C
            // runs first and gets B's step as next, B gets A's step, and A gets null, so the first
            // executor must finish the chain without calling next.
            actionExecutors.Aggregate<IActionExecutor, Action<TAction>>(null!, (nextStep, currentStepExecutor) =>
            {
                return a => currentStepExecutor.Execute(a, nextStep);
            })((TAction)action);
        }

        public Task InvokeAsync(IEnumerable<IActionExecutor> actionExecutors, IAction action, CancellationToken cancellationToken)
        {
            return actionExecutors.Aggregate<IActionExecutor, Func<TAction, CancellationToken, Task>>(null!, (nextStep, currentStepExecutor) =>
            {
                // Each step gets the token that the enclosing executor passes to its next
                // delegate, which need not be the caller's original token.
                return (a, t) => currentStepExecutor.ExecuteAsync(a, nextStep, t);
            })((TAction)action, cancellationToken);
        }
    }

    private class ActionExecutionPipeline<TAction, TResult> : IActionExecutionPipeline<TResult> where TAction : IAction<TResult>
    {
        public TResult Invoke(IEnumerable<IActionExecutor> actionExecutors, IAction<TResult> action)
        {
            return actionExecutors.Aggregate<IActionExecutor, Func<TAction, TResult>>(null!, (nextStep, currentStepExecutor) =>
            {
                return a => currentStepExecutor.Execute(a, nextStep);
            })((TAction)action);
        }

        public Task<TResult> InvokeAsync(IEnumerable<IActionExecutor> actionExecutors, IAction<TResult> action, CancellationToken cancellationToken)
        {
            return actionExecutors.Aggregate<IActionExecutor, Func<TAction, CancellationToken, Task<TResult>>>(null!, (nextStep, currentStepExecutor) =>
            {
                // This uses the same reverse nesting as the void pipeline, and the result of the
                // outermost executor is what ProcessAsync returns.
                return (a, t) => currentStepExecutor.ExecuteAsync<TAction, TResult>(a, nextStep, t);
            })((TAction)action, cancellationToken);
        }
    }
    #endregion
}
