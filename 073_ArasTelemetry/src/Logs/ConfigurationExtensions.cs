/*
 * Fills in Serilog defaults by writing straight into an IConfiguration before it is read: a
 * minimum level, an enrichment entry, and per-sink arguments for Console, File, EventLog and
 * nested Logger sinks. Most defaults are written only when their key is empty, so explicit
 * settings win. When the level is Fatal or no level is set, the level is forced to Error and a
 * ByIncludingOnly filter is appended. That filter lets through fatal events, unhandled exceptions,
 * and sources that have a non-Fatal override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using Serilog.Events;

namespace Aras.Telemetry.Logs;

internal static class ConfigurationExtensions
{
    private const string DefaultLevel = "Error";
    private const string DefaultEnrichment = "FromLogContext";

    /// <summary>
    /// Checks MinimumLevel first, then MinimumLevel:Default. A Fatal value is replaced with Error
    /// plus the include filter, so only fatal events and overridden sources still get through. With
    /// neither key set and no ControlledBy switch, the same fallback is applied to MinimumLevel.
    /// </summary>
    internal static IConfiguration AddDefaultMinimumLevel(this IConfiguration configuration)
    {
        if (!string.IsNullOrEmpty(configuration["MinimumLevel"]))
        {
            return ParseLogEventLevel(configuration["MinimumLevel"]) == LogEventLevel.Fatal
                ? configuration.ApplyErrorWithDefaultFilter("MinimumLevel")
                : configuration;
        }

        if (!string.IsNullOrEmpty(configuration["MinimumLevel:Default"]))
        {
            return ParseLogEventLevel(configuration["MinimumLevel:Default"]) == LogEventLevel.Fatal
                ? configuration.ApplyErrorWithDefaultFilter("MinimumLevel:Default")
                : configuration;
        }

        return string.IsNullOrEmpty(configuration["MinimumLevel:ControlledBy"])
            ? configuration.ApplyErrorWithDefaultFilter("MinimumLevel")
            : configuration;
    }

    internal static IConfiguration AddDefaultEnrichment(this IConfiguration configuration)
    {
        // These are the entries of the Enrich array, despite the variable name.
        List<IConfigurationSection>? minimumLevelOverrideSections = configuration.GetSection("Enrich")
            ?.GetChildren()
            .ToList();

        // An empty Enrich list gets FromLogContext at index 0.
        if (minimumLevelOverrideSections is not null && !minimumLevelOverrideSections.Any())
        {
            return configuration.SetDefaultValueIfAbsent("Enrich:0", DefaultEnrichment);
        }

        // FromLogContext is already listed (ordinal match), so nothing is added.
        if (minimumLevelOverrideSections is not null && minimumLevelOverrideSections.Any(x =>
                string.Equals(x.Value, DefaultEnrichment, StringComparison.Ordinal)))
        {
            return configuration;
        }

        // Otherwise the default is appended after the existing entries; with Enrich:0 and Enrich:1
        // present, it writes Enrich:2 unless that key already holds a value.
        var sectionName = $"Enrich:{minimumLevelOverrideSections?.Count ?? 0}";

        return configuration.SetDefaultValueIfAbsent(sectionName, DefaultEnrichment);
    }

    /// <summary>
    /// Defaults are set per matching sink index. Logger sinks carry a whole nested logger
    /// configuration, so the method recurses into WriteTo:{i}:Args:configureLogger with that path
    /// as the new section name.
    /// </summary>
    internal static IConfiguration AddDefaultSinks(this IConfiguration configuration,
                                                   string sectionName,
                                                   string logPath,
                                                   string outputTemplate,
                                                   bool manageEventLogSource)
    {
        foreach (var consoleIndex in configuration.FindSinkIndexes(sectionName, "Console"))
        {
            configuration.SetConsoleDefaults(consoleIndex, outputTemplate);
        }

        foreach (var fileIndex in configuration.FindSinkIndexes(sectionName, "File"))
        {
            configuration.SetFileDefaults(fileIndex, logPath, outputTemplate);
        }

        // EventLog defaults are written only on Windows; elsewhere EventLog sinks are left exactly
        // as configured.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            foreach (var eventLogIndex in configuration.FindSinkIndexes(sectionName, "EventLog"))
            {
                configuration.SetEventLogDefaults(eventLogIndex, manageEventLogSource);
            }
        }

        foreach (var loggerIndex in configuration.FindSinkIndexes(sectionName, "Logger"))
        {
            var loggerSectionName = $"WriteTo:{loggerIndex}:Args:configureLogger";
            configuration.GetSection(loggerSectionName).AddDefaultSinks(loggerSectionName,
                                                                        logPath,
                                                                        outputTemplate,
                                                                        manageEventLogSource);
        }

        return configuration;
    }

    /// <summary>
    /// Overwrites the level with Error and appends a filter at the next free index; with one
    /// existing filter, it writes Filter:1:Name and Filter:1:Args:expression. Each
    /// MinimumLevel:Override source whose value is not "Fatal" is OR-ed in by prefix. For example,
    /// an override Microsoft=Warning adds StartsWith(SourceContext, 'Microsoft').
    /// </summary>
    private static IConfiguration ApplyErrorWithDefaultFilter(this IConfiguration configuration, string section)
    {
        configuration[section] = DefaultLevel;

        var nextFilterCount = configuration.GetSection("Filter").GetChildren().Count();
        configuration[$"Filter:{nextFilterCount}:Name"] = "ByIncludingOnly";

        var expression = "(@l = 'Fatal' or EventId.Name = 'UnhandledException')";
        foreach (IConfigurationSection minimumLevel in configuration.GetSection("MinimumLevel:Override").GetChildren())
        {
            if (minimumLevel.Value != LogEventLevel.Fatal.ToString())
            {
                expression = $"{expression} or StartsWith(SourceContext, '{minimumLevel.Key}')";
            }
        }

        configuration[$"Filter:{nextFilterCount}:Args:expression"] = expression;

        return configuration;
    }

    /// <summary>
    /// Enum.TryParse here is case-sensitive and also accepts numeric strings, so "5" parses as
    /// Fatal. Any unparsable text throws InvalidOperationException.
    /// </summary>
    private static LogEventLevel ParseLogEventLevel(string value)
    {
        if (!Enum.TryParse<LogEventLevel>(value, out var parsedLevel))
        {
            throw new InvalidOperationException($"The value {value} is not a valid level.");
        }

        return parsedLevel;
    }

    /// <summary>
    /// Missing and empty keys are treated alike; returning the configuration lets calls be chained.
    /// </summary>
    private static IConfiguration SetDefaultValueIfAbsent(this IConfiguration configuration,
                                                          string key,
                                                          string defaultValue)
    {
        if (string.IsNullOrEmpty(configuration[key]))
        {
            configuration[key] = defaultValue;
        }

        return configuration;
    }

    /// <summary>
    /// Returns the distinct indexes of WriteTo entries whose Name equals sinkName exactly. For
    /// example, key Serilog:WriteTo:2:Name with value File yields 2 when sinkName is File. IsMatch
    /// finds the pattern anywhere in the key.
    /// </summary>
    private static HashSet<int> FindSinkIndexes(this IConfiguration configuration,
                                                string sectionName,
                                                string sinkName)
    {
        var indexes = new HashSet<int>();

        //NOTE: It is required to use AsEnumerable because GetChildren method retrieves only under the configured path.
        //For examples, configuration.GetChildren().Any(x => x.Key == "XXX"); would not find any value.
        foreach (KeyValuePair<string, string?> item in configuration.AsEnumerable())
        {
            if (!Regex.IsMatch(item.Key, $"{sectionName}:WriteTo:[0-9]+:Name") ||
                !string.Equals(item.Value, sinkName, StringComparison.Ordinal))
            {
                continue;
            }

            // Serilog:WriteTo:2:Name splits into four segments, so position 2 holds the index "2".
            var splittedKeys = item.Key.Split(':');
            //NOTE: Second to last item
            var indexPosition = splittedKeys.Length - 2;
            if (int.TryParse(splittedKeys[indexPosition], out var index))
            {
                indexes.Add(index);
            }
        }

        return indexes;
    }

    /// <summary>
    /// A custom formatter replaces the text template, so outputTemplate is defaulted only when no
    /// formatter is set.
    /// </summary>
    private static void SetConsoleDefaults(this IConfiguration configuration,
                                           int index,
                                           string outputTemplate)
    {
        if (!string.IsNullOrEmpty(configuration[$"WriteTo:{index}:Args:formatter"]))
        {
            return;
        }

        configuration.SetDefaultValueIfAbsent($"WriteTo:{index}:Args:outputTemplate", outputTemplate);
    }

    private static void SetFileDefaults(this IConfiguration configuration,
                                        int index,
                                        string logPath,
                                        string outputTemplate)
    {
        // File sinks get shared access, the given path and daily rolling unless these are already
        // set. The template follows the same formatter rule as the console sink.
        configuration.SetDefaultValueIfAbsent($"WriteTo:{index}:Args:shared", "True")
            .SetDefaultValueIfAbsent($"WriteTo:{index}:Args:path", logPath)
            .SetDefaultValueIfAbsent($"WriteTo:{index}:Args:rollingInterval", "Day");

        if (!string.IsNullOrEmpty(configuration[$"WriteTo:{index}:Args:formatter"]))
        {
            return;
        }

        configuration.SetDefaultValueIfAbsent($"WriteTo:{index}:Args:outputTemplate", outputTemplate);
    }

    private static void SetEventLogDefaults(this IConfiguration configuration,
                                            int index,
                                            bool manageEventLogSource)
    {
        // Defaults the Application log and the Aras Innovator source. Whether the sink manages
        // that source is written as True or False using invariant culture.
        configuration.SetDefaultValueIfAbsent($"WriteTo:{index}:Args:logName", "Application")
            .SetDefaultValueIfAbsent($"WriteTo:{index}:Args:manageEventSource",
                                     manageEventLogSource.ToString(System.Globalization.CultureInfo.InvariantCulture))
            .SetDefaultValueIfAbsent($"WriteTo:{index}:Args:source", "Aras Innovator");
    }
}
