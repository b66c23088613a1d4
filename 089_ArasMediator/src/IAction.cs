namespace Aras.Mediator;

/// <summary>
/// Marker for an action that returns no result; sent through <see cref="IActionProcessor"/> to its
/// <see cref="IActionHandler{TAction}"/>.
/// </summary>
public interface IAction
{
}

/// <summary>
/// Marker for an action whose handler returns a <typeparamref name="TResult"/>.
/// </summary>
public interface IAction<TResult>
{
}
