/*
 * Converts finished System.Diagnostics Activity spans and their events into Application Insights
 * request, dependency and event telemetry. Tag values are read through ActivityTagsDictionary,
 * which turns an absent key into an empty string, so each lookup is tested with
 * string.IsNullOrEmpty rather than for null. Each converter copies the span id, display name,
 * start time and duration, copies the string tags into Properties, and calls SetOperation to
 * attach the trace id and parent span id. Dependencies are then reshaped as SQL when a db.system
 * tag exists, otherwise as HTTP when http.request.method exists, so SQL wins when both are
 * present.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility.Implementation;

namespace Aras.Telemetry.Exporter.AppInsights
{
    internal static class ActivityExtensions
    {
        internal static RequestTelemetry ToRequestTelemetry(this Activity source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var tagsDictionary = new ActivityTagsDictionary(source.TagObjects);

            var url = tagsDictionary["url.full"];
            if (string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(tagsDictionary["url.scheme"]) && !string.IsNullOrEmpty(tagsDictionary["server.address"]) && !string.IsNullOrEmpty(tagsDictionary["url.path"]))
            {
                url = tagsDictionary["url.scheme"] + Uri.SchemeDelimiter + tagsDictionary["server.address"] + tagsDictionary["url.path"] + tagsDictionary["url.query"];
            }

            var statusCode = tagsDictionary["http.response.status_code"];

            // The span id becomes the telemetry Id, so children whose ParentSpanId matches it are
            // shown under this request; Url stays null when no URL could be found or built.
            var requestTelemetry = new RequestTelemetry()
            {
                Id = source.SpanId.ToHexString(),
                Name = source.DisplayName,
                Timestamp = source.StartTimeUtc,
                Duration = source.Duration,
                ResponseCode = statusCode,
                Url = !string.IsNullOrEmpty(url) ? new Uri(url) : null,
                Source = source.Source.Name
            };

            // Success stays unset when there is no status code, instead of being reported as a
            // failure.
            if (!string.IsNullOrEmpty(statusCode))
            {
                requestTelemetry.Success = IsRequestSuccess(statusCode);
            }

            // Activity.Tags yields only tags with string values, so tags holding other value types
            // are not copied into Properties.
            foreach (var activityTag in source.Tags)
            {
                requestTelemetry.Properties.Add(activityTag.Key, activityTag.Value);
            }

            SetOperation(requestTelemetry.Context.Operation, source);

            return requestTelemetry;
        }

        internal static DependencyTelemetry ToDependencyTelemetry(this Activity source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var dependencyTelemetry = new DependencyTelemetry()
            {
                Id = source.SpanId.ToHexString(),
                Name = source.DisplayName,
                Timestamp = source.StartTimeUtc,
                Duration = source.Duration
            };

            foreach (var activityTag in source.Tags)
            {
                dependencyTelemetry.Properties.Add(activityTag.Key, activityTag.Value);
            }

            SetOperation(dependencyTelemetry.Context.Operation, source);

            // This Type is overwritten below when the span also carries a db.system or
            // http.request.method tag.
            if (source.Tags.Any(x => x.Key == "messaging.system" && x.Value == "rabbitmq"))
            {
                dependencyTelemetry.Type = "RabbitMQ";
            }

            // TagObjects is checked here, so the tag counts whatever its value type is.
            if (source.TagObjects.Any(x => x.Key == "db.system"))
            {
                return GetSqlDependency(source, dependencyTelemetry);
            }

            if (source.TagObjects.Any(x => x.Key == "http.request.method"))
            {
                return GetHttpDependency(source, dependencyTelemetry);
            }

            return dependencyTelemetry;
        }

        /// <summary>
        /// The event takes its trace and parent ids from the owning activity; a null tag value is
        /// stored as null.
        /// </summary>
        public static EventTelemetry ToEventTelemetry(this ActivityEvent source, Activity activity)
        {
            var eventTelemetry = new EventTelemetry(source.Name);

            SetOperation(eventTelemetry.Context.Operation, activity);

            foreach (var activityTag in source.Tags)
            {
                eventTelemetry.Properties.Add(activityTag.Key, activityTag.Value?.ToString());
            }

            return eventTelemetry;
        }

        private static DependencyTelemetry GetSqlDependency(Activity source, DependencyTelemetry dependencyTelemetry)
        {
            var tagsDictionary = new ActivityTagsDictionary(source.TagObjects);

            // The name gets a peer.service prefix, so "db1" and "SELECT" give "db1 | SELECT", and
            // Target takes that same prefixed name.
            dependencyTelemetry.Name = tagsDictionary["peer.service"] + " | " + dependencyTelemetry.Name;
            dependencyTelemetry.Type = "SQL";
            dependencyTelemetry.Data = tagsDictionary["db.statement"];
            dependencyTelemetry.Target = dependencyTelemetry.Name;

            return dependencyTelemetry;
        }

        private static DependencyTelemetry GetHttpDependency(Activity source, DependencyTelemetry dependencyTelemetry)
        {
            var tagsDictionary = new ActivityTagsDictionary(source.TagObjects);

            var absoluteUri = new Uri(tagsDictionary["url.full"]);

            dependencyTelemetry.Name = tagsDictionary["http.request.method"] + " " + absoluteUri.AbsolutePath;
            dependencyTelemetry.Data = absoluteUri.AbsoluteUri;
            dependencyTelemetry.Type = "Http";
            // http.host is used only when server.address is empty.
            dependencyTelemetry.Target = !string.IsNullOrEmpty(tagsDictionary["server.address"]) ? tagsDictionary["server.address"] : tagsDictionary["http.host"];
            dependencyTelemetry.ResultCode = tagsDictionary["http.response.status_code"];

            return dependencyTelemetry;
        }

        private static void SetOperation(OperationContext operation, Activity activity)
        {
            // An unset (default) id leaves the matching operation field as it was.
            if (activity.TraceId != default(ActivityTraceId))
            {
                operation.Id = activity.TraceId.ToHexString();
            }

            if (activity.ParentSpanId != default(ActivitySpanId))
            {
                operation.ParentId = activity.ParentSpanId.ToHexString();
            }
        }

        private static bool IsRequestSuccess(string statusCode)
        {
            // Non-numeric codes count as failures; "200" gives true, while "404" and "abc" give
            // false.
            return int.TryParse(statusCode, out var intValue)
                   &&
                   intValue < 400;
        }
    }
}
