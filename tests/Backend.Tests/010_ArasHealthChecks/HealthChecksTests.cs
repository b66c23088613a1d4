/*
 * Tests the Aras health-check wiring on a real Kestrel host. Checks tagged system are served on
 * /health/system and checks tagged local on /health/local. Hosts are filtered through the
 * HealthChecks:AllowedHosts setting, and callers can narrow the checks with a predicate and add
 * endpoint conventions. The file checks go through IFileSystemAccessChecker. StartAsync builds and
 * starts a host for one test, and GetAsync sends one request with a chosen Host header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Aras.HealthChecks;
using HealthChecks.Uris;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.HealthChecks;

public class HealthChecksTests
{
    /// <summary>
    /// Denies reading only for paths ending in locked.txt and allows every folder write, so a test
    /// controls the read-files check per file.
    /// </summary>
    private sealed class DenyingChecker : IFileSystemAccessChecker
    {
        public bool HasAccessToReadFile(string filePath) => !filePath.EndsWith("locked.txt");
        public bool HasAccessToWriteToFolder(string folderPath) => true;
    }

    // Wires the part as the programs do: ConfigureArasHealthChecks, AddHealthChecks, then
    // MapArasHealthChecks with the bound options, on Kestrel at 127.0.0.1.
    private static async Task<(WebApplication App, HttpClient Client)> StartAsync(
        Action<IHealthChecksBuilder> checks, Action<IEndpointRouteBuilder, Aras.HealthChecks.HealthCheckOptions> map = null,
        Dictionary<string, string> settings = null)
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the operating system pick a free port. The address actually bound is read
        // back after start.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        // Settings are added before the host is built so the bound HealthCheckOptions see them.
        builder.Configuration.AddInMemoryCollection(settings ?? new Dictionary<string, string>());
        checks(builder.Services.ConfigureArasHealthChecks().AddHealthChecks());
        var app = builder.Build();
        app.UseRouting();
        // Options are resolved after Build and passed explicitly to the mapping, which needs them.
        var options = app.Services.GetRequiredService<IOptions<Aras.HealthChecks.HealthCheckOptions>>().Value;
        // A test may supply its own mapping; otherwise MapArasHealthChecks is called with the
        // options alone.
        app.UseEndpoints(endpoints => (map ?? ((e, o) => e.MapArasHealthChecks(o)))(endpoints, options));
        await app.StartAsync();
        var address = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<IServerAddressesFeature>().Addresses.First();
        return (app, new HttpClient { BaseAddress = new Uri(address) });
    }

    private static async Task<(HttpStatusCode Status, string Body, HttpResponseMessage Response)> GetAsync(
        HttpClient client, string path, string host = "localhost")
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        // Setting Host per request lets the allowed-host filter be tested without DNS. It defaults
        // to localhost.
        request.Headers.Host = host;
        var response = await client.SendAsync(request);
        return (response.StatusCode, await response.Content.ReadAsStringAsync(), response);
    }

    [Theory]
    [InlineData(200, HttpStatusCode.OK, "Healthy")]
    [InlineData(500, HttpStatusCode.ServiceUnavailable, "Unhealthy")]
    public async Task SystemEndpoint_ReportsServerUriCheck_AndLeavesOutLocalChecks(int serverStatus, HttpStatusCode expected, string status)
    {
        // Opening and closing a TcpListener on port 0 yields a free port for the HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers every request with this case's status until the listener stops.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = serverStatus;
                context.Response.Close();
            }
        });

        // The URI check is tagged system and the always-unhealthy LocalOnly check is tagged local.
        // A fake-server 500 must therefore yield 503 with status Unhealthy, and 200 must yield
        // Healthy.
        var (app, client) = await StartAsync(checks => checks
            .AddCheck("InnovatorServerHealthCheck",
                new UriHealthCheck(new UriHealthCheckOptions().UseGet().AddUri(new Uri($"http://127.0.0.1:{port}/Server/DBList.aspx")), () => new HttpClient()),
                tags: new[] { HealthCheckConstants.SystemHealthCheckTagName })
            .AddCheck("LocalOnly", () => HealthCheckResult.Unhealthy(), new[] { HealthCheckConstants.LocalHealthCheckTagName }));
        await using (app)
        {
            var result = await GetAsync(client, "/health/system");

            Assert.Equal(expected, result.Status);
            Assert.Contains($"\"status\":\"{status}\"", result.Body);
            Assert.Contains("InnovatorServerHealthCheck", result.Body);
            // Local checks never appear in the system report.
            Assert.DoesNotContain("LocalOnly", result.Body);
        }
    }

    [Fact]
    public async Task AllowedHosts_ComeFromHealthChecksSection_OtherHostsAreNotServed()
    {
        // Only health.test is configured as an allowed host.
        var (app, client) = await StartAsync(
            checks => checks.AddCheck("Local", () => HealthCheckResult.Healthy(), new[] { HealthCheckConstants.LocalHealthCheckTagName }),
            settings: new Dictionary<string, string> { ["HealthChecks:AllowedHosts:0"] = "health.test" });
        await using (app)
        {
            Assert.Equal(HttpStatusCode.OK, (await GetAsync(client, "/health/local", "health.test")).Status);
            // Another Host gets 404 on both endpoints, not an unhealthy report.
            Assert.Equal(HttpStatusCode.NotFound, (await GetAsync(client, "/health/local", "other.test")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await GetAsync(client, "/health/system", "other.test")).Status);
        }
    }

    [Fact]
    public async Task CallerPredicate_NarrowsChecks_AndConventionReachesBothEndpoints()
    {
        // The predicate removes the unhealthy RabbitMQHealthCheck, so the system endpoint reports
        // 200 with only Database.
        var (app, client) = await StartAsync(
            checks => checks
                .AddCheck("RabbitMQHealthCheck", () => HealthCheckResult.Unhealthy(), new[] { HealthCheckConstants.SystemHealthCheckTagName })
                .AddCheck("Database", () => HealthCheckResult.Healthy(), new[] { HealthCheckConstants.SystemHealthCheckTagName }),
            (endpoints, options) => endpoints.MapArasHealthChecks(options,
                check => check.Name != "RabbitMQHealthCheck",
                builder =>
                {
                    // The previous delegate is captured before replacement. Reading
                    // builder.RequestDelegate inside the wrapper would call the wrapper itself.
                    var next = builder.RequestDelegate;
                    builder.RequestDelegate = context =>
                    {
                        context.Response.Headers["X-Convention"] = "applied";
                        return next(context);
                    };
                }));
        await using (app)
        {
            var system = await GetAsync(client, "/health/system");
            var local = await GetAsync(client, "/health/local");

            Assert.Equal(HttpStatusCode.OK, system.Status);
            Assert.Contains("Database", system.Body);
            Assert.DoesNotContain("RabbitMQHealthCheck", system.Body);
            Assert.True(system.Response.Headers.Contains("X-Convention"));
            // The single convention reaches the local endpoint too.
            Assert.True(local.Response.Headers.Contains("X-Convention"));
        }
    }

    [Fact]
    public void MapArasHealthChecks_WithoutOptions_Throws()
    {
        var app = WebApplication.CreateBuilder().Build();

        // Null options are refused with ArgumentNullException when mapping, before any request.
        Assert.Throws<ArgumentNullException>(() => app.MapArasHealthChecks(null));
    }

    [Fact]
    public async Task CanReadFilesCheck_ListsFolderOnEachRun_AndNamesFirstUnreadableFile()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var (app, client) = await StartAsync(checks =>
            {
                // The denying checker is registered before the check, so the check uses it instead
                // of the real one.
                checks.Services.AddTransient<IFileSystemAccessChecker, DenyingChecker>();
                checks.AddCanReadFilesCheck(_ => folder, "CanReadFromFolder(data)");
            });
            await using (app)
            {
                // The folder is listed again on each request: empty is healthy, and a readable
                // file is still healthy.
                var empty = await GetAsync(client, "/health/local");
                File.WriteAllText(Path.Combine(folder, "readable.txt"), "x");
                var readable = await GetAsync(client, "/health/local");
                File.WriteAllText(Path.Combine(folder, "locked.txt"), "x");
                // Adding locked.txt makes the check fail with 503. The body names the check and
                // the file.
                var locked = await GetAsync(client, "/health/local");

                Assert.Equal(HttpStatusCode.OK, empty.Status);
                Assert.Equal(HttpStatusCode.OK, readable.Status);
                Assert.Equal(HttpStatusCode.ServiceUnavailable, locked.Status);
                Assert.Contains("CanReadFromFolder(data)", locked.Body);
                // Backslashes in the path are doubled because the body is JSON.
                Assert.Contains("Can not read file: " + Path.Combine(folder, "locked.txt").Replace("\\", "\\\\"), locked.Body);
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void FileSystemAccessChecker_ProbesWithoutLeavingFiles()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // AddFileSystemAccessChecker registers the real checker.
            var checker = new ServiceCollection().AddFileSystemAccessChecker().BuildServiceProvider()
                .GetRequiredService<IFileSystemAccessChecker>();
            string file = Path.Combine(folder, "a.txt");
            File.WriteAllText(file, "x");

            Assert.True(checker.HasAccessToWriteToFolder(folder));
            Assert.True(checker.HasAccessToReadFile(file));
            // After both probes the folder still holds only a.txt, so any probe file is removed.
            Assert.Equal(new[] { file }, Directory.GetFiles(folder));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
