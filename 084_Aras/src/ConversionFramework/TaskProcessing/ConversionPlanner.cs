/*
 * Runs queued actions on thread-pool tasks, with a cap on how many run at once. AddToQueue
 * enqueues an action and calls StartWorkers, which reserves a slot by raising _executing with a
 * compare-and-swap and then starts one worker. Each worker runs actions until the queue is empty,
 * then frees its slot and calls StartWorkers again. All callers and workers share the queue and
 * _executing.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Aras.ConversionFramework.TaskProcessing
{
    /// <summary>
    /// Runs queued conversions in order, at most MaxConversionTaskExecuting at once (one when
    /// the option is not set).
    /// </summary>
    internal class ConversionPlanner : IConversionPlanner
    {
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly int _maxExecuting;
        private readonly ILogger<ConversionPlanner> _logger;
        /// <summary>
        /// Number of workers started and not yet finished. It is changed only through Interlocked
        /// and stays between 0 and _maxExecuting.
        /// </summary>
        private int _executing;

        public ConversionPlanner(IOptions<ConversionServiceOptions> options, ILogger<ConversionPlanner> logger)
        {
            _maxExecuting = Math.Max(1, options.Value.MaxConversionTaskExecuting);
            _logger = logger;
        }

        public void AddToQueue(Action conversion)
        {
            _queue.Enqueue(conversion);
            StartWorkers();
        }

        private void StartWorkers()
        {
            while (!_queue.IsEmpty)
            {
                var executing = _executing;
                if (executing >= _maxExecuting)
                {
                    return;
                }
                // The increment takes effect only if no other thread changed the count since it
                // was read. After a lost race the loop reads the count again, and an empty queue
                // ends the loop without starting a worker.
                if (Interlocked.CompareExchange(ref _executing, executing + 1, executing) == executing)
                {
                    Task.Run(Work);
                    return;
                }
            }
        }

        private void Work()
        {
            try
            {
                while (_queue.TryDequeue(out var conversion))
                {
                    try
                    {
                        conversion();
                    }
                    catch (Exception ex)
                    {
                        // A failing action is logged, and the worker goes on with the next one.
                        _logger.LogError(ex, "Queued conversion failed");
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref _executing);
            }
            // Work added between the last dequeue and the decrement still gets a worker.
            StartWorkers();
        }
    }
}
