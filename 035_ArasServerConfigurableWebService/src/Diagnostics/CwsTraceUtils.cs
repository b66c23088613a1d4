/*
 * Holds the activity source for this service's traces, with helpers that mark an activity as
 * failed or tag it with the web service name and version.
 */
using System.Diagnostics;

namespace Aras.Server.ConfigurableWebServices.Diagnostics;

internal static class CwsTraceUtils
{
    internal static readonly ActivitySource Source =
        new("Aras.Server.ConfigurableWebServices");
    
    internal static void TraceError(Activity? activity, string message)
    {
        // Both helpers do nothing when the activity is null or not recording all data, so
        // unsampled requests skip status and tag work.
        if (activity?.IsAllDataRequested == true)
        {
            activity.SetStatus(ActivityStatusCode.Error, message);
        }
    }

    internal static void TagSchemaDefinitionLoading(Activity? activity, string webServiceName, int webServiceVersion)
    {
        if (activity?.IsAllDataRequested == true)
        {
            activity.SetTag("webservice.name", webServiceName);
            activity.SetTag("webservice.version", webServiceVersion);
        }
    }

}
