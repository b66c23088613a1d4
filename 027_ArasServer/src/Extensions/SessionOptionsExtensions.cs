/*
 * Sets session defaults of a 480-minute idle timeout and a fixed cookie name, then binds the
 * SessionOptions section over them, so configured values win and absent ones keep the defaults.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace Aras.Server.Extensions;

internal static class SessionOptionsExtensions
{
    internal static SessionOptions Configure(this SessionOptions options, IConfiguration configuration)
    {
        var configSection = configuration.GetSection("SessionOptions");

        options.IdleTimeout = TimeSpan.FromMinutes(480);
        // IsEssential lets the session cookie be written even when a cookie consent policy has not
        // been accepted.
        options.Cookie.IsEssential = true;
        options.Cookie.Name = "Aras.Server.Session";

        configSection.Bind(options);

        return options;
    }
}
