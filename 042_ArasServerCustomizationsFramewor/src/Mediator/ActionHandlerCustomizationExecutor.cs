/*
 * Mediator executor that lets an optional customization run around the rest of the action
 * pipeline. The four Execute variants cover sync and async actions, with and without a result.
 * Each one checks the next executor and looks up a matching customization in the injected lifetime
 * scope. If one is found, it passes the customization the action plus an adapter wrapping the next
 * executor, so the customization decides whether, when and how to continue. With no customization,
 * the next executor is called directly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Aras.Mediator;
using Aras.Mediator.Customization;
using Aras.Server.CustomizationsFramework.Autofac.Mediator.PipelineAdapters;
using Autofac;

namespace Aras.Server.CustomizationsFramework.Autofac.Mediator
{
  internal class ActionHandlerCustomizationExecutor : IActionExecutor
  {
    private readonly ILifetimeScope _lifetimeScope;

    public ActionHandlerCustomizationExecutor(ILifetimeScope lifetimeScope)
    {
      _lifetimeScope = lifetimeScope;
    }

    public void Execute<TAction>(TAction action, Action<TAction> nextExecutor) where TAction : IAction
    {
      var nonNullNextExecutor = GetNotNullExecutionPipeline(nextExecutor);

      // Resolved on every call rather than cached, so the customization's registered lifetime
      // governs reuse.
      if (_lifetimeScope.TryResolve<IActionHandlerCustomization<TAction>>(out var actionHandlerCustomization))
      {
        var nextActionHandlerAdapter = new PipelineExecutionActionHandlerAdapter<TAction>(nonNullNextExecutor);
        // The customization may call the adapter once, several times or not at all; skipping it
        // skips the remaining pipeline.
        actionHandlerCustomization.Invoke(action, nextActionHandlerAdapter);
      }
      else
      {
        nonNullNextExecutor.Invoke(action);
      }
    }

    public TResult Execute<TAction, TResult>(TAction action, Func<TAction, TResult> nextExecutor) where TAction : IAction<TResult>
    {
      var nonNullNextExecutor = GetNotNullExecutionPipeline(nextExecutor);

      // Looked up by the action and result types together, so a customization registered for the
      // no-result interface is not used here.
      if (_lifetimeScope.TryResolve<IActionHandlerCustomization<TAction, TResult>>(out var actionHandlerCustomization))
      {
        var nextActionHandlerAdapter = new PipelineExecutionActionHandlerAdapter<TAction, TResult>(nonNullNextExecutor);
        return actionHandlerCustomization.Invoke(action, nextActionHandlerAdapter);
      }
      else
      {
        return nonNullNextExecutor.Invoke(action);
      }
    }

    public Task ExecuteAsync<TAction>(TAction action, Func<TAction, CancellationToken, Task> nextExecutor, CancellationToken cancellationToken) where TAction : IAction
    {
      var nonNullNextExecutor = GetNotNullExecutionPipeline(nextExecutor);

      if (_lifetimeScope.TryResolve<IActionHandlerCustomizationAsync<TAction>>(out var actionHandlerCustomizationAsync))
      {
        var nextActionHandlerAdapter = new PipelineExecutionActionHandlerAdapterAsync<TAction>(nonNullNextExecutor);
        // The task is returned without awaiting it. The customization gets the caller's token and
        // chooses which token it forwards through the adapter.
        return actionHandlerCustomizationAsync.InvokeAsync(action, nextActionHandlerAdapter, cancellationToken);
      }
      else
      {
        return nonNullNextExecutor.Invoke(action, cancellationToken);
      }
    }

    public Task<TResult> ExecuteAsync<TAction, TResult>(TAction action, Func<TAction, CancellationToken, Task<TResult>> nextExecutor, CancellationToken cancellationToken) where TAction : IAction<TResult>
    {
      var nonNullNextExecutor = GetNotNullExecutionPipeline(nextExecutor);

      if (_lifetimeScope.TryResolve<IActionHandlerCustomizationAsync<TAction, TResult>>(out var actionHandlerCustomizationAsync))
      {
        var nextActionHandlerAdapter =
          new PipelineExecutionActionHandlerAdapterWithResultAsync<TAction, TResult>(nonNullNextExecutor);
        return actionHandlerCustomizationAsync.InvokeAsync(action, nextActionHandlerAdapter, cancellationToken);
      }
      else
      {
        return nonNullNextExecutor.Invoke(action, cancellationToken);

      }
    }

    private static T GetNotNullExecutionPipeline<T>(T value)
    {
      // A null delegate fails the type pattern, so a missing next executor raises
      // InvalidPipelineException.
      if (value is not T notNullValue)
      {
        throw new InvalidPipelineException("ActionHandlerCustomizationExecutor requires another executor present in action execution pipeline");
      }

      return notNullValue;
    }
  }
}
