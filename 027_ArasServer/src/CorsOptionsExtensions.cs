/*
 * Adds a named CORS policy whose origins, exposed headers and preflight max age come from
 * configuration keys, while any header, any method and credentials are always allowed.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration;

namespace Aras.Server
{
    internal static class CorsOptionsExtensions
    {
        internal static void AddInnovatorServerCorsOptions(this CorsOptions options, string policyName, IConfiguration configuration)
        {
            options.AddPolicy(policyName, builder =>
            {
                var origins = configuration["AccessControlAllowOrigin"];
                // With the key missing or blank no origin is added, so this policy lets no
                // cross-origin request through.
                if (!string.IsNullOrWhiteSpace(origins))
                {
                    // Entries are trimmed, so "a, b" yields "a" and "b".
                    var originCollection = origins.Split(',').Select(o => o.Trim()).ToArray();
                    if (originCollection.Contains("*"))
                    {
                        // AllowAnyOrigin cannot be combined with AllowCredentials, so a predicate
                        // accepting every origin is used instead; a "*" anywhere in the list
                        // overrides the other entries.
                        builder.SetIsOriginAllowed(origin => true);
                    }
                    else
                    {
                        builder.WithOrigins(originCollection);
                    }
                }

                builder.AllowAnyHeader();
                builder.AllowAnyMethod();
                builder.AllowCredentials();

                var exposeHeaders = configuration["AccessControlExposeHeaders"];
                if (!string.IsNullOrWhiteSpace(exposeHeaders))
                {
                    // Entries are used as written, without trimming.
                    builder.WithExposedHeaders(exposeHeaders.Split(","));
                }
                
                var maxAgeSeconds = configuration["AccessControlMaxAge"];
                // A missing or non-integer value leaves the max age unset; "600" gives ten
                // minutes.
                if (int.TryParse(maxAgeSeconds, out var maxAge))
                {
                    builder.SetPreflightMaxAge(TimeSpan.FromSeconds(maxAge));
                }
            });
        }
    }
}
