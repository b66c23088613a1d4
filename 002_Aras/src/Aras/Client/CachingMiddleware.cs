/*
 * Strips a version salt segment from incoming request paths so salted URLs map to the same
 * resources, and sets caching headers on those responses. Salted responses get private no-store
 * caching when the query asks for it or configuration disables caching, otherwise one year of
 * public caching. Before handing off to the next middleware, it also updates or compiles
 * JavaScript bundles for requests under /jsBundles when compilation is enabled.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Headers;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Aras.Client.JavaScript;
using System.Threading.Tasks;

namespace Aras.Client
{
    /*
     * This middleware is used to disable caching or make it 1 year depending on endpoints
     * a regex is used to get the salt from the path and remove it
    */
    internal class CachingMiddleware
    {
        internal static readonly Regex SaltRegex = new Regex(@"\/X-salt=(\w|\.|-)+_(\d{1,}\.){3}\d{1,}-X\/", RegexOptions.Compiled);

        private readonly RequestDelegate _next;

        public CachingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public Task Invoke(HttpContext httpContext, IJavaScriptCompiler javaScriptCompiler, IClientConfig clientConfig)
        {
            if (httpContext == null)
            {
                throw new ArgumentNullException(nameof(httpContext));
            }

            string path = httpContext.Request.Path;
            if (path.Contains("/X-salt=", StringComparison.OrdinalIgnoreCase))
            {
                string requestPath = RemoveSaltFromPath(path);

                // Rewriting the path here means later middleware serves the unsalted resource.
                httpContext.Request.Path = requestPath;
                httpContext.Items.Add("isRedirected", true);
                // The callback runs just before headers are sent, so the final status code and any
                // Cache-Control set downstream are already known.
                httpContext.Response.OnStarting(state =>
                {
                    HttpContext httpContext = (HttpContext)state;
                    ResponseHeaders headers = httpContext.Response.GetTypedHeaders();

                    bool isQuery = false;
                    if (httpContext.Request.Query.TryGetValue("arasCacheControl", out var queryValue)
                        && string.Equals(queryValue.ToString(), "noCache", StringComparison.OrdinalIgnoreCase))
                    {
                        isQuery = true;
                    }

                    // The noCache query value or the config flag overrides any Cache-Control
                    // already set downstream.
                    if (isQuery || clientConfig.CachingIsDisabled)
                    {
                        headers.CacheControl = new CacheControlHeaderValue
                        {
                            Private = true,
                            NoStore = true
                        };
                    }
                    else if (httpContext.Response.StatusCode == StatusCodes.Status200OK
                        && httpContext.Request.Method == HttpMethods.Get
                        && headers.CacheControl == null)
                    {
                        // Only successful GETs with no Cache-Control of their own get one-year
                        // public caching, so errors and other methods are never cached this long.
                        headers.CacheControl = new CacheControlHeaderValue
                        {
                            Public = true,
                            MaxAge = TimeSpan.FromDays(365)
                        };
                    }
                    return Task.CompletedTask;
                }, httpContext);
            }

            // The compiler is told whether the process runs on Windows.
            if (javaScriptCompiler.IsCompilationEnabled(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)))
            {
                string jsBundlePath = httpContext.Request.Path;
                const string staticJsPath = "jsBundles";
                // When using the "UsePathBase" middleware in ASP.NET Core, the path may include a base URL segment. 
                // In such cases, a leading "/" will not be the first character in the path.
                if (jsBundlePath.StartsWith($"/{staticJsPath}", StringComparison.Ordinal))
                {
                    // Bundles are refreshed before the request moves on, so the next middleware
                    // serves current output.
                    javaScriptCompiler.UpdateOrCompileAllBundles(false);
                }
            }

            return _next(httpContext);
        }

        private static string RemoveSaltFromPath(string path)
        {
            return SaltRegex.Replace(path, "/");
        }
    }
}
