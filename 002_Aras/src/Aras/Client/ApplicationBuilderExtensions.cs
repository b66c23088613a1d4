/*
 * Extension methods that set up parts of the client's ASP.NET Core request pipeline from
 * configuration. They cover static files with a configurable MIME table, response headers from the
 * "customHeaders:add" section, two middleware registrations, a rewrite that sends method-bundle
 * URLs to the TypeScript controller, and token validation. Each method only registers its own
 * piece, so requests pass through the pieces in the order the caller invokes them.
 */
using Aras.OAuth.TokenValidation;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;

namespace Aras.Client
{
    internal static class ApplicationBuilderExtensions
    {
        internal static void UseCustomStaticFiles(this IApplicationBuilder app, IConfiguration configuration, Microsoft.Extensions.Hosting.IHostEnvironment env)
        {
            var staticFilesAccessConfiguration = new StaticFilesAccessConfiguration(configuration);

            // Files are resolved through StaticFilesCustomFileProvider over the content root
            // rather than the default web root, and it is given the access configuration built
            // above; the Content-Type comes from the table built by
            // GetExtensionContentTypeProvider.
            app.UseStaticFiles(new StaticFileOptions
            {
                ContentTypeProvider = GetExtensionContentTypeProvider(configuration),
                FileProvider = new StaticFilesCustomFileProvider(env.ContentRootFileProvider, staticFilesAccessConfiguration)
            });
        }

        internal static void UseCustomHeaders(this IApplicationBuilder app, IConfiguration configuration)
        {
            var customHeaders = configuration.GetSection("customHeaders:add").GetChildren();

            // Headers are added before next is invoked, so they are on the response before any
            // later middleware starts writing it. Headers.Add expects each name to be absent: two
            // entries with the same name, or a name already set, make it throw.
            app.Use(async (context, next) =>
            {
                foreach (var header in customHeaders)
                {
                    var name = header.GetValue<string>("name");
                    var value = header.GetValue<string>("value");
                    context.Response.Headers.Add(name, value);
                }

                await next.Invoke();
            });
        }

        internal static IApplicationBuilder UseRootSlashMiddleware(this IApplicationBuilder app) => app.UseMiddleware<RootSlashMiddleware>();

        internal static IApplicationBuilder UseCachingMiddleware(this IApplicationBuilder app) => app.UseMiddleware<CachingMiddleware>();

        /// <summary>
        /// Sends the method bundle's JavaScript URLs, such as "/javascript/Methods" or
        /// "/javascript/GetMapFile", to the TypeScript controller that builds them.
        /// </summary>
        internal static IApplicationBuilder UseJavaScriptToTypeScriptUrlRewriterMiddleware(this IApplicationBuilder app)
        {
            // The rewrite regex is matched against the path without its leading slash, so
            // "/javascript/GetMethodsKey" becomes "typescript/GetMethodsKey"; skipRemainingRules
            // ends rule processing once this rule matches.
            return Microsoft.AspNetCore.Builder.RewriteBuilderExtensions.UseRewriter(app, Microsoft.AspNetCore.Rewrite.RewriteOptionsExtensions.AddRewrite(new Microsoft.AspNetCore.Rewrite.RewriteOptions(),
                "^javascript/(GetMethodsKey|Methods|GetMapFile)$", "typescript/$1", skipRemainingRules: true));
        }

        internal static IApplicationBuilder UseTokenValidation(this IApplicationBuilder appBuilder, TokenValidationOptions options)
        {
            // Clearing the static inbound map keeps JWT claim names as issued, for example "sub"
            // instead of a long claim-type URI; it affects every JwtSecurityTokenHandler in the
            // process and must happen before any token is read.
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();

            return TokenValidationAppBuilderExtensions.UseTokenValidation(appBuilder, options);
        }

        internal static Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider GetExtensionContentTypeProvider(IConfiguration configuration)
        {
            var mimeMap = configuration.GetSection("staticContent:mimeMap").GetChildren();
            var extensionContentTypeProvider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();

            // Entries apply in configuration order to the built-in table: "clear" empties it,
            // including mappings added by earlier entries, "remove" drops one extension, and any
            // other action, "add" by default, sets or overwrites a mapping. A clear followed by an
            // add of ".foo" leaves ".foo" as the only known type, and the static file middleware,
            // left on its default settings here, then skips all other files.
            foreach (var mimeType in mimeMap)
            {
                var extension = mimeType.GetValue<string>("fileExtension");
                var mime = mimeType.GetValue<string>("mimeType");
                var action = mimeType.GetValue<string>("action", "add");
                if (action.Equals("clear", System.StringComparison.OrdinalIgnoreCase))
                {
                    extensionContentTypeProvider.Mappings.Clear();
                }
                else if (action.Equals("remove", System.StringComparison.OrdinalIgnoreCase))
                {
                    extensionContentTypeProvider.Mappings.Remove(extension);
                }
                else
                {
                    extensionContentTypeProvider.Mappings[extension] = mime;
                }
            }

            return extensionContentTypeProvider;
        }
    }
}
