/*
 * Checks the server's localization pieces against small in-memory fakes: error-text lookup from
 * resource files, the corporate time zone, the session's time-zone offset and the SQL for
 * multilingual columns. Each test fills the shared header and variable dictionaries, then runs a
 * new SessionI18nContextInitializer so that the session context in _provider reflects them. The
 * constructor writes a default resource folder and a German one into a unique temp folder, and
 * Dispose deletes it. The tests change headers after Initialize and expect different answers, so
 * the context reads the headers on every call rather than copying them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Aras.OAuth.Model;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Localization
{
    public class LocalizationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, and
        /// Dispose removes it with everything in it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "i18n-" + Guid.NewGuid().ToString("N"));
        private readonly Variables _variables = new Variables();
        private readonly Headers _headers = new Headers();
        private readonly SessionI18nProvider _provider = new SessionI18nProvider();

        public LocalizationTests()
        {
            // The default set has both keys, while the German set has only Item_NotFound, so a
            // German session must fall back to the default text for Amount.
            Write("xml", "<resource key=\"Item_NotFound\" value=\"Item {0} of type {1} was not found.\" /><resource key=\"Amount\" value=\"Amount {0}\" />");
            Write("xml.de", "<resource key=\"Item_NotFound\" value=\"Element {0} vom Typ {1} fehlt.\" />");
            _variables["DefaultLanguageCode"] = "en";
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void ErrorLookup_FillsTextOfSessionLocaleElseEnglishElseName()
        {
            // The cache proxy stores nothing, so every Lookup reads the resource files again under
            // the session locale that is current at that moment.
            var lookup = new ErrorLookupInternal(new CacheErrorLookup(Cache.Create(), null, new XmlTemplateLoader(_folder), _provider, NullLoggerFactory.Instance));
            // The header must be set before Initialize, which puts the session context into
            // _provider for the lookup to read.
            _headers["LOCALE"] = "de-DE";
            Initializer().Initialize();

            Assert.Equal("Element 7 vom Typ Part fehlt.", lookup.Lookup("Item_NotFound", "7", "Part"));
            // Switching to a culture whose decimal separator is a comma shows that the argument
            // 1.5 is still formatted with a point; the finally block restores the culture so other
            // tests in the same thread are unaffected.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Amount 1.5", lookup.Lookup("Amount", 1.5m, "x"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // A key that is in neither set comes back as the key itself, and its arguments are
            // ignored.
            Assert.Equal("Unknown_Name", lookup.Lookup("Unknown_Name", "a"));
            // An empty key gives null rather than an empty string.
            Assert.Null(lookup.Lookup(string.Empty));
        }

        [Fact]
        public void CorporateTimeZone_UnsetOrUnknownIsUndefined()
        {
            var provider = new CorporateTimeZoneProvider(_variables);
            // With no CorporateTimeZone variable the answer is the marker text, while an explicit
            // argument is returned unchanged.
            Assert.Equal("UNDEFINED_TIMEZONE_NAME", provider.GetCorporateTimeZone());
            Assert.Equal("UTC", provider.GetCorporateTimeZone("UTC"));

            _variables["CorporateTimeZone"] = "No/Such_Zone";
            Assert.Equal("UNDEFINED_TIMEZONE_NAME", provider.GetCorporateTimeZone());

            _variables["CorporateTimeZone"] = "Asia/Tokyo";
            // A null argument falls back to the variable, which is now a known zone id.
            Assert.Equal("Asia/Tokyo", provider.GetCorporateTimeZone(null));
        }

        [Fact]
        public void SessionContext_OffsetFromCorporateToSessionZone()
        {
            _variables["CorporateTimeZone"] = "UTC";
            _headers["TIMEZONE_NAME"] = "Asia/Tokyo";
            Initializer().Initialize();
            var context = _provider.GetSessionI18nContext();

            Assert.Equal("Asia/Tokyo", context.GetTimeZone());
            // Tokyo is nine hours ahead of UTC, so the offset is 9 × 60 = 540 minutes.
            Assert.Equal(540, context.GetCorporateToLocalOffset());

            _headers["TIMEZONE_NAME"] = "Nowhere";
            // A zone name that can't be resolved gives a null zone and an offset of zero, not an
            // exception.
            Assert.Null(context.GetTimeZone());
            Assert.Equal(0, context.GetCorporateToLocalOffset());
        }

        [Fact]
        public void MlPropertySql_ReadsSessionLanguageColumnElseDefault()
        {
            var helper = new I18NHelper(new Languages(), DatabaseProxy.Create());
            _headers["LOCALE"] = "de-AT";
            Initializer().Initialize();

            // Only the language part "de" of de-AT is matched, which picks the "_de" suffix; the
            // expression falls back to the base column when the German one is null.
            Assert.Equal("ISNULL(label_de, label)", helper.GetMlPropNm4SqlQuery("label", _provider.GetSessionI18nContext()));

            _headers["LOCALE"] = "fr-FR";
            // "fr" is not in the language list, so the default language "en" applies, and its
            // empty suffix names the base column twice.
            Assert.Equal("ISNULL(label, label)", helper.GetMlPropNm4SqlQuery("label", _provider.GetSessionI18nContext()));
            // The test expects no column name for the upper-case code "DE".
            Assert.Equal(string.Empty, helper.GetRealColumnNmByLangCode("label", "DE"));
        }

        [Fact]
        public void Initializer_RejectsNullContext()
        {
            Assert.Throws<ArgumentNullException>(() => Initializer().Initialize(null));
        }

        /// <summary>
        /// Each call builds a new initializer, but all of them share the same headers, variables
        /// and provider, so the tests see the effect of Initialize.
        /// </summary>
        private SessionI18nContextInitializer Initializer() =>
            new SessionI18nContextInitializer(_headers, new Languages(), _variables, new CorporateTimeZoneProvider(_variables), _provider);

        private void Write(string folder, string resources)
        {
            Directory.CreateDirectory(Path.Combine(_folder, folder));
            // Every language folder holds one ErrorLookup.xml, with its resource elements wrapped
            // in a ui_resources root.
            File.WriteAllText(Path.Combine(_folder, folder, "ErrorLookup.xml"), "<ui_resources>" + resources + "</ui_resources>");
        }

        /// <summary>
        /// Variables held in a dictionary: a missing name gives null or the given default, and the
        /// database id is ignored.
        /// </summary>
        private sealed class Variables : Dictionary<string, string>, IInnovatorVariables
        {
            public string GetVariableValue(string name) => TryGetValue(name, out var value) ? value : null;

            public string GetVariableValue(string name, string defaultValue) => GetVariableValue(name) ?? defaultValue;

            public string GetVariableValue(string name, string databaseId, string defaultValue, out bool found)
            {
                // found reports whether the key exists, even when its stored value is null.
                found = ContainsKey(name);
                return GetVariableValue(name, defaultValue);
            }
        }

        /// <summary>
        /// Headers held in a dictionary: only GetDecodedHeader is backed, and every other context
        /// member is null.
        /// </summary>
        private sealed class Headers : Dictionary<string, string>, IInnovatorContext
        {
            public HttpRequest Request => null;
            public IInnovatorSession Session => null;
            public IInnovatorApplicationState Application => null;
            public string PhysicalApplicationPath => null;
            public string ClientIPAddress => null;
            TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
            public string GetDecodedHeader(string name) => TryGetValue(name, out var value) ? value : null;
        }

        private sealed class Languages : ICacheI18NHelper
        {
            /// <summary>
            /// The suffixes become column-name endings, so "en" maps to the plain column and "de"
            /// to the column ending in "_de".
            /// </summary>
            public IList<LanguageInfo> GetLanguagesList() => new[] { new LanguageInfo("en", string.Empty), new LanguageInfo("de", "_de") };
        }

        /// <summary>A cache that keeps nothing: every read runs the loader.</summary>
        private class Cache : DispatchProxy
        {
            /// <summary>
            /// Every IBaseCache call is treated as taking the loader delegate as its second
            /// argument; that delegate is run with a new empty ArrayList and its result is
            /// returned.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                ((Delegate)args[1]).DynamicInvoke(new ArrayList());

            public static IBaseCache Create() => DispatchProxy.Create<IBaseCache, Cache>();
        }

        private class DatabaseProxy : DispatchProxy
        {
            /// <summary>
            /// Only the InnDatabase getter is answered, and any other member throws, so the tested
            /// helper calls must need nothing else from IDatabase.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_InnDatabase" ? new SqlText() : throw new NotSupportedException(targetMethod.Name);

            public static IDatabase Create() => DispatchProxy.Create<IDatabase, DatabaseProxy>();
        }

        private sealed class SqlText : InnovatorDatabase
        {
            public SqlText() : base(ApplicationIntent.ReadWrite) { }

            /// <summary>
            /// Opening a connection always throws, so these tests pass only if nothing reaches the
            /// database.
            /// </summary>
            protected override System.Data.Common.DbConnection CreateConnection() => throw new NotSupportedException();
        }
    }
}
