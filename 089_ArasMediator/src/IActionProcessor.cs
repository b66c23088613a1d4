namespace Aras.Mediator;

/// <summary>
/// Entry point for dispatch. Each call passes the action through every registered executor, with
/// the last registered running first.
/// </summary>
public interface IActionProcessor
{
    /// <summary>
    /// Processes an action
    /// </summary>
    void Process(IAction action);

    /// <summary>
    /// Processes action and returns a result
    /// </summary>
    TResult Process<TResult>(IAction<TResult> action);

    /// <summary>
    /// Processes an action
    /// </summary>
    Task ProcessAsync(IAction action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes action and returns a result
    /// </summary>
    Task<TResult> ProcessAsync<TResult>(IAction<TResult> action, CancellationToken cancellationToken = default);
}
