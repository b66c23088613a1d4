/*
 * Wraps MethodExecutionFactory in a thread-safe map, so each EventSpecificData key gets its
 * execution delegate built once and reused.
 */
using System;
using System.Collections.Concurrent;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MethodEvaluation.MethodExecution
{
    /// <summary>
    /// Builds each event's execution delegate once and hands out the same one afterwards.
    /// </summary>
    internal class CachedMethodExecutionFactory : IMethodExecutionFactory
    {
        private readonly MethodExecutionFactory _factory = new MethodExecutionFactory();
        private readonly ConcurrentDictionary<EventSpecificData, Action<MethodExecutionContext>> _lambdas = new ConcurrentDictionary<EventSpecificData, Action<MethodExecutionContext>>();

        /// <summary>
        /// Under contention GetOrAdd may call the inner factory more than once, but one delegate is
        /// stored and returned to every caller. Keys compare by EventSpecificData equality.
        /// </summary>
        public Action<MethodExecutionContext> GetMethodExecutionLambda(EventSpecificData eventSpecificData)
            => _lambdas.GetOrAdd(eventSpecificData, _factory.GetMethodExecutionLambda);
    }
}
