/*
 * Registers the services token validation needs: the memory cache, and a JwtBearer scheme named
 * "Bearer", which ValidateTokenMiddleware authenticates against. The scheme takes its token from
 * the Items value rather than reading it itself. A post-configure step, which needs
 * TokenValidationOptions from the container, then sets the issuer, key and audiences.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.TokenValidation
{
    internal static class TokenValidationIServiceCollectionExtensions
    {
        internal static IServiceCollection AddTokenValidation(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            services.AddMemoryCache();
            services.AddAuthentication().AddJwtBearer("Bearer", (configure) =>
            {
                // The token is not saved into authentication properties.
                configure.SaveToken = false;
                configure.Events = new JwtBearerEvents()
                {
                    OnMessageReceived = (context) =>
                    {
                        var authenticationHeaderToken = context.HttpContext.Get<string>(Constants.OwinEnvironment.Token);
                        // An empty or missing Items token leaves context.Token unset, so the
                        // handler's own default token lookup applies.
                        if(!string.IsNullOrEmpty(authenticationHeaderToken))
                        {
                            context.Token = authenticationHeaderToken;
                        }

                        return Task.FromResult(true);
                    }
                };
            });
            
            // TryAddEnumerable keeps this post-configure registration from being added twice if
            // the method is called again.
            services.TryAddEnumerable(
                ServiceDescriptor.Singleton<IPostConfigureOptions<JwtBearerOptions>, TokenValidationJwtBearerPostConfigureOptions>());


            return services;
        }
    }
}
