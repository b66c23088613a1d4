/*
 * Holds the ActivitySource for conversion tracing, plus helpers that set status and tags on an
 * activity. The helpers act only when the activity is not null and records all data.
 */
using System.Diagnostics;

namespace Aras.ConversionFramework.Diagnostics
{
    internal static class ConversionTraceUtils
    {
        /// <summary>
        /// Listeners select this source by the name "Aras.ConversionFramework".
        /// </summary>
        internal static readonly ActivitySource Source = new ActivitySource("Aras.ConversionFramework");

        internal static void TraceError(Activity activity, string message)
        {
            // A null activity, or one that does not record data, is left unchanged.
            if (activity?.IsAllDataRequested == true)
            {
                activity.SetStatus(ActivityStatusCode.Error, message);
            }
        }

        internal static void TagConversionTaskProcessing(Activity activity, string taskId, string converterName)
        {
            if (activity?.IsAllDataRequested == true)
            {
                activity.SetTag("conversion_task.id", taskId);
                activity.SetTag("converter.name", converterName);
            }
        }
    }
}
