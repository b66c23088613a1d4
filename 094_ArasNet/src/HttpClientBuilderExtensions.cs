using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Aras.Net
{
    public static class HttpClientBuilderExtensions
    {
        /// <summary>
        /// The named client's primary handler comes from the factory, with the provider's settings.
        /// </summary>
        public static IHttpClientBuilder ConfigureUsingArasNet(this IHttpClientBuilder builder, ApplicationRequestProvider provider, Func<SocketsHttpHandler> createHandler)
        {
            return builder.ConfigurePrimaryHttpMessageHandler(() => provider.GetHttpMessageHandler(createHandler));
        }
    }
}
