/*
 * Puts one app state object into each request's Items before the rest of the pipeline runs. The
 * middleware is built once, so every request receives the same instance.
 */
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation
{
    #region SaveAppStateInContextMiddleware

    internal class SaveAppStateInContextMiddleware<TAppState>
    {
        private readonly RequestDelegate _next;
        private readonly TAppState _appState;

        public SaveAppStateInContextMiddleware(RequestDelegate next, TAppState appState)
        {
            _next = next;
            _appState = appState;
        }

        public Task Invoke(HttpContext context)
        {
            // Stored before calling next, so all downstream middleware can read it.
            context.SetAppState(_appState);
            return _next.Invoke(context);
        }
    }

    #endregion
}
