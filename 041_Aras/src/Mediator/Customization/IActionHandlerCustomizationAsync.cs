using System.Threading;
using System.Threading.Tasks;

namespace Aras.Mediator.Customization
{
    /// <summary>
    /// Provides an interface for handling customized asynchronous commands that don't return a result.
    /// </summary>
    /// <typeparam name="TAction">Type of the command.</typeparam>
    public interface IActionHandlerCustomizationAsync<TAction> where TAction : IAction
    {
        /// <summary>
        /// Asynchronously invokes customization of the action handler.
        /// </summary>
        /// <param name="action">An instance of a command to be handled.</param>
        /// <param name="defaultHandler">Default action handler.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task InvokeAsync(TAction action, IActionHandlerAsync<TAction> defaultHandler, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Provides an interface for handling customized commands that return a result.
    /// </summary>
    /// <typeparam name="TAction">Type of the command.</typeparam>
    /// <typeparam name="TResult">Type of the result.</typeparam>
    public interface IActionHandlerCustomizationAsync<TAction, TResult> where TAction : IAction<TResult>
    {
        /// <summary>
        /// Asynchronously invokes customization of the action handler.
        /// </summary>
        /// <param name="action">An instance of a command to be handled.</param>
        /// <param name="defaultHandler">Default action handler.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<TResult> InvokeAsync(TAction action, IActionHandlerAsync<TAction, TResult> defaultHandler, CancellationToken cancellationToken);
    }
}
