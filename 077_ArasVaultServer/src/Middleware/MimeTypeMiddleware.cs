/*
 * Adds configured headers to a response based on its content type. The headers are added just
 * before the response starts, after later middleware has set the content type.
 */
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server.Middleware
{
    /// <summary>
    /// Adds the headers that the mimeTypeModule section of vault.config names for the content type
    /// of the response.
    /// </summary>
    internal class MimeTypeMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IMimeTypeMappingConfiguration _configuration;

        public MimeTypeMiddleware(RequestDelegate next, IMimeTypeMappingConfiguration configuration)
        {
            _next = next;
            _configuration = configuration;
        }

        public Task InvokeAsync(HttpContext context)
        {
            // Registering the callback before calling _next lets it see the content type that
            // later middleware sets, while headers can still be changed.
            context.Response.OnStarting(() =>
            {
                // Parameters are dropped, so "text/html; charset=utf-8" is looked up as
                // "text/html"; a response with no content type gets no headers.
                var contentType = context.Response.ContentType?.Split(';')[0].Trim();
                if (contentType != null && _configuration.MimeTypeHeaders.TryGetValue(contentType, out var headers))
                {
                    foreach (var header in headers)
                    {
                        // Assigning by index replaces any existing header with the same name.
                        context.Response.Headers[header.Name] = header.Value;
                    }
                }

                return Task.CompletedTask;
            });
            return _next(context);
        }
    }
}
