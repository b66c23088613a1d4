/*
 * Registers middleware that puts the given app state object into every request's Items. Later
 * middleware can read it with GetAppState of the same type, so this must be added before them.
 */
using Microsoft.AspNetCore.Builder;

namespace Aras.OAuth.TokenValidation
{
    internal static class SaveAppStateInContextAppBuilderExtensions
    {
        internal static IApplicationBuilder UseSaveAppStateInContext<TAppState>(
            this IApplicationBuilder app,
            TAppState appState)
        {
            return app.UseMiddleware<SaveAppStateInContextMiddleware<TAppState>>(appState);
        }
    }
}
