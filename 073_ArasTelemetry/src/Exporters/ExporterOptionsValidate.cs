/*
 * Base validators that subclasses call from Execute to check required option values. A failing
 * check throws an OptionsValidationException with a single failure message naming the
 * configuration key and the value found.
 */
using System;
using Microsoft.Extensions.Options;

namespace Aras.Telemetry.Exporters;

internal abstract class ExporterOptionsValidate<TExporterOptions> where TExporterOptions : IExporterOptions
{
    internal const string ConfigurationKeyRequiredMessage = "Configuration Key is required.";

    public abstract void Execute(TExporterOptions options);

    protected virtual void ValidateNotNull(object? propertyValue, string propertyConfigurationKey)
    {
        if (propertyValue is null)
        {
            ExporterOptionsValidateException.Throw<TExporterOptions>(propertyConfigurationKey, propertyValue,
                                                                     ConfigurationKeyRequiredMessage);
        }
    }

    /// <summary>
    /// Whitespace-only values count as missing, so an ApiKey of "  " fails just like null or empty.
    /// </summary>
    protected virtual void ValidateNotEmpty(string? propertyValue, string propertyConfigurationKey)
    {
        if (string.IsNullOrWhiteSpace(propertyValue))
        {
            ExporterOptionsValidateException.Throw<TExporterOptions>(propertyConfigurationKey, propertyValue,
                                                                     ConfigurationKeyRequiredMessage);
        }
    }
}

internal static class ExporterOptionsValidateException
{
    internal const string InvalidConfigurationError = "Invalid configuration.";

    /// <summary>
    /// Builds one multi-line failure: "Invalid configuration.", the given message, the key, and the
    /// value in quotes. A null value prints as ''.
    /// </summary>
    public static void Throw<TExporterOptions>(string configurationKey, object? configurationValue, string message) =>
        throw new OptionsValidationException(nameof(TExporterOptions), typeof(TExporterOptions),
                                             new[]
                                             {
                                                 $"{InvalidConfigurationError} {Environment.NewLine}{message} {Environment.NewLine}Configuration Key: {configurationKey} {Environment.NewLine}Configuration Value: '{configurationValue}'"
                                             });
}
