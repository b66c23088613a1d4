/*
 * Autofac module that wires up the workflow services when the container is built. It registers
 * cache dependencies and action handlers from this module's own assembly, and item and SOAP
 * actions from the assembly that defines EvaluateActivity. It also binds each interface to its
 * class with an explicit lifetime.
 */
using System.Reflection;

using Autofac;

using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Process.Loading;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using Aras.Server.Workflow.Process.Loading;
using Aras.Server.Workflow.Process.Report;

namespace Aras.Server.Workflow.DependencyInjection
{
  internal sealed class WorkflowModule : Autofac.Module
  {
    protected override void Load(ContainerBuilder builder)
    {
      var assambly = GetType().Assembly;
      // Item and SOAP actions are scanned in a separate assembly, found through a type known to
      // live there.
      var actionAssambly = typeof(EvaluateActivity).Assembly;

      CacheDependenciesExtensions.RegisterCacheDependencies(builder, assambly);
      builder.RegisterType<WorkflowProcessReportBuilder>()
        .As<IWorkflowProcessReportBuilder>()
        .InstancePerDependency();
      builder.RegisterType<LoadProcessXmlDocumentBuilder>()
        .As<ILoadProcessDocumentBuilder>()
        .InstancePerDependency();
      // Single instance is enough because the factory holds no state.
      builder.RegisterType<WorkflowEventArgsImplFactory>()
        .As<IWorkflowEventArgsImplFactory>()
        .SingleInstance();
      // One CacheWorkflow per lifetime scope serves both the internal and the public cache
      // interface, so both resolve to the same object within a scope.
      builder.RegisterType<CacheWorkflow>()
        .As<ICacheWorkflow>()
        .As<ICacheWorkflowPublic>()
        .InstancePerLifetimeScope();
      // Only the workflow handlers build relationships through the item type module.
      builder.RegisterType<ItemTypeModule>()
        .As<IItemTypeModule>()
        .InstancePerLifetimeScope();
      ActionHandlingContainerBuilderExtensions.RegisterItemActions(builder, actionAssambly);
      ActionHandlingContainerBuilderExtensions.RegisterSoapActions(builder, actionAssambly);
      ContainerBuilderActionProcessingExtensions.RegisterActionHandlers(builder, assambly);
    }
  }
}
