/*
 * Compiles one cached server method once for each EventSpecificData value, in enum order, and
 * returns the summary with the fewest errors, with ties broken by the fewest warnings. Each
 * attempt goes through the injected IServerMethodCompiler. The loop stops at the first summary
 * that has zero errors, so later event types are not tried.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.MethodEvaluation.Compilers.Abstractions;

namespace Aras.Server.MethodEvaluation.Compilers
{
    internal class BestResultsServerMethodCompiler : IBestResultsServerMethodCompiler
    {
        private readonly IServerMethodCompiler _serverMethodCompiler;

        public BestResultsServerMethodCompiler(IServerMethodCompiler serverMethodCompiler) => _serverMethodCompiler = serverMethodCompiler;

        public CompilationSummary GetBestCompilationResults(CacheMethodInfo method)
        {
            var bestCompilationSummary = CompilationSummary.Empty;
            // Both counters start at int.MaxValue, so the first summary is taken. A later summary
            // replaces it only when it is strictly better, so on a tie the earlier event type is
            // kept. Example: 2 errors and 4 warnings, then 2 and 1 replaces it, then 0 and 3
            // replaces it and ends the loop.
            var numErrors = int.MaxValue;
            var numWarnings = int.MaxValue;

            foreach (EventSpecificData eventType in Enum.GetValues(typeof(EventSpecificData)))
            {
                var compilationSummary = _serverMethodCompiler.CompileMethod(method, eventType, false);
                var numCurrentErrors = compilationSummary.Errors.Count;
                var numCurrentWarnings = compilationSummary.Warnings.Count;

                if (numCurrentErrors < numErrors || (numCurrentErrors == numErrors && numCurrentWarnings < numWarnings))
                {
                    numErrors = numCurrentErrors;
                    numWarnings = numCurrentWarnings;
                    bestCompilationSummary = compilationSummary;
                }

                if (numErrors == 0 && numWarnings == 0)
                    break;
                if (numErrors == 0)
                    break;
            }

            return bestCompilationSummary;
        }
    }
}
