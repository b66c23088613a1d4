/*
 * Registers the Vault's CORS policy and a scoped discovery-document provider. The policy reads its
 * allowed origins from the Vault configuration and otherwise allows any header, credentials and a
 * fixed set of four methods.
 */
using System;
using System.Linq;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Plugins.Abstractions;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Vault.Server
{
    internal static class VaultServiceCollectionExtensions
    {
        /// <summary>
        /// The origin list is read when the policy is built. Entries are split on commas and
        /// trimmed, so "a, b" yields "a" and "b".
        /// </summary>
        internal static IServiceCollection AddVaultCors(this IServiceCollection services, string policyName, IConfiguration vaultServerConfig)
        {
            if (services is null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (string.IsNullOrEmpty(policyName))
            {
                throw new ArgumentNullException(nameof(policyName));
            }

            if (vaultServerConfig is null)
            {
                throw new ArgumentNullException(nameof(vaultServerConfig));
            }


            return services.AddCors(options =>
            {
                options.AddPolicy(policyName, builder =>
                {
                    var originValue = vaultServerConfig["AccessControlAllowOrigin"];
                    if (!string.IsNullOrWhiteSpace(originValue))
                    {
                        string[] origins = originValue.Split(',').Select(o => o.Trim()).ToArray();
                        if (origins.Contains("*"))
                        {
                            builder.SetIsOriginAllowed(origin => true);
                        }
                        else
                        {
                            // When the setting is blank, neither branch runs, so the policy names
                            // no allowed origin.
                            builder.WithOrigins(origins);
                        }
                    }

                    //.AllowAnyOrigin() not allowed to use with .AllowCredentials()
                    builder
                        .AllowAnyHeader()
                        .WithMethods("OPTIONS", "HEAD", "GET", "POST")
                        .AllowCredentials();
                });
            });
        }

        internal static IServiceCollection AddCacheableDiscoveryDocumentProvider(this IServiceCollection services)
        {
            // A new provider is built for each scope, using the current Innovator server URL as a
            // string.
            return services.AddScoped<IDiscoveryDocumentProvider, CacheableDiscoveryDocumentProvider>(serviceProvider =>
            {
                var innovatorServerUrlProvider = serviceProvider.GetRequiredService<IInnovatorServerUrlProvider>();
                return new CacheableDiscoveryDocumentProvider(innovatorServerUrlProvider.GetInnovatorServerUrl().ToString());
            });
            
        }
    }
}
