/*
 * Holds a fixed set of exporter names; Contains compares case-sensitively, so "appinsights" does
 * not match "AppInsights".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Telemetry.Exporters
{
    internal static class ReservedNames
    {
        private static readonly HashSet<string> Collection = new HashSet<string>()
        {
            "AppInsights",
            "WebClient.Console",
            "WebClient.GrafanaFaro"
        };

        internal static bool Contains(string name) => 
            Collection.Contains(name);
    }
}
