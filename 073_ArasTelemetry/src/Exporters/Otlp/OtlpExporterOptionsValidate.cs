/*
 * Turns a collection of OTLP exporter options into a dictionary keyed by Name. Entries are checked
 * in enumeration order, and each name is validated before it is added. The running counter is the
 * entry's position in the configured list, so a problem is reported against that entry's key; for
 * example, the third entry reports "...:2:Name". A name is rejected when it is blank, is listed in
 * ReservedNames, or was already taken by an earlier entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry.Exporters.Otlp;

internal class OtlpExporterOptionsValidate
{
    internal const string NameUnsupported = "OTLP exporter Name is unsupported";
    internal const string NameDuplicated = "OTLP exporter Name is duplicated";

    internal virtual IDictionary<string, OtlpExporterOptions> Execute(ICollection<OtlpExporterOptions> options)
    {
        Dictionary<string, OtlpExporterOptions> result = new();
        int index = 0;
        foreach (var otlpExporterOptions in options)
        {
            // Validate Exporter Name
            ValidateName(otlpExporterOptions, index++, result);

            // Add this option in valid options.
            result.Add(otlpExporterOptions.Name, otlpExporterOptions);
        }

        return result;
    }

    private static void ValidateName(OtlpExporterOptions otlpExporterOptions, int index, IDictionary<string, OtlpExporterOptions> result)
    {
        string nameConfigurationKey = OtlpExporterOptions.NameConfigurationPath(index);

        // Validate Name
        ValidateNameSupported(otlpExporterOptions, nameConfigurationKey);

        // Validate Name not Duplicated
        ValidateNameNotDuplicated(otlpExporterOptions, nameConfigurationKey, result);
    }

    private static void ValidateNameSupported(OtlpExporterOptions otlpExporterOptions, string nameConfigurationKey)
    {
        // Null, empty and whitespace-only names all fail the first test, so the duplicate check
        // below never sees them.
        if (string.IsNullOrWhiteSpace(otlpExporterOptions.Name) || ReservedNames.Contains(otlpExporterOptions.Name))
        {
            ExporterOptionsValidateException.Throw<OtlpExporterOptions>(nameConfigurationKey, otlpExporterOptions.Name, $"OTLP exporter Name is unsupported: '{otlpExporterOptions.Name}'");
        }
    }

    private static void ValidateNameNotDuplicated(OtlpExporterOptions otlpExporterOptions, string nameConfigurationKey, IDictionary<string, OtlpExporterOptions> validOptions)
    {
        // The dictionary holds only earlier entries, so for two entries named "a" the second is
        // the one reported.
        if (validOptions.ContainsKey(otlpExporterOptions.Name))
        {
            ExporterOptionsValidateException.Throw<OtlpExporterOptions>(nameConfigurationKey, otlpExporterOptions.Name, $"OTLP exporter Name is duplicated: '{otlpExporterOptions.Name}'");
        }
    }
}
