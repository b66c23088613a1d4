/*
 * Pins the behaviour of the OAuth server's configuration helpers and its startup filter, using
 * configurations built in memory from key/value pairs. The sign-in and sign-out scheme helpers
 * each read one cookie-name key. The plugin-configuration helper picks the Options section of a
 * Plugins entry by assembly name and enabled flag. The startup filter is checked through a test
 * server, where one request records the order in which the middleware ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aras.OAuth.Server.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.OAuthServerInfrastructure;

public class OAuthServerInfrastructureTests
{
    /// <summary>
    /// The plugin-configuration lookup matches entries against this assembly's simple name, so the
    /// tests write that name into Plugins:n:Name.
    /// </summary>
    private static readonly System.Reflection.Assembly PluginAssembly = typeof(OAuthServerInfrastructureTests).Assembly;

    /// <summary>
    /// With no tuples this gives an empty configuration, which the null-scheme and empty-section
    /// cases rely on.
    /// </summary>
    private static IConfiguration Config(params (string Key, string Value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value))).Build();

    [Fact]
    public void SignInAndSignOutSchemesReadTheirOwnCookieNames()
    {
        var configuration = Config(("Aras.OAuth.CookieName", "idsrv"), ("Aras.OAuth.ExternalCookieName", "idsrv.external"));

        // Sign-in takes the external cookie name and sign-out the plain one; a missing key yields
        // null rather than an exception, while a null configuration throws.
        Assert.Equal("idsrv.external", configuration.GetSignInScheme());
        Assert.Equal("idsrv", configuration.GetSignOutScheme());
        Assert.Null(Config().GetSignInScheme());
        Assert.Throws<ArgumentNullException>(() => ((IConfiguration)null).GetSignOutScheme());
    }

    [Fact]
    public void PluginConfigurationIsTheOptionsOfTheEnabledEntryNamedAfterThePlugin()
    {
        var name = PluginAssembly.GetName().Name;
        // Entry 0 has the right name but is disabled, and entry 1 is enabled under another name,
        // so only entry 2 qualifies; the answer "on" shows that name and Enabled must both hold,
        // not merely the first name match.
        var configuration = Config(
            ("Plugins:0:Name", name), ("Plugins:0:Enabled", "false"), ("Plugins:0:Options:Mode", "disabled"),
            ("Plugins:1:Name", "Other"), ("Plugins:1:Enabled", "true"), ("Plugins:1:Options:Mode", "other"),
            ("Plugins:2:Name", name), ("Plugins:2:Enabled", "true"), ("Plugins:2:Options:Mode", "on"));

        Assert.Equal("on", configuration.GetPluginConfiguration(PluginAssembly)["Mode"]);
    }

    [Fact]
    public void PluginConfigurationIsEmptyWhenNoEntryIsEnabled()
    {
        // Without an Enabled key the entry does not count, and the result is an empty section
        // rather than null, since AsEnumerable is called on it directly.
        var configuration = Config(("Plugins:0:Name", PluginAssembly.GetName().Name), ("Plugins:0:Options:Mode", "on"));

        Assert.Empty(configuration.GetPluginConfiguration(PluginAssembly).AsEnumerable());
        Assert.Throws<ArgumentNullException>(() => configuration.GetPluginConfiguration(null));
    }

    [Fact]
    public async Task StartupFilterRunsPluginMiddlewareBeforeStartupConfigure()
    {
        var order = new List<string>();
        using var host = await new HostBuilder().ConfigureWebHost(web => web
            .UseTestServer()
            .ConfigureServices(services => services.AddSingleton<IStartupFilter>(new StartupFilter(next => app =>
            {
                // The filter adds its middleware first and only then calls next, so the startup's
                // terminal app.Run is appended after it; calling next first would register app.Run
                // ahead, and the plugin middleware would never be reached.
                app.Use(async (context, nextMiddleware) => { order.Add("plugin"); await nextMiddleware(context); });
                next(app);
            })))
            .Configure(app => app.Run(context => { order.Add("startup"); return Task.CompletedTask; })))
            .StartAsync();

        // One request drives the pipeline once, so order gets exactly one entry from each
        // component.
        await host.GetTestClient().GetAsync("/");

        Assert.Equal(new[] { "plugin", "startup" }, order);
    }
}
