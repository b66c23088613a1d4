/*
 * Serves each database's client methods as one JavaScript bundle compiled from a TypeScript
 * bundle, together with its source map and a change key. The bundle's last-modified date from
 * ITypeScriptBundleProvider drives the flow. GetMethodsKey returns that date, and Methods compares
 * it with the date stored in IDistributedCache to decide whether to recompile or reuse the cached
 * JavaScript. The compiled output, map and date are kept as three cache entries per server URL and
 * database. A static per-database lock keeps a compile and a map read in this process from
 * interleaving.
 */
using Aras.Client.Core;
using Aras.Client.Filters;
using Aras.Client.JavaScript;
using Aras.IOM.ServerExtensions;
using Aras.OAuth.Model;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Security;
using System.Text;
using Aras.OAuth.TokenValidation;

namespace Aras.Client.Controllers
{
    /// <summary>
    /// Compiles CLIENTMETHOD's typescript to javascript and provide the result to client side
    /// </summary>
    [ApiController]
    [Route("typescript/{action}")]
    internal class TypeScriptController : ControllerBase
    {
        private ServerConnectionConfiguration _config;
        private IDistributedCache _distributedCache;
        private ITypeScriptBundleProvider _typeScriptBundleProvider;
        private IJavaScriptCompiler _javaScriptCompiler;
        /// <summary>
        /// Holds one lock object per escaped database name, shared by all controller instances;
        /// GetOrAdd makes concurrent first requests for a database end up locking the same object.
        /// </summary>
        private static ConcurrentDictionary<string, object> _methodsCompileLockObjects = new ConcurrentDictionary<string, object>();

        public TypeScriptController(IOptions<ServerConnectionConfiguration> config, IDistributedCache distributedCache, ITypeScriptBundleProvider typeScriptBundleProvider, IJavaScriptCompiler javaScriptCompiler)
        {
            // A null options wrapper leaves _config null, and GetCacheKey then throws on first
            // use.
            this._config = config?.Value;
            this._distributedCache = distributedCache;
            this._typeScriptBundleProvider = typeScriptBundleProvider;
            this._javaScriptCompiler = javaScriptCompiler;
        }

        /// <summary>
        /// NoStore keeps this key out of caches, so clients always see the current last-modified
        /// date; an empty date yields 204 No Content.
        /// </summary>
        [ResponseCache(NoStore = true)]
        [CheckTokenValidationAndSetTempCookieFilter]
        public IActionResult GetMethodsKey()
        {
            TokenValidationInfo tokenValidationInfo = TokenValidationInfoHelper.Get(this.HttpContext);
            string lastModifiedDate = this._typeScriptBundleProvider.GetLastModifiedDate(tokenValidationInfo.Database);

            if (string.IsNullOrEmpty(lastModifiedDate))
            {
                return this.NoContent();
            }

            return this.Content(lastModifiedDate);
        }

