/*
 * Resolves a method id to its compiled type: the method info is fetched from the method cache, the
 * best-results compiler produces a compilation summary, and DoCompile either returns the summary's
 * type or throws.
 */
#region Using directives

using System;

using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;

#endregion

namespace Aras.Server.MethodEvaluation.Compilers
{
    #region Class ServerMethodTypeCompiler

    /// <summary>
    ///     Provides method(info) compilation.
    /// </summary>
    internal class ServerMethodTypeCompiler : IServerMethodTypeCompiler
    {
        #region Fields

        /// <summary>
        /// Both dependencies are injected and only read, so one instance can serve repeated
        /// DoCompile calls.
        /// </summary>
        private readonly ICacheMethod _cacheMethod;
        private readonly IBestResultsServerMethodCompiler _bestResultsServerMethodCompiler;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServerMethodTypeCompiler" /> class.
        /// </summary>
        /// <param name="cacheMethod">The <see cref="ICacheMethod" />.</param>
        /// <param name="bestResultsServerMethodCompiler">The <see cref="IBestResultsServerMethodCompiler" />.</param>
        public ServerMethodTypeCompiler(
            ICacheMethod cacheMethod,
            IBestResultsServerMethodCompiler bestResultsServerMethodCompiler)
        {
            _cacheMethod = cacheMethod;
            _bestResultsServerMethodCompiler = bestResultsServerMethodCompiler;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public Type DoCompile(string methodId)
        {
            CacheMethodInfo method = _cacheMethod.GetMethodInfo(methodId);
            CompilationSummary summary = _bestResultsServerMethodCompiler.GetBestCompilationResults(method);

            // A failed summary becomes an ApplicationException whose message is every error joined
            // by CRLF; callers never receive a result from an unsuccessful compilation.
            return summary.Successful ? summary.Type : throw new ApplicationException(string.Join("\r\n", summary.Errors));
        }

        #endregion
    }

    #endregion
}
