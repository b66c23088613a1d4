/*
 * Registers the agent's cycle-driven hosted services. Replication, conversion and jobs each get
 * one transient IHostedService per configured cycle. Each is built by a factory that logs the
 * cycle's sanitized settings through the Startup logger, then constructs the service from its
 * cycle settings and services taken from the container. Force-mode conversion instead registers
 * one shared bounded queue and ForceModeMaxConcurrentCyclesCount consumers that share it. Each
 * loop copies its index and item into locals, so every factory closure keeps its own cycle.
 */
using Aras.ConversionFramework.Processing;
using Aras.ConversionFramework.Settings;
using Aras.IOM.ServerExtensions;
using Aras.Server.Agent.Jobs;
using Aras.Server.Agent.Jobs.Infrastructure;
using Aras.Veracode;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Nito.AsyncEx;

using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;

namespace Aras.Server.Agent.Service
{
    #region Internal elements

    internal static class ServiceCollectionExtensions
    {
        internal static IServiceCollection AddReplicationBackgroundServices(this IServiceCollection services, ReplicationSettings replicationSettings)
        {
            var replicationCycles = replicationSettings.ReplicationCycles;
            
            for (var i = 0; i < replicationCycles.Count; i++)
            {
                var replicationCycle = replicationCycles[i];
                // A lambda capturing i would see its final value when the factory runs later. With
                // 3 cycles every log line would read 4 of 3, so the index is copied per iteration.
                var cycleIndex = i;
                // The factory, and so the log line, runs when the host resolves its hosted
                // services, not at registration.
                _ = services.AddTransient<IHostedService>(serviceProvider =>
                {
                    // GetRequiredService throws if the logger is not registered, while the
                    // GetService calls below return null and pass it into the constructor.
                    var startupLogger = serviceProvider.GetRequiredService<ILogger<Startup>>();
                    startupLogger.LogInformation(
                        "Register replication cycle {N} of {Count} cycles with DB='{DB}', User='{User}', Interval='{Interval}', MaxBatch='{MaxBatch}', MaxPending='{MaxPending}', VaultTimeout='{VaultTimeout}'.",
                        cycleIndex + 1, replicationCycles.Count,
                        VeracodeHelper.SanitizeString(replicationCycle.DB),
                        VeracodeHelper.SanitizeString(replicationCycle.User),
                        VeracodeHelper.SanitizeString(replicationCycle.Interval.ToString(CultureInfo.InvariantCulture)),
                        VeracodeHelper.SanitizeString(replicationCycle.MaxBatch.ToString(CultureInfo.InvariantCulture)),
                        VeracodeHelper.SanitizeString(replicationCycle.MaxPending.ToString(CultureInfo.InvariantCulture)),
                        VeracodeHelper.SanitizeString(replicationCycle.VaultTimeout.ToString(CultureInfo.InvariantCulture)));

                    return new ReplicationBackgroundService(
                        serviceProvider.GetService<IHostApplicationLifetime>(),
                        replicationCycle,
                        serviceProvider.GetService<IServerConnectionPool>(),
                        serviceProvider.GetService<ILoggerFactory>());
                });
            }

            return services;
        }

        internal static IServiceCollection AddConversionBackgroundServices(this IServiceCollection services, IConversionSettings conversionSettings)
        {
            // Enumerated once into a list so Count and indexing stay stable across the loop and
            // inside the closures.
            var processingCycles = conversionSettings.ProcessingCycles.ToList();

            for (var i = 0; i < processingCycles.Count; i++)
            {
                var processingCycle = processingCycles[i];
                var cycleIndex = i;
                _ = services.AddTransient<IHostedService>(serviceProvider =>
                {
                    var startupLogger = serviceProvider.GetRequiredService<ILogger<Startup>>();
                    startupLogger.LogInformation(
                        "Register conversion cycle {N} of {Count} cycles with DB='{DB}', User='{User}', ConversionRuleName='{ConversionRuleName}', Interval='{Interval}', MaxBatch='{MaxBatch}'.",
                        cycleIndex + 1, processingCycles.Count,
                        VeracodeHelper.SanitizeString(processingCycle.DB),
                        VeracodeHelper.SanitizeString(processingCycle.User),
                        VeracodeHelper.SanitizeString(processingCycle.ConversionRuleName),
                        VeracodeHelper.SanitizeString(processingCycle.Interval.ToString(CultureInfo.InvariantCulture)),
                        VeracodeHelper.SanitizeString(processingCycle.MaxBatch.ToString(CultureInfo.InvariantCulture)));

                    // All conversion cycles share the same conversionSettings object; only
                    // processingCycle differs per service.
                    return new ConversionBackgroundService(
                        serviceProvider.GetService<IHostApplicationLifetime>(),
                        conversionSettings,
                        processingCycle,
                        serviceProvider.GetService<IServerConnectionPool>(),
                        serviceProvider.GetService<ProcessingCyclesLocks>(),
                        serviceProvider.GetService<ILoggerFactory>().CreateLogger<ConversionBackgroundService>());
                });
            }

            return services;
        }

