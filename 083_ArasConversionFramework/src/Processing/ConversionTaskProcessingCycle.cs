/*
 * Runs one conversion processing loop on its own thread. Each pass asks an
 * InnovatorConversionTaskProcessor to handle up to MaxBatch tasks, then sleeps for Interval.
 * Cycles configured with the same database and rule name share one lock object through the static
 * table, so their passes run one after another. Start must come before Stop, and after Stop the
 * cycle can be started again.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Aras.ConversionFramework.Settings;
using Aras.IOM;

namespace Aras.ConversionFramework.Processing
{
    public class ConversionTaskProcessingCycle
    {
        // One lock table per database and rule name, shared by the cycles of that pair, so two of
        // them never claim the same tasks at once.
        private static readonly ConcurrentDictionary<string, ProcessingCyclesLocks> CyclesLocks = new ConcurrentDictionary<string, ProcessingCyclesLocks>();

        private Thread _currentThread;
        private InnovatorConversionTaskProcessor _innovatorConversionTaskProcessor;

        public ConversionTaskProcessingCycle(IServerConnection serverConnection, IConversionSettings conversionSettings, IProcessingCycleSettings cycleConfig)
        {
            this.ServerConnection = serverConnection;
            ProcessingCycleConfig = cycleConfig;
            ConversionSettings = conversionSettings;
        }

        public IServerConnection ServerConnection { get; internal set; }

        public IProcessingCycleSettings ProcessingCycleConfig { get; set; }

        private IConversionSettings ConversionSettings { get; }

        public bool IsStopped { get; private set; }

        public void Start()
        {
            if (_currentThread != null)
            {
                throw new InvalidOperationException("Only one processing thread can executed simultaneously");
            }

            IsStopped = false;
            // This is a foreground thread, so the process stays alive until Stop lets the loop
            // end.
            _currentThread = new Thread(new ThreadStart(ThreadMainConfig))
            {
                IsBackground = false
            };

            _currentThread.Start();
        }

        public void Stop()
        {
            // The flag is checked only between passes, so Join can wait for a running pass and the
            // sleep after it to finish.
            IsStopped = true;
            _currentThread.Join();
            _currentThread = null;
        }

        private void ThreadMainConfig()
        {
            // GetOrAdd hands every cycle with the same DB and rule-name key the same
            // ProcessingCyclesLocks. The first cycle with that key creates the lock for it.
            var processingCyclesLocks = CyclesLocks.GetOrAdd(ProcessingCyclesLocks.GetKey(ProcessingCycleConfig), _ => new ProcessingCyclesLocks(new[] { ProcessingCycleConfig }));
            // Passing no logger turns every logging call in the processor into a no-op.
            _innovatorConversionTaskProcessor = new InnovatorConversionTaskProcessor(this.ServerConnection, this.ConversionSettings, this.ProcessingCycleConfig, processingCyclesLocks, logger: null);

            while (!IsStopped)
            {
                try
                {
                    RunOnce();
                }
                catch (Exception ex)
                {
                    // An error from one pass is traced and the loop keeps running.
                    Trace.TraceError(ex.ToString());
                }

                Thread.Sleep(ProcessingCycleConfig.Interval);
            }
        }

        public void RunOnce()
        {
            _innovatorConversionTaskProcessor.Start(ProcessingCycleConfig.MaxBatch);
        }
    }
}
