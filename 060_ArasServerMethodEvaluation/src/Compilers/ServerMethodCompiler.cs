/*
 * Compiles one server method into a loaded assembly, with a per-database cache in front.
 * CompileMethod derives the assembly info, looks up a cached summary under a key built from it,
 * and on a miss runs Compile. Compile builds the source, rejects forbidden references, derives
 * compile options and hands them to the compiler implementation before loading the produced bytes.
 * Only successful results are cached, and only when assembly caching is switched on in the server
 * options.
 */
#region Using directives

using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;
using Aras.Server.MethodEvaluation.Compilers.ValidateReferences;
using Aras.Server.MethodEvaluation.MethodConfig;
using Aras.Server.MethodEvaluation.MethodTemplates;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers
{
    #region Class ServerMethodCompiler

    /// <summary>
    ///     Provides method(info) compilation.
    /// </summary>
    internal class ServerMethodCompiler : IServerMethodCompiler
    {
        #region Fields

        /// <summary>
        /// Collaborators are injected once and never reassigned; the instance holds no other state,
        /// so per-call data flows through parameters and the shared cache helper.
        /// </summary>
        private readonly IServerMethodInfoProvider _serverMethodInfoProvider;
        private readonly ISourceCodeBuilder _sourceCodeBuilder;
        private readonly IServerMethodCompilerImpl _serverMethodCompilerImpl;
        private readonly IMethodConfigSettings _methodConfigSettings;
        private readonly ICompilationConfigurationBuilder _compilationConfigurationBuilder;
        private readonly IDatabase _database;
        private readonly ServerMethodCompilerOptions _options;
        private readonly ICommand<ValidateReferencesRequest> _validateReferencesHandler;

        #endregion

        #region Static Constructors

        /// <summary>
        /// Runs once for the type, before its first use, so the Resolving handler is registered a
        /// single time.
        /// </summary>
        static ServerMethodCompiler()
        {
            // Any assembly the default context cannot resolve, such as a dependency of a method
            // assembly loaded by Compile, is looked for as '<Name>.dll' in the application base
            // directory.
            AssemblyLoadContext.Default.Resolving +=
                (context, assembly) => context.LoadFromAssemblyPath(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{assembly.Name}.dll"));
        }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServerMethodCompiler" /> class.
        /// </summary>
        /// <param name="serverMethodInfoProvider">The <see cref="IServerMethodInfoProvider" />.</param>
        /// <param name="sourceCodeBuilder">The <see cref="ISourceCodeBuilder" />.</param>
        /// <param name="serverMethodCompilerImpl">The <see cref="IServerMethodCompilerImpl" />.</param>
        /// <param name="methodConfigSettings">The <see cref="IMethodConfigSettings" />.</param>
        /// <param name="compilationConfigurationBuilder">The <see cref="ICompilationConfigurationBuilder" />.</param>
        /// <param name="database">The <see cref="IDatabase" />.</param>
        /// <param name="options">The <see cref="ServerMethodCompilerOptions" />.</param>
        /// <param name="validateReferencesHandler">The <see cref="ValidateReferencesHandler" />.</param>
        public ServerMethodCompiler(
            IServerMethodInfoProvider serverMethodInfoProvider,
            ISourceCodeBuilder sourceCodeBuilder,
            IServerMethodCompilerImpl serverMethodCompilerImpl,
            IMethodConfigSettings methodConfigSettings,
            ICompilationConfigurationBuilder compilationConfigurationBuilder,
            IDatabase database,
            ServerMethodCompilerOptions options,
            ICommand<ValidateReferencesRequest> validateReferencesHandler)
        {
            _serverMethodInfoProvider = serverMethodInfoProvider;
            _sourceCodeBuilder = sourceCodeBuilder;
            _serverMethodCompilerImpl = serverMethodCompilerImpl;
            _methodConfigSettings = methodConfigSettings;
            _compilationConfigurationBuilder = compilationConfigurationBuilder;
            _database = database;
            _options = options;
            _validateReferencesHandler = validateReferencesHandler;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public CompilationSummary CompileMethod(
            CacheMethodInfo method,
            EventSpecificData eventSpecificData,
            bool throwOnError)
        {
            ServerMethodAssemblyInfo assemblyInfo = _serverMethodInfoProvider.GetAssemblyInfo(method, eventSpecificData);

            // The key has the form 'ASSEMBLY#<database id>#<type name>#<method type>#<interface
            // name>', so the same method type in another database compiles separately.
            string key =
                $"ASSEMBLY#{_database.Id}#{assemblyInfo.TypeName}#{assemblyInfo.MethodType}#{assemblyInfo.InterfaceName}";

            CompilationSummary result = MethodEvaluatorCacheHelper.Get<CompilationSummary>(key);
            if (result != null)
            {
                // A hit marks the cached summary itself as cached and returns it without the
                // throwOnError check; that holds because only successful summaries are ever
                // stored.
                result.IsCached = true;
                return result;
            }

            result = Compile(method, assemblyInfo);
            // A failed compile throws only when asked to, with all errors joined by CRLF;
            // otherwise the failed summary is returned and, being uncached, is recompiled on the
            // next call.
            if (!result.Successful && throwOnError)
            {
                throw new ApplicationException(
                    $"Compilation failed for Method '{method.Name}' id='{method.Id}' due to following error(s):\r\n{string.Join("\r\n", result.Errors)}");
            }

            // Caching comes after the error check, so a thrown failure never reaches the cache.
            if (_options.CacheMethodAssemblies && result.Successful)
            {
                MethodEvaluatorCacheHelper.Add(key, result, _methodConfigSettings.GetMethodConfigName());
            }

            return result;
        }

        /// <summary>
        ///     Compiles the specified <see cref="CacheMethodInfo" />.
        /// </summary>
        /// <param name="method">The <see cref="CacheMethodInfo" />.</param>
        /// <param name="assemblyInfo">The <see cref="ServerMethodAssemblyInfo" />.</param>
        /// <returns>The <see cref="CompilationSummary" />.</returns>
        private CompilationSummary Compile(CacheMethodInfo method, ServerMethodAssemblyInfo assemblyInfo)
        {
            // Build the source code from the specified method
            _sourceCodeBuilder.BuildSourceCode(assemblyInfo, method);

            // Check references on prohibited References
            _validateReferencesHandler.Execute(new ValidateReferencesRequest(assemblyInfo.ReferencesPaths));

            // Configure the compilation options
            ServerMethodCompilationOptions compilationOptions =
                _compilationConfigurationBuilder.GetCompilationConfiguration(assemblyInfo, method);

            // Compile the specified method or assembly
            Assembly assembly = null;
            ServerMethodCompilationResult result = _serverMethodCompilerImpl.Compile(compilationOptions);

            if (result.Success)
            {
                // The assembly and its symbols are loaded from the returned bytes only on success;
                // on failure the summary carries a null assembly together with the diagnostics.
                assembly = Assembly.Load(result.AssemblyContent, result.AssemblyPdbContent);
            }

            // Type name and method offset are read from the assembly info carried by the
            // compilation options.
            return new CompilationSummary(
                result,
                assembly,
                compilationOptions.AssemblyInfo.TypeName,
                compilationOptions.AssemblyInfo.MethodOffset);
        }

        #endregion
    }

    #endregion
}