        internal static IServiceCollection AddConversionForceModeBackgroundServices(this IServiceCollection services, IConversionSettings conversionSettings)
        {
            // A singleton FIFO queue that backs the force-mode task collection below.
            _ = services.AddSingleton<IProducerConsumerCollection<ConversionForceModeTaskInfo>, ConcurrentQueue<ConversionForceModeTaskInfo>>();
            _ = services.AddSingleton(serviceProvider =>
            {
                // Bounded by ForceModeMaxConcurrentTasksCount. Example: with a limit of 4, a fifth
                // add waits until a consumer takes an item.
                return new AsyncCollection<ConversionForceModeTaskInfo>(
                    serviceProvider.GetService<IProducerConsumerCollection<ConversionForceModeTaskInfo>>(),
                    conversionSettings.ForceModeMaxConcurrentTasksCount);
            });

            // When the count is 0, no consumers are registered, but the queue and collection above
            // are still registered.
            for (var i = 0; i < conversionSettings.ForceModeMaxConcurrentCyclesCount; i++)
            {
                var cycleIndex = i;
                _ = services.AddTransient<IHostedService, ConversionForceModeBackgroundService>(serviceProvider =>
                {
                    // Only the first consumer's factory logs, so the count appears once rather
                    // than once per consumer.
                    if (cycleIndex == 0)
                    {
                        var startupLogger = serviceProvider.GetRequiredService<ILogger<Startup>>();
                        startupLogger.LogInformation(
                            "Register {Count} conversion force mode cycles.",
                            conversionSettings.ForceModeMaxConcurrentCyclesCount);
                    }

                    // Every consumer resolves the same singleton collection, so they drain one
                    // shared queue.
                    return new ConversionForceModeBackgroundService(
                        serviceProvider.GetService<IHostApplicationLifetime>(),
                        conversionSettings,
                        serviceProvider.GetService<AsyncCollection<ConversionForceModeTaskInfo>>(),
                        serviceProvider.GetService<IServerConnectionPool>(),
                        serviceProvider.GetService<ProcessingCyclesLocks>(),
                        serviceProvider.GetService<ILoggerFactory>());
                });
            }

            return services;
        }

        internal static IServiceCollection AddJobsBackgroundServices(this IServiceCollection services, JobsSettings jobsSettings)
        {
            // When JobsProcessingCycles is null the list is null, and i < null compares false, so
            // the loop below runs zero times.
            var jobsCyclesSettingsList = jobsSettings.JobsProcessingCycles?.ToList();
            
            for (var i = 0; i < jobsCyclesSettingsList?.Count; i++)
            {
                // Inside the loop the list is non-null, since the condition above is only true
                // when Count has a value.
                var jobsCycleSettings = jobsCyclesSettingsList[i];
                var cycleIndex = i;
                _ = services.AddTransient<IHostedService>(serviceProvider =>
                {
                    var startupLogger = serviceProvider.GetRequiredService<ILogger<Startup>>();
                    // Count is read when the factory runs, through the captured list, giving lines
                    // such as 1 of 2.
                    startupLogger.LogInformation(
                        "Register jobs processing cycle {N} of {Count} cycles with DB='{DB}', User='{User}', Interval='{Interval}'.",
                        cycleIndex + 1, jobsCyclesSettingsList.Count,
                        VeracodeHelper.SanitizeString(jobsCycleSettings.DB),
                        VeracodeHelper.SanitizeString(jobsCycleSettings.User),
                        VeracodeHelper.SanitizeString(jobsCycleSettings.Interval.ToString(CultureInfo.InvariantCulture)));

                    return new JobsBackgroundService(
                        serviceProvider.GetService<IHostApplicationLifetime>(),
                        jobsCycleSettings,
                        serviceProvider.GetService<IServerConnectionPool>(),
                        serviceProvider.GetService<ILoggerFactory>().CreateLogger<JobsBackgroundService>());
                });
            }

            return services;
        }
    }

    #endregion
}
