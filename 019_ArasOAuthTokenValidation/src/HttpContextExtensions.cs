/*
 * Typed helpers over HttpContext.Items. Get and Set work with any string key, and app state is
 * stored under a key derived from its type, so each request can hold one state object per type.
 */
using Microsoft.AspNetCore.Http;

namespace Aras.OAuth.TokenValidation
{
    #region HttpContextExtensions

    internal static class HttpContextExtensions
    {
        private const string AppStateKey = "aras:oauth:AppState";

        internal static void SetAppState<TAppState>(this HttpContext context, TAppState appState)
        {
            string key = BuildKey<TAppState>();

            context.Items[key] = appState;
        }

        /// <summary>
        /// A missing key gives default(T). A stored item of another type makes the cast throw.
        /// </summary>
        internal static T? Get<T>(this HttpContext context, string key)
        {
            return context.Items.TryGetValue(key, out var item) ? (T?)item : default(T);
        }

        internal static void Set<T>(this HttpContext context, string key, T? value)
        {
            context.Items[key] = value;
        }

        /// <summary>
        /// Needs SetAppState for the same TAppState earlier in the request, normally done by
        /// SaveAppStateInContextMiddleware.
        /// </summary>
        internal static TAppState GetAppState<TAppState>(this HttpContext context)
        {
            string key = BuildKey<TAppState>();

            return (TAppState)context.Items[key]!;
        }

        /// <summary>
        /// Appending the type name keeps states of different types from overwriting each other in
        /// Items.
        /// </summary>
        private static string BuildKey<TAppState>()
        {
            return $"{AppStateKey}:{typeof(TAppState)}";
        }
    }

    #endregion
}
