// Stand-in for the Serilog Windows event log sink package (not served by NuGet): the one
// WriteTo.EventLog overload the agent service calls. Each event is rendered with the output
// template and written to the Application log through System.Diagnostics.EventLog (Windows only).
using System;
using System.Diagnostics;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class EventLogLoggerConfigurationExtensions
    {
        public static LoggerConfiguration EventLog(this LoggerSinkConfiguration loggerConfiguration, string source,
            bool manageEventSource = false, string outputTemplate = "{Message}{NewLine}{Exception}", IFormatProvider formatProvider = null)
        {
            // Creating a source needs elevated rights, so it is done only when asked for.
            if (manageEventSource && !System.Diagnostics.EventLog.SourceExists(source))
            {
                System.Diagnostics.EventLog.CreateEventSource(source, "Application");
            }

            return loggerConfiguration.Sink(new EventLogSink(source, new MessageTemplateTextFormatter(outputTemplate, formatProvider)));
        }

        private sealed class EventLogSink : ILogEventSink
        {
            private readonly string _source;
            private readonly MessageTemplateTextFormatter _formatter;

            public EventLogSink(string source, MessageTemplateTextFormatter formatter)
            {
                _source = source;
                _formatter = formatter;
            }

            public void Emit(LogEvent logEvent)
            {
                using var writer = new StringWriter();
                _formatter.Format(logEvent, writer);
                var type = logEvent.Level >= LogEventLevel.Error ? EventLogEntryType.Error
                    : logEvent.Level == LogEventLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
                System.Diagnostics.EventLog.WriteEntry(_source, writer.ToString(), type);
            }
        }
    }
}
