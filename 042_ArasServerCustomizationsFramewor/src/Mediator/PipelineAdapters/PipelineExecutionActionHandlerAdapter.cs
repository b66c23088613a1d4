/*
 * Four small adapters that present a delegate for the rest of the action pipeline as an ordinary
 * mediator handler. They match the four handler shapes: synchronous or asynchronous, with or
 * without a result. ActionHandlerCustomizationExecutor builds one around its next executor and
 * hands it to a customization, which continues the pipeline by invoking the handler it received.
 * Each adapter only stores the delegate and forwards calls to it, without a null check of its own,
 * relying on the executor's check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Aras.Mediator;

namespace Aras.Server.CustomizationsFramework.Autofac.Mediator.PipelineAdapters
{
    internal sealed class PipelineExecutionActionHandlerAdapter<TAction> : IActionHandler<TAction> where TAction : IAction
    {
        private readonly Action<TAction> _pipelineExecutionAction;

        internal PipelineExecutionActionHandlerAdapter(Action<TAction> pipelineExecutionAction)
        {
            _pipelineExecutionAction = pipelineExecutionAction;
        }

        public void Invoke(TAction action)
        {
            _pipelineExecutionAction.Invoke(action);
        }
    }

    internal sealed class PipelineExecutionActionHandlerAdapterAsync<TAction> : IActionHandlerAsync<TAction> where TAction : IAction
    {
        private readonly Func<TAction, CancellationToken, Task> _pipelineExecutionAction;

        internal PipelineExecutionActionHandlerAdapterAsync(Func<TAction, CancellationToken, Task> pipelineExecutionAction)
        {
            _pipelineExecutionAction = pipelineExecutionAction;
        }

        /// <summary>
        /// Forwards the token passed to this call, which may differ from the one the executor
        /// received.
        /// </summary>
        public Task InvokeAsync(TAction action, CancellationToken cancellationToken)
        {
            return _pipelineExecutionAction.Invoke(action, cancellationToken);
        }
    }

    internal sealed class PipelineExecutionActionHandlerAdapter<TAction, TResult> : IActionHandler<TAction, TResult> where TAction : IAction<TResult>
    {
        private readonly Func<TAction, TResult> _pipelineExecutionAction;

        internal PipelineExecutionActionHandlerAdapter(Func<TAction, TResult> pipelineExecutionAction)
        {
            _pipelineExecutionAction = pipelineExecutionAction;
        }

        public TResult Invoke(TAction action)
        {
            return _pipelineExecutionAction.Invoke(action);
        }
    }

    internal sealed class PipelineExecutionActionHandlerAdapterWithResultAsync<TAction, TResult> : IActionHandlerAsync<TAction, TResult> where TAction : IAction<TResult>
    {
        private readonly Func<TAction, CancellationToken, Task<TResult>> _pipelineExecutionAction;

        internal PipelineExecutionActionHandlerAdapterWithResultAsync(Func<TAction, CancellationToken, Task<TResult>> pipelineExecutionAction)
        {
            _pipelineExecutionAction = pipelineExecutionAction;
        }

        /// <summary>
        /// Returns the pipeline's task directly, so exceptions and cancellation surface to whoever
        /// awaits it.
        /// </summary>
        public Task<TResult> InvokeAsync(TAction action, CancellationToken cancellationToken)
        {
            return _pipelineExecutionAction.Invoke(action, cancellationToken);
        }
    }
}
