/*
 * Base for hosted background services that share one static ActivitySource for tracing and keep a
 * per-instance activity name.
 */
using Microsoft.Extensions.Hosting;
using System.Diagnostics;

namespace Aras.Server.Agent.Service
{
    internal abstract class TracedBackgroundService : BackgroundService
    {
        internal const string SourceName = "Aras.Server.Agent.BackgroundService";
        internal static readonly ActivitySource ActivitySource = new ActivitySource(SourceName);

        protected readonly string ActivityName;

        protected TracedBackgroundService(string activityName)
        {
            // For example, "Replication" becomes "Replication.Execute".
            ActivityName = $"{activityName}.Execute";
        }
    }
}
