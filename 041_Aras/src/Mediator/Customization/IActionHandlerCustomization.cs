namespace Aras.Mediator.Customization
{
    /// <summary>
    /// Provides an interface for handling customizations of commands that don't return a result.
    /// </summary>
    /// <typeparam name="TAction">Type of the command.</typeparam>
    public interface IActionHandlerCustomization<TAction> where TAction : IAction
    {
        /// <summary>
        /// Invokes customization of the action handler.
        /// </summary>
        /// <param name="action">An instance of a command to be handled.</param>
        /// <param name="defaultHandler">Default action handler.</param>
        void Invoke(TAction action, IActionHandler<TAction> defaultHandler);
    }

    /// <summary>
    /// Provides an interface for handling customization of commands that return a result.
    /// </summary>
    /// <typeparam name="TAction">Type of the command.</typeparam>
    /// <typeparam name="TResult">Type of the result.</typeparam>
    public interface IActionHandlerCustomization<TAction, TResult> where TAction : IAction<TResult>
    {
        /// <summary>
        /// Invokes customization of the action handler.
        /// </summary>
        /// <param name="action">An instance of a command to be handled.</param>
        /// <param name="defaultHandler">Default action handler.</param>
        TResult Invoke(TAction action, IActionHandler<TAction, TResult> defaultHandler);
    }
}