        /// <summary>
        /// 31536000 seconds is 365 days, so a browser reuses a Methods or GetMapFile response for a
        /// year for the same URL.
        /// </summary>
        [AuthenticationFilter]
        [ResponseCache(NoStore = false, Duration = 31536000)]
        public IActionResult Methods(string database)
        {
            // SecurityElement.Escape replaces XML special characters, so "a&b" becomes "a&amp;b".
            // The escaped text keys the lock and the cache and appears in the source-map URL. A
            // null name throws ArgumentNullException.
            database = SecurityElement.Escape(database) ?? throw new ArgumentNullException(nameof(database));
            string methodsLastModifiedDate = this._typeScriptBundleProvider.GetLastModifiedDate(database);

            // No date means no bundle, so all three cache entries are dropped, a later bundle is
            // compiled from scratch, and an empty script is returned.
            if (string.IsNullOrEmpty(methodsLastModifiedDate))
            {
                this._distributedCache.Remove(this.GetCacheKey(database, "tsbundledate"));
                this._distributedCache.Remove(this.GetCacheKey(database, "tsbundle"));
                this._distributedCache.Remove(this.GetCacheKey(database, "tsbundlemap"));

                return this.Content(string.Empty, "application/javascript");
            }

            string javascriptBundle;
            lock (GetLockObjectForDB(database))
            {
                string methodsDateInCache = this._distributedCache.GetString(this.GetCacheKey(database, "tsbundledate"));

                // Dates are compared after parsing, so two formats of the same instant count as
                // equal; a missing or different cached date triggers a recompile.
                if (string.IsNullOrEmpty(methodsDateInCache) ||
                    DateTime.Parse(methodsDateInCache, CultureInfo.InvariantCulture) !=
                    DateTime.Parse(methodsLastModifiedDate, CultureInfo.InvariantCulture))
                {
                    string typescriptBundle = this._typeScriptBundleProvider.GetBundleContent(database);
                    (CompilerProcessCode resultCompileCode, string compiledMethodsContent, string methodsMapFileContent, string errorCompile) = this._javaScriptCompiler.CompileTypescriptMethods(typescriptBundle);

                    if (resultCompileCode == CompilerProcessCode.OK)
                    {
                        // The relative sourceMappingURL resolves against the Methods URL, so
                        // browsers fetch the map from GetMapFile for the same database.
                        javascriptBundle = $"{compiledMethodsContent}\r\n//# sourceMappingURL=GetMapFile?database={database}";

                        // A three-day sliding expiration on all three entries lets an unused
                        // bundle drop out while a requested one stays.
                        var cacheEntryOptions = new DistributedCacheEntryOptions()
                        {
                            SlidingExpiration = TimeSpan.FromDays(3),
                        };

                        this._distributedCache.SetString(this.GetCacheKey(database, "tsbundledate"), methodsLastModifiedDate, cacheEntryOptions);
                        this._distributedCache.SetString(this.GetCacheKey(database, "tsbundle"), javascriptBundle, cacheEntryOptions);
                        this._distributedCache.SetString(this.GetCacheKey(database, "tsbundlemap"), methodsMapFileContent, cacheEntryOptions);
                    }
                    else
                    {
                        // On a compile error the earlier cache entries are left as they were, and
                        // the compiler's message is returned with status 400.
                        return BadRequest(errorCompile);
                    }
                }
                else
                {
                    javascriptBundle = this._distributedCache.GetString(this.GetCacheKey(database, "tsbundle"));
                    // This path reads the bundle but not the map, so Refresh resets the map's
                    // sliding window explicitly to keep it alive alongside the bundle.
                    this._distributedCache.Refresh(this.GetCacheKey(database, "tsbundlemap"));
                }
            }

            return this.Content(javascriptBundle, "application/javascript", Encoding.UTF8);
        }

        [AuthenticationFilter]
        [ResponseCache(NoStore = false, Duration = 31536000)]
        public IActionResult GetMapFile(string database)
        {
            database = SecurityElement.Escape(database) ?? throw new ArgumentNullException(nameof(database));
            string mapFileContent;

            // Taking the same per-database lock as Methods means the map is not read partway
            // through a recompile running in this process.
            lock (GetLockObjectForDB(database))
            {
                mapFileContent = this._distributedCache.GetString(this.GetCacheKey(database, "tsbundlemap"));
            }

            return this.Content(mapFileContent, "application/json", Encoding.UTF8);
        }

        private object GetLockObjectForDB(string database)
        {
            return _methodsCompileLockObjects.GetOrAdd(database, (a) => new object());
        }

        private string GetCacheKey(string database, string keyType)
        {
            // Keys have the form "{server url};{database};{type}". With server "srv" and database
            // "main", the compiled bundle sits under "srv;main;tsbundle", so servers sharing one
            // cache keep separate entries.
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", this._config.InnovatorServerUrl, database, keyType);
        }
    }
}
