/*
 * Tests the plug-in that releases consumed licences, judged by what remains in a licence storage
 * after it runs. One test starts the whole server with its shipped plug-in list and its own
 * database. The others load the plug-in alone by its hosting-startup assembly name, hand it
 * DispatchProxy-built config and database services backed by per-test databases, and stop it once
 * a second pass has begun. Sessions come from ACTIVEUSER rows with a last activity time. A holder
 * is released when its session is idle past the timeout or is found in no database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aras.Server.Core;
using Aras.Server.Core.ConfigSections;
using Aras.Server.Licensing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Backend.Tests.Support;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.ConsumedLicensesExpiration
{
    [Collection(nameof(InnovatorServerHost))]
    public sealed class ConsumedLicensesExpirationTests : IDisposable
    {
        private const string Plugin = "Aras.Plugins.ConsumedLicensesExpirationService";
        /// <summary>
        /// Recent is a minute old and Idle two hours old, so against a 30-minute timeout only Idle
        /// counts as expired; both are fixed when the class loads.
        /// </summary>
        private static readonly DateTime Recent = DateTime.UtcNow.AddMinutes(-1);
        private static readonly DateTime Idle = DateTime.UtcNow.AddHours(-2);

        /// <summary>
        /// Keyed by the id the plug-in passes to InitGlobalDBVariables, and disposed with the test
        /// class.
        /// </summary>
        private readonly Dictionary<string, TestDatabase> _databases = new Dictionary<string, TestDatabase>();
        private readonly Storage _storage = new Storage();
        /// <summary>
        /// Counts calls to GetDbConnectionConfigs; it is updated with Interlocked and read with
        /// Volatile because the passes run apart from the test thread.
        /// </summary>
        private int _passes;

        public void Dispose()
        {
            foreach (var db in _databases.Values)
                db.Dispose();
        }

        /// <summary>The plug-in as the server loads it by name; answers after its first pass is over.</summary>
        private void RunFirstPass(string expirationTimeout, params string[] databaseIds)
        {
            var settings = new Dictionary<string, string>
            {
                ["Plugins:0:Name"] = Plugin,
                ["Plugins:0:Enabled"] = "true",
                ["Plugins:0:Options:CheckInterval"] = "00:00:00.01",
            };
            // A null timeout leaves the key out entirely; the tests show the plug-in then releases
            // only holders found in no database.
            if (expirationTimeout != null)
                settings["Plugins:0:Options:ExpirationTimeout"] = expirationTimeout;
            // Each pass starts by asking for the database configs, so these calls count passes;
            // any other call on the config fails the assertion.
            var config = Fake.Create<IInnovatorServerConfig>((name, args) =>
            {
                Assert.Equal("GetDbConnectionConfigs", name);
                Interlocked.Increment(ref _passes);
                return databaseIds.Select(id => new DbConnectionConfig { Id = id }).ToList();
            });
            // An id with no prepared database makes the dictionary throw KeyNotFoundException,
            // which is how the "missing" database fails to open.
            var database = Fake.Create<IDatabase>((name, args) => name switch
            {
                "InitGlobalDBVariables" => _databases[(string)args[0]],
                "CloseDBConnections" => null,
                _ => throw new NotSupportedException(name),
            });

            using var host = new HostBuilder()
                .ConfigureAppConfiguration(c => c.AddInMemoryCollection(settings))
                .ConfigureServices(s => s.AddSingleton(config).AddSingleton(database).AddSingleton<ILicenseStorage>(_storage))
                .ConfigureWebHost(w => w.UseTestServer()
                    .UseSetting(WebHostDefaults.HostingStartupAssembliesKey, Plugin)
                    .Configure(app => { }))
                .Build();
            host.Start();
            // A second config request means the first pass is over, so its releases are visible
            // once this returns; the ten-second limit fails the test if passes never start.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref _passes) > 1, TimeSpan.FromSeconds(10)));
            host.StopAsync().Wait();
        }

        private void Consume(params string[] holders)
        {
            foreach (var holder in holders)
                _storage.Held[holder] = new[] { "Innovator" };
        }

        [Fact]
        public void TheServersPass_ReleasesLicencesOfSessionsIdlePastTimeoutOrInNoDatabase()
        {
            // The server as it starts with its shipped plug-in list, on its own database, checking often.
            using var server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                Autofac.RegistrationExtensions.RegisterInstance<ILicenseStorage>(builder, _storage);
            }, new Dictionary<string, string>
            {
                ["Plugins:0:Options:CheckInterval"] = "00:00:00.05",
                ["Plugins:0:Options:ExpirationTimeout"] = "00:30:00",
            });
            // S1 was active a minute ago and S2 two hours ago; S4, consumed below, holds a licence
            // but has no ACTIVEUSER row.
            foreach (var (session, lastActivity) in new[] { ("S1", Recent), ("S2", Idle) })
                server.Database.ExecuteSQL("INSERT INTO innovator.ACTIVEUSER (ID, ARAS_SESSION_ID, LAST_ACTIVITY_TIME) VALUES (@id, @id, @time)", new InnovatorDBCommandParameterCollection
                {
                    { "@id", InnovatorDataType.String, session },
                    { "@time", InnovatorDataType.Date, lastActivity },
                });
            Consume("S1", "S2", "S4");

            // With the 30-minute timeout, S2 is idle too long and S4 is in no database, so both
            // are released and only S1 remains.
            Assert.True(SpinWait.SpinUntil(() => _storage.Held.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "S1" }, _storage.Held.Keys);
        }

        [Fact]
        public void Pass_WithoutTimeoutReleasesOnlySessionsInNoDatabase()
        {
            // S1 is two hours idle yet kept because no timeout is set; S2 has no row anywhere and
            // is released.
            _databases["A"] = Database(true, ("S1", Idle));
            Consume("S1", "S2");

            RunFirstPass(null, "A");

            Assert.Equal(new[] { "S1" }, _storage.Held.Keys);
        }

        [Fact]
        public void Pass_SkipsDatabasesThatFailOrLackTheIdFunction()
        {
            // Opening "missing" throws and A lacks the id function, so both are skipped; S1, whose
            // only row is in A, is then in no database and released, while the recent S2 in B is
            // kept.
            _databases["A"] = Database(false, ("S1", Recent));
            _databases["B"] = Database(true, ("S2", Recent));
            Consume("S1", "S2");

            RunFirstPass("00:30:00", "missing", "A", "B");

            Assert.Equal(new[] { "S2" }, _storage.Held.Keys);
        }

        private sealed class Storage : ILicenseStorage
        {
            /// <summary>
            /// Concurrent because the plug-in releases during its pass while the test reads;
            /// GetConsumedLicenses hands out a copy, so releasing never changes a snapshot being
            /// walked.
            /// </summary>
            public readonly ConcurrentDictionary<string, IReadOnlyCollection<string>> Held = new ConcurrentDictionary<string, IReadOnlyCollection<string>>();

            public IReadOnlyDictionary<string, IReadOnlyCollection<string>> GetConsumedLicenses() =>
                new Dictionary<string, IReadOnlyCollection<string>>(Held);

            /// <summary>
            /// Releasing a holder that is not held is a no-op, since TryRemove just returns false.
            /// </summary>
            public void ReleaseAllLicenses(string licenseHolderId) => Held.TryRemove(licenseHolderId, out _);
        }

        /// <summary>A database with the given sessions in ACTIVEUSER; not initialized, it lacks the GenerateTableOfIDs function.</summary>
        private static TestDatabase Database(bool initialized, params (string Session, DateTime LastActivity)[] sessions)
        {
            var db = new TestDatabase();
            // Dropping GenerateTableOfIDs is what leaves a database not initialized, and that is
            // what the skip test relies on.
            if (!initialized)
                db.ExecuteSQL("DROP FUNCTION innovator.GenerateTableOfIDs");
            foreach (var (session, lastActivity) in sessions)
                db.ExecuteSQL("INSERT INTO innovator.ACTIVEUSER (ID, ARAS_SESSION_ID, LAST_ACTIVITY_TIME) VALUES (@id, @id, @time)", new InnovatorDBCommandParameterCollection
                {
                    { "@id", InnovatorDataType.String, session },
                    { "@time", InnovatorDataType.Date, lastActivity },
                });
            return db;
        }

        /// <summary>
        /// Implements an interface at run time: every call goes to the handler with the method's
        /// name and arguments, and the handler's result is returned.
        /// </summary>
        private class Fake : DispatchProxy
        {
            private Func<string, object[], object> _handler;

            protected override object Invoke(MethodInfo targetMethod, object[] args) => _handler(targetMethod.Name, args);

            public static T Create<T>(Func<string, object[], object> handler)
            {
                // The proxy DispatchProxy.Create returns is both a T and a Fake, so casting
                // through object reaches its private handler.
                var proxy = DispatchProxy.Create<T, Fake>();
                ((Fake)(object)proxy)._handler = handler;
                return proxy;
            }
        }
    }
}
