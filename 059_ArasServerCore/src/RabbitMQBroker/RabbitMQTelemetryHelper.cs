/*
 * Carries W3C trace context across RabbitMQ. The sender injects its activity context into message
 * headers, and the receiver extracts it as the parent of its consumer activity. Both sides tag
 * their activities with the messaging system and the message text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using OpenTelemetry.Context.Propagation;
using RabbitMQ.Client;

namespace Aras.Server.Core.RabbitMQBroker

{
    internal static class RabbitMQTelemetryHelper
    {
        private static readonly TraceContextPropagator Propagator = new TraceContextPropagator();
        
        public static void SetActivityTags(Activity? activity, string message)
        {
            activity?.SetTag("messaging.system", "rabbitmq");
            activity?.SetTag("message", message);
        }
        public static void StoreContextToMessageProps(ActivityContext context, IBasicProperties props)
        {
            // Baggage is left at its default, so only the trace context headers are written.
            Propagator.Inject(new PropagationContext(context, default), props, InjectTraceContextIntoBasicProperties);
        }

        public static PropagationContext LoadContextFromHeaders(IReadOnlyBasicProperties props) => 
            Propagator.Extract(default, props, ExtractTraceContextFromBasicProperties);

        private static void InjectTraceContextIntoBasicProperties(IBasicProperties props, string key, string value)
        {
            if (props.Headers == null)
            {
                props.Headers = new Dictionary<string, object?>();
            }

            // Values are stored as UTF-8 bytes, the same form
            // ExtractTraceContextFromBasicProperties decodes on receipt.
            props.Headers[key] = Encoding.UTF8.GetBytes(value);
        }

        private static IEnumerable<string> ExtractTraceContextFromBasicProperties(IReadOnlyBasicProperties props, string key)
        {
            if (props.Headers != null && 
                props.Headers.TryGetValue(key, out var value))
            {
                return new[] { Encoding.UTF8.GetString(value as byte[]) };
            }

            // An absent header yields an empty sequence, so extraction returns the default context
            // and the receive activity starts without a remote parent.
            return Enumerable.Empty<string>();
        }
    }
}
