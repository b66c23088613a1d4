/*
 * An Autofac module that wires the method evaluation services of this assembly: config reading,
 * templates, source building, compilation with Roslyn, evaluation and execution. Every explicit
 * registration except one is per lifetime scope, so each scope gets its own instance and its own
 * chain of dependencies. The execution factory is the exception and is one instance for the whole
 * container. Extension calls given this assembly add cache dependencies, action handlers, item
 * actions and SOAP actions.
 */
using System.Security.Cryptography;
using Autofac;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.MethodEvaluation.Compilers;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Aras.Server.MethodEvaluation.Compilers.Roslyn;
using Aras.Server.MethodEvaluation.Compilers.ValidateReferences;
using Aras.Server.MethodEvaluation.MethodConfig;
using Aras.Server.MethodEvaluation.MethodExecution;
using Aras.Server.MethodEvaluation.MethodTemplates;

namespace Aras.Server.MethodEvaluation.DependencyInjection
{
    internal sealed class MethodInvocationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var thisAssembly = this.GetType().Assembly;

            builder.RegisterCacheDependencies(thisAssembly);

            // This is registered as its own concrete type with no interface, so consumers must
            // depend on ServerMethodCompilerOptions directly.
            // RoslynCompilerAnalyzersProviderOptions is registered the same way.
            builder.RegisterType<ServerMethodCompilerOptions>().InstancePerLifetimeScope();

            builder.RegisterType<ServerMethodInfoProvider>().As<IServerMethodInfoProvider>().InstancePerLifetimeScope();

            // Autofac picks from public constructors by default, so CachedMethodConfigReader is
            // built through the constructor that creates its own MethodConfigFileReader.
            builder.RegisterType<CachedMethodConfigReader>().As<IMethodConfigReader>().InstancePerLifetimeScope();

            builder.RegisterType<MethodTemplateProvider>().As<IMethodTemplateProvider>().InstancePerLifetimeScope();

            builder.RegisterType<SourceCodeBuilder>().As<ISourceCodeBuilder>().InstancePerLifetimeScope();

            builder.RegisterType<MethodConfigSettings>().As<IMethodConfigSettings>().InstancePerLifetimeScope();

            builder.RegisterType<MethodConfigAccessor>().As<IMethodConfigAccessor>().InstancePerLifetimeScope();

            builder.RegisterType<CompilationConfigurationBuilder>().As<ICompilationConfigurationBuilder>().InstancePerLifetimeScope();

            builder.RegisterType<ServerMethodCompiler>().As<IServerMethodCompiler>().InstancePerLifetimeScope();

            // BestResultsServerMethodCompiler receives the IServerMethodCompiler registered above,
            // which is the same instance within a scope.
            builder.RegisterType<BestResultsServerMethodCompiler>().As<IBestResultsServerMethodCompiler>().InstancePerLifetimeScope();

            builder.RegisterType<ServerMethodTypeCompiler>().As<IServerMethodTypeCompiler>().InstancePerLifetimeScope();

            builder.RegisterType<MethodEvaluatorImpl>().As<IMethodEvaluatorImpl>().InstancePerLifetimeScope();

            builder.RegisterType<MethodEvaluator>().As<IMethodEvaluator>().InstancePerLifetimeScope();

            builder.RegisterType<RoslynCompilerFactory>().As<IRoslynCompilerFactory>().InstancePerLifetimeScope();

            builder.RegisterType<RoslynServerMethodCompilerImpl>().As<IServerMethodCompilerImpl>().InstancePerLifetimeScope();

            builder.RegisterType<RoslynCompilerAnalyzersProvider>().As<IRoslynCompilerAnalyzersProvider>().InstancePerLifetimeScope();

            builder.RegisterType<RoslynCompilerAnalyzersProviderOptions>().InstancePerLifetimeScope();

            builder.RegisterType<ValidateReferencesHandler>().As<ICommand<ValidateReferencesRequest>>().InstancePerLifetimeScope();

            builder.RegisterType<CacheMethod>().As<ICacheMethod>().InstancePerLifetimeScope();

            // There is one shared factory for the container's lifetime. Any per-scope dependency
            // it took would be resolved from the root scope and kept for as long as the container
            // lives.
            builder.RegisterType<CachedMethodExecutionFactory>().As<IMethodExecutionFactory>().SingleInstance();

            builder.RegisterActionHandlers(thisAssembly);
            builder.RegisterItemActions(thisAssembly);
            builder.RegisterSoapActions(thisAssembly);
        }
    }
}
